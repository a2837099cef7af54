using System;

namespace Halfling.Serialization.Generic
{
	/// <summary>
	/// Marks a field or property that generic serialization leaves out (for example a member that overlaps
	/// another one in an explicit-layout struct, such as FlexValue's views of one value).
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
	public sealed class GenericIgnoreAttribute : Attribute
	{
	}
}
