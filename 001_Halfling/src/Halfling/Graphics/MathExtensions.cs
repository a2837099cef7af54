/*
 * Maps nine ShaderConstantType values to the .NET types that hold constants of those kinds, with
 * vectors and matrices taken from Halfling.Geometry.
 */
using System;

namespace Halfling.Graphics
{
	public static partial class Extensions
	{
		public static Type ToSystemType(this ShaderConstantType sct)
		{
			switch (sct)
			{
				case ShaderConstantType.Bool:
					return typeof(bool);
				case ShaderConstantType.Int:
					return typeof(int);
				case ShaderConstantType.Float:
					return typeof(float);
				case ShaderConstantType.Vector2D:
					return typeof(Halfling.Geometry.Vector2D);
				case ShaderConstantType.Vector3D:
					return typeof(Halfling.Geometry.Vector3D);
				case ShaderConstantType.Vector4D:
					return typeof(Halfling.Geometry.Vector4D);
				case ShaderConstantType.Color:
					return typeof(Color);
				case ShaderConstantType.Matrix:
					return typeof(Halfling.Geometry.Matrix);
				case ShaderConstantType.Texture:
					return typeof(Texture);

				// Any other value, such as an unlisted member or an integer cast to the enum,
				// throws NotSupportedException naming that value instead of returning null.
				default:
					throw new NotSupportedException(String.Format("Unknown ShaderConstantType '{0}'.", sct));
			}
		}
	}
}
