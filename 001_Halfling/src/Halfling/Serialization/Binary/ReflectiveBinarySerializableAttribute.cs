using System;

namespace Halfling.Serialization.Binary {
	/// <summary>
	/// Indicates that a type is intended to be serializable in binary form, using the
	/// reflective binary serializer.
	/// 
	/// If any interfaces or anything are marked this way, they should be either value
	/// types or sealed classes, since type information is NOT stored in the serialized
	/// stream.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct)]
	public class ReflectiveBinarySerializableAttribute : Attribute {
		public bool Explicit { get; set; }
		public bool InvokeDefaultConstructor { get; set; }

		public ReflectiveBinarySerializableAttribute() {
			InvokeDefaultConstructor = true;
		}
	}
}
