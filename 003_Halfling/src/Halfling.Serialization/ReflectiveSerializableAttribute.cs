/*
 * Marks a class, struct or interface for reflective serialization. Explicit starts off, while the
 * constructor switches InvokeDefaultConstructor on.
 */
using System;

namespace Halfling.Serialization {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false)]
    public class ReflectiveSerializableAttribute : Attribute {
        public bool Explicit { get; set; }
        public bool InvokeDefaultConstructor { get; set; }

        public ReflectiveSerializableAttribute() {
            this.InvokeDefaultConstructor = true;
        }
    }
}
