/*
 * Tags a class, struct or interface with one Type, which is given to the constructor and cannot be
 * changed from outside.
 */
using System;

namespace Halfling.Serialization {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false)]
    public class DeserializeAsAttribute : Attribute {
        public Type Type { get; private set; }

        public DeserializeAsAttribute(Type type) {
            this.Type = type;
        }
    }
}
