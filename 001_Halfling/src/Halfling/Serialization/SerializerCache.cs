/*
 * Hands out one instance per serializer type: the first request creates it, even through a
 * non-public parameterless constructor, and later requests get that same object.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Serialization
{
	/// <summary>
	/// One shared instance of each serializer type that attributes name.
	/// </summary>
	public static class SerializerCache
	{
		private static readonly Dictionary<Type, object> s_instances = new Dictionary<Type, object>();

		public static object Get(Type serializerType)
		{
			if (serializerType == null)
				throw new ArgumentNullException(nameof(serializerType));
			// The lock keeps lookup and insert together, so two threads cannot both create the
			// same type.
			lock (s_instances)
			{
				if (!s_instances.TryGetValue(serializerType, out object instance))
				{
					instance = Activator.CreateInstance(serializerType, true);
					s_instances.Add(serializerType, instance);
				}
				return instance;
			}
		}

		public static T Get<T>()
		{
			return (T)Get(typeof(T));
		}
	}
}
