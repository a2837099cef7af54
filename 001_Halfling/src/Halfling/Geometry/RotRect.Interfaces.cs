using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Geometry
{
	/// <summary>
	/// The interfaces whose members RotatedRect.cs implements explicitly.
	/// </summary>
	public partial struct RotRect :
		I2DShape,
		IShapeMethods<IShape>,
		IShapeMethods<Vector2D>,
		IShapeMethods<Segment>,
		IShapeMethods<Ray>,
		IShapeMethods<Line>,
		IShapeMethods<Circle>,
		IShapeMethods<Sector>,
		IShapeMethods<Rect>,
		IShapeMethods<RotRect>,
		IBaseSerializable<ObjectTextSerializer, IOTNode>,
		IBaseContentDeserializable<ObjectTextSerializer, IOTNode>,
		IBaseSerializable<ObjectBitsSerializer, OBNode>,
		IBaseContentDeserializable<ObjectBitsSerializer, OBNode>
	{
	}
}
