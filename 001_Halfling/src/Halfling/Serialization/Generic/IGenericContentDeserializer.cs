using System;

namespace Halfling.Serialization.Generic
{
	/// <summary>
	/// Reads the content of existing objects from any serializer's source.
	/// </summary>
	public interface IGenericContentDeserializer
	{
		bool CanReadContent(Type type);
		void ReadContent(GenericSerialReader reader, object target, Type type, ProgressTracker progressTracker);
	}

	/// <summary>
	/// An object that reads its content from any serializer's source.
	/// </summary>
	public interface IGenericContentDeserializable
	{
		void ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker);
	}
}
