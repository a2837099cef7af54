/*
 * A marker with no members, allowed once on a class, struct or interface.
 */
using System;

namespace Halfling.Serialization {
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false)]
    public class DeserializeOnceAndSaveAttribute : Attribute {
    }
}
