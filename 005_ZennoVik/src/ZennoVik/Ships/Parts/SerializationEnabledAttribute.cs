using System;

namespace ZennoVik.Ships.Parts
{
	/// <summary>
	/// Marks ship component classes whose state is saved with the ship (through their WriteTo and ReadFrom).
	/// </summary>
	[AttributeUsage(AttributeTargets.Class, Inherited = true, AllowMultiple = false)]
	internal sealed class SerializationEnabledAttribute : Attribute
	{
	}
}
