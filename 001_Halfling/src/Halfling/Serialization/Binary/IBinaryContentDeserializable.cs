using System;
using System.IO;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;

namespace Halfling.Serialization.Binary
{
	/// <summary>
	/// An object that reads its content itself from a binary stream.
	/// </summary>
	public interface IBinaryContentDeserializable : IBaseContentDeserializable<BinarySerializer, BinaryReader>
	{ }

	/// <summary>
	/// Reads the content of existing objects from binary, ObjectBits and ObjectText sources.
	/// </summary>
	public interface IBinaryContentDeserializer : IBaseContentDeserializer<BinarySerializer, BinaryReader>, IObjectBitsContentDeserializer, IObjectTextContentDeserializer
	{ }

	/// <summary>
	/// Marks the constructor or static method that BinarySerializer calls to make an object.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, Inherited = false)]
	public class BinaryConstructorAttribute : BaseConstructorAttribute
	{ }
}
