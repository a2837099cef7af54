using System;

namespace Halfling.PortableHashing
{
	/// <summary>
	/// Marks a field or property to be included in the portable hash of its object (the same as
	/// <see cref="PortableHashAttribute"/>).
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class PortableAttribute : Attribute
	{
	}
}
