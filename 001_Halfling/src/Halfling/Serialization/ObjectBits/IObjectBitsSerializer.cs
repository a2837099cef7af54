using System;
using Halfling.ObjectBits;
using Halfling.Serialization.Base;

namespace Halfling.Serialization.ObjectBits
{
	/// <summary>An object that writes itself to an ObjectBits node.</summary>
	public interface IObjectBitsSerializable : IBaseSerializable<ObjectBitsSerializer, OBNode>
	{ }

	/// <summary>Writes objects to ObjectBits nodes.</summary>
	public interface IObjectBitsSerializer : IBaseSerializer<ObjectBitsSerializer, OBNode>
	{ }

	/// <summary>Reads objects from ObjectBits nodes.</summary>
	public interface IObjectBitsDeserializer : IBaseDeserializer<ObjectBitsSerializer, OBNode>
	{ }

	/// <summary>An object that reads its content from an ObjectBits node.</summary>
	public interface IObjectBitsContentDeserializable : IBaseContentDeserializable<ObjectBitsSerializer, OBNode>
	{ }

	/// <summary>Reads the content of existing objects from ObjectBits nodes.</summary>
	public interface IObjectBitsContentDeserializer : IBaseContentDeserializer<ObjectBitsSerializer, OBNode>
	{ }

	/// <summary>
	/// Marks the constructor or static method that ObjectBitsSerializer calls to make an object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, Inherited = false)]
	public class ObjectBitsConstructorAttribute : BaseConstructorAttribute
	{ }
}
