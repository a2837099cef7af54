using System;

namespace Halfling.Serialization.Base
{
	/// <summary>
	/// An object that writes itself with a serializer.
	/// </summary>
	public interface IBaseSerializable<TSerializer, TDest>
	{
		void WriteTo(TSerializer s, TDest dest, ProgressTracker progressTracker);
	}

	/// <summary>
	/// Writes objects of the types it accepts.
	/// </summary>
	public interface IBaseSerializer<TSerializer, TDest>
	{
		bool CanWrite(Type type);
		void Write(TSerializer s, TDest dest, object obj, Type type, ProgressTracker progressTracker);
	}

	/// <summary>
	/// Reads objects of the types it accepts.
	/// </summary>
	public interface IBaseDeserializer<TSerializer, TSource>
	{
		bool CanRead(Type type);
		object Read(TSerializer s, TSource source, Type type, ProgressTracker progressTracker);
	}

	/// <summary>
	/// An object that reads its content (into itself, already made) with a serializer.
	/// </summary>
	public interface IBaseContentDeserializable<TSerializer, TSource>
	{
		void ReadContentFrom(TSerializer s, TSource source, ProgressTracker progressTracker);
	}

	/// <summary>
	/// Reads the content of already made objects of the types it accepts.
	/// </summary>
	public interface IBaseContentDeserializer<TSerializer, TSource>
	{
		bool CanReadContent(Type type);
		void ReadContent(TSerializer s, TSource source, object target, Type type, ProgressTracker progressTracker);
	}

	/// <summary>
	/// Marks the constructor or static method that a serializer calls to make an object, with arguments it supplies.
	/// Each serializer has its own subclass.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method, Inherited = false)]
	public abstract class BaseConstructorAttribute : Attribute
	{ }
}
