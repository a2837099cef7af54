using System;
using JetBrains.Annotations;

namespace Halfling.Serialization.Binary {
	/// <summary>
	/// Indicates that an object's state is to be serialized and reconstructed using the
	/// <see cref="ReflectiveBinarySerializer"/>.
	/// </summary>
	[MeansImplicitUse]
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class BinarySerialAttribute : Attribute {
		public bool Read { get; set; }
		public bool Write { get; set; }
		public bool ForceReflective { get; set; }
		public float ProgressWeight { get; set; }

		public BinarySerialAttribute() {
			Read = true;
			Write = true;
			ProgressWeight = 1f;
		}
	}
}
