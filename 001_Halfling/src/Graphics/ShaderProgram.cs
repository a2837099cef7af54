/*
 * Event arguments carry the ID and type of a shader constant, both set in the constructor.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using Halfling.Collections;
using Halfling.Geometry;

namespace Halfling.Graphics
{
	public partial class ShaderConstantEventArgs : EventArgs
	{
		public ShaderConstantEventArgs(ShaderConstantID id, ShaderConstantType type)
		{
			ID = id;
			Type = type;
		}
	}
}
