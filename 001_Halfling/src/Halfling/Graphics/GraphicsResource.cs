using System;

namespace Halfling.Graphics
{
	/// <summary>
	/// Represents a primitive managed by a <see cref="PrimitiveManager{T}"/>.
	/// </summary>
	public abstract partial class ManagedPrimitive<T> : IDisposable where T : unmanaged
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="ManagedPrimitive{T}"/> class.
		/// </summary>
		protected ManagedPrimitive()
		{
		}
	}
}
