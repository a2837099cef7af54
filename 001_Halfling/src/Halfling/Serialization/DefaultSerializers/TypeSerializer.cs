/*
 * Stores a Type as its full name followed by its assembly's simple name, then resolves that string
 * back to a Type.
 */
using System;
using Halfling.Serialization.Generic;

namespace Halfling.Serialization.DefaultSerializers {
	[DefaultSerializer]
	public class TypeSerializer : IGenericSerializer, IGenericDeserializer {
		public bool CanWrite(Type type) {
			// IsAssignableFrom also admits subclasses of Type, so runtime type objects qualify.
			return typeof (Type).IsAssignableFrom(type);
		}

		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker) {
			Type theType = (Type) obj;
			writer.Write(theType.FullName + ", " + theType.Assembly.GetName().Name);
		}

		public bool CanRead(Type type) {
			return typeof (Type).IsAssignableFrom(type);
		}

		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker) {
			string name = reader.Read<string>();
			// This Type.GetType overload returns null rather than throwing when the name cannot be
			// resolved.
			return Type.GetType(name);
		}
	}
}
