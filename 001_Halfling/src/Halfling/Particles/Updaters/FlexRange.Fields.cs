using System.Runtime.InteropServices;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization.Generic;

namespace Halfling.Particles.Updaters
{
	// The union half of FlexRange (FlexRange.cs holds the methods); laid out like FlexValue: the type at 0,
	// the range of that type at 8.

	public partial struct FlexRange
	{
		#region Fields

		/// <summary>
		///     The particle data type of the range; says which of the range fields is valid.
		/// </summary>
		[FieldOffset(0)]
		public ParticleDataType Type;

		[FieldOffset(8), GenericIgnore]
		public Range<float> FloatRange;
		[FieldOffset(8), GenericIgnore]
		public Range<Angle> AngleRange;
		[FieldOffset(8), GenericIgnore]
		public Range<Vector2D> Vector2DRange;
		[FieldOffset(8), GenericIgnore]
		public Range<Vector3D> Vector3DRange;
		[FieldOffset(8), GenericIgnore]
		public Range<Vector4D> Vector4DRange;
		[FieldOffset(8), GenericIgnore]
		public Range<Color> ColorRange;
		[FieldOffset(8), GenericIgnore]
		public Range<int> IntRange;
		[FieldOffset(8), GenericIgnore]
		public Range<IntVector2D> IntVector2DRange;
		[FieldOffset(8), GenericIgnore]
		public Range<IntVector3D> IntVector3DRange;
		[FieldOffset(8), GenericIgnore]
		public Range<IntVector4D> IntVector4DRange;

		#endregion
	}
}
