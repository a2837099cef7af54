using System;

namespace Halfling.Serialization.ObjectText
{
    /// <summary>
    /// Applying this attribute to a class allows the ObjectTextSerializer
    /// to use reflection to serialize it, rather than any registered custom serializers.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, AllowMultiple = false)]
    public class ReflectiveObjectTextSerializableAttribute : Attribute
    {
        /// <summary>
        /// Explicit properties will not be serialized/deserialized unless they are marked with ObjectTextSerial
        /// with the desired settings.
        /// </summary>
        public bool Explicit { get; set; }
        
        public ReflectiveObjectTextSerializableAttribute()
        {
            InvokeDefaultConstructor = true;
        }

        /// <summary>
        /// Wether or not to invoke the parameterless constructor when deserializing.
        /// </summary>
        public bool InvokeDefaultConstructor { get; set; }
    }
}
