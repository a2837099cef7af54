using System;

namespace Halfling.PortableHashing
{
	/// <summary>
	/// Marks a class as implementing IPortableHashing where that implementation
	/// uses reflection to discover members decorated with <see cref="PortableHashAttribute"/>
	/// and incorporate them into the portable hashcode.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
	public class ReflectivePortableHashingAttribute : Attribute
	{
		/// <summary>
		/// Creates a new instance of <see cref="ReflectivePortableHashingAttribute"/>.
		/// </summary>
		public ReflectivePortableHashingAttribute() : base()
		{
		}
	}
}
