/*
 * Event data carrying a shader constant's name and type, both set by the constructor and writable
 * only from inside the class.
 */
using System;

namespace Halfling.Graphics
{
	public partial class ShaderConstantEventArgs : EventArgs
	{
		public string Name { get; private set; }
		public ShaderConstantType Type { get; private set; }

		public ShaderConstantEventArgs(string name, ShaderConstantType type)
		{
			Name = name;
			Type = type;
		}
	}
}
