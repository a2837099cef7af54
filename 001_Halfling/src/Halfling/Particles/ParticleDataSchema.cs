/*
 * Gives the byte size of one value of each particle data type, counted as a number of float or int
 * components.
 */
using System;
using System.Numerics;
using Halfling.ObjectBits;

namespace Halfling.Particles {
	public static class Extensions {
		public static int SizeInBytes(this ParticleDataType type) {
			switch (type) {
				case ParticleDataType.Float:
				// Angle takes one float, the same as Float.
				case ParticleDataType.Angle:
					return sizeof(float);
				case ParticleDataType.Vector2D:
					return sizeof(float)*2;
				case ParticleDataType.Vector3D:
					return sizeof(float)*3;
				case ParticleDataType.Vector4D:
				// Color takes four floats, the same as Vector4D: 4 * 4 = 16 bytes.
				case ParticleDataType.Color:
					return sizeof(float)*4;
				case ParticleDataType.Int:
					return sizeof(int);
				case ParticleDataType.IntVector2D:
					return sizeof(int)*2;
				case ParticleDataType.IntVector3D:
					return sizeof(int)*3;
				case ParticleDataType.IntVector4D:
					return sizeof(int)*4;
				// Any value without a case here, including an undefined integer cast to the enum,
				// throws instead of returning a size.
				default:
					throw new ArgumentOutOfRangeException(nameof(type), type, null);
			}
		}
	}
}
