/*
 * Reads a dictionary's contents into an existing instance. The key/value pairs are read as one
 * array of KeyValuePair<TKey, TValue>. The target is then emptied through its public Clear method,
 * and each pair is passed to its Add(TKey, TValue) method, both found by reflection.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.DefaultSerializers
{
	public partial class GenericDictionarySerializer : IGenericContentDeserializer
	{
		public bool CanReadContent(Type type)
		{
			return CanRead(type);
		}

		/// <summary>
		/// Reads the key/value pairs into an existing dictionary, replacing what it held.
		/// </summary>
		public void ReadContent(GenericSerialReader reader, object target, Type type, ProgressTracker progressTracker)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			// Assumes the type has exactly the two generic arguments that KeyValuePair<,> needs,
			// the key type then the value type.
			Type[] typeArgs = type.GetGenericArguments();
			Type keyValuePairType = typeof(KeyValuePair<,>).MakeGenericType(typeArgs);
			PropertyInfo keyProperty = keyValuePairType.GetProperty("Key");
			PropertyInfo valueProperty = keyValuePairType.GetProperty("Value");
			Array items = (Array)reader.Read(keyValuePairType.MakeArrayType(), ReadFlags.None, progressTracker);

			Type targetType = target.GetType();
			// The Add overload is looked up on the target's runtime type, which can differ from
			// the type argument.
			MethodInfo addMethod = targetType.GetMethod("Add", typeArgs);
			// Clear runs only after the whole array has been read, so a read that throws leaves
			// the old contents in place. If the target is a Dictionary<,>, a duplicate key in the
			// array makes Add throw partway, leaving the target partly filled.
			targetType.InvokeMember("Clear", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.Public, null, target, null);
			for (int i = 0; i < items.Length; i++)
			{
				object kvp = items.GetValue(i);
				addMethod.Invoke(target, new[] { keyProperty.GetValue(kvp, null), valueProperty.GetValue(kvp, null) });
			}
		}
	}
}
