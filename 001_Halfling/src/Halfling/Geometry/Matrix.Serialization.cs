using System.IO;
using Halfling.ObjectBits;
using Halfling.ObjectText;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Geometry
{
	/// <summary>
	/// The serializer interfaces whose members Matrix.cs implements explicitly.
	/// </summary>
	public partial struct Matrix :
		IBaseSerializable<ObjectTextSerializer, IOTNode>,
		IBaseContentDeserializable<ObjectTextSerializer, IOTNode>,
		IBaseSerializable<ObjectBitsSerializer, OBNode>,
		IBaseContentDeserializable<ObjectBitsSerializer, OBNode>
	{
	}
}
