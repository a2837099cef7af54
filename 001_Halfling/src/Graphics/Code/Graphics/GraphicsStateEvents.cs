using Halfling.Geometry;
using System;

namespace Halfling.Graphics
{
	/// <summary>
	/// Describes a shader constant event.
	/// </summary>
	public partial class ShaderConstantEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes an instance of ShaderConstantEventArgs.
		/// </summary>
		/// <param name="id">The ID of the affected shader constant.</param>
		/// <param name="type">The new type of the affected shader constant.</param>
		public ShaderConstantEventArgs(ShaderConstantID id, ShaderConstantType type)
		{
			ID = id;
			Type = type;
		}
	}
}
