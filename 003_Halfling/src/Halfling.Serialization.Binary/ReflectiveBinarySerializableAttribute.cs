/*
 * Marks a class, struct or interface for reflective binary serialization. Explicit starts off,
 * while the constructor switches InvokeDefaultConstructor on.
 */
using System;

namespace Halfling.Serialization.Binary {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false)]
    public class ReflectiveBinarySerializableAttribute : Attribute {
        public bool Explicit { get; set; }
        public bool InvokeDefaultConstructor { get; set; }

        public ReflectiveBinarySerializableAttribute() {
            this.InvokeDefaultConstructor = true;
        }
    }
}
