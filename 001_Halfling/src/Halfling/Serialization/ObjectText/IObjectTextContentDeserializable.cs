using System;
using Halfling.ObjectText;
using Halfling.Serialization.Base;

namespace Halfling.Serialization.ObjectText
{
	/// <summary>
	/// An object that reads its content from an ObjectText node.
	/// </summary>
	public interface IObjectTextContentDeserializable : IBaseContentDeserializable<ObjectTextSerializer, IOTNode>
	{ }

	/// <summary>
	/// Reads the content of existing objects from ObjectText nodes.
	/// </summary>
	public interface IObjectTextContentDeserializer : IBaseContentDeserializer<ObjectTextSerializer, IOTNode>
	{ }

	/// <summary>
	/// Marks the constructor or static method that ObjectTextSerializer calls to make an object, with the node and
	/// serializer as arguments.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, Inherited = false)]
	public class ObjectTextConstructorAttribute : BaseConstructorAttribute
	{ }
}
