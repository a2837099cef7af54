/*
 * Marks a property or field for binary serialization. Read and Write start enabled,
 * ForceReflective starts off and ProgressWeight starts at 1.
 */
using System;

namespace Halfling.Serialization.Binary {
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class BinarySerialAttribute : Attribute {
        public bool Read { get; set; }
        public bool Write { get; set; }
        public bool ForceReflective { get; set; }
        public float ProgressWeight { get; set; }

        public BinarySerialAttribute() {
            this.Read = true;
            this.Write = true;
            this.ProgressWeight = 1;
        }
    }
}
