using System;

namespace Halfling.PortableHashing
{
	/// <summary>
	/// Defines how a property or field can contribute to a consistent hashcode
	/// that is useful for pseudo-random generation with the specified seeds.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class PortableHashAttribute : Attribute
	{
		/// <summary>
		/// Creates a new instance of <see cref="PortableHashAttribute"/>.
		/// </summary>
		public PortableHashAttribute() : base()
		{
		}
	}
}
