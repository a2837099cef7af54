/*
 * Marks a property or field for serialization, with an optional alias and default value and an
 * Optional flag. Read and Write start enabled and ProgressWeight starts at 1.
 */
using System;

namespace Halfling.Serialization {
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class SerialAttribute : Attribute {
        public bool Read { get; set; }
        public bool Write { get; set; }
        public bool Optional { get; set; }
        public bool ForceReflective { get; set; }
        public string Alias { get; set; }
        public Object DefaultValue { get; set; }
        public float ProgressWeight { get; set; }

        public SerialAttribute() {
            this.Read = true;
            this.Write = true;
            this.ProgressWeight = 1;
        }
    }
}
