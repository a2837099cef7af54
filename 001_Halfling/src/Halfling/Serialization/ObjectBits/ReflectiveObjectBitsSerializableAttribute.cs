using System;

namespace Halfling.Serialization.ObjectBits
{
    /// <summary>
    /// Attribute that can be specified on classes or structs to mark a default constructor to be
    /// invoked (<see cref="InvokeDefaultConstructor"/>) when reading looking for object
    /// target properties and fields marked with <see cref="ObjectBitsSerialAttribute"/>. When
    /// <see cref="ReflectiveObjectBitsSerializableAttribute"/> is on a class or struct, all object target fields
    /// will serialize by default unless marked with the ignore <see cref="ObjectBitsSerialAttribute"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface)]
    public class ReflectiveObjectBitsSerializableAttribute : Attribute
    {
        /// <summary>
        /// Determines if explicit attribute decoration in <see cref="ObjectBitsSerialAttribute"/> 
        /// is neccessary to enable a field to serialize such that
        /// <see cref="ObjectBitsSerialAttribute"/> solely determines if a field will serialize or not.
        /// </summary>
        public bool Explicit { get; set; }

        /// <summary>
        /// Decides whether or not to invoke the default constructor of the class or struct to provide a base line.
        /// </summary>
        public bool InvokeDefaultConstructor { get; set; }

        /// <summary>
        /// Creates a new <see cref="ReflectiveObjectBitsSerializableAttribute"/> with
        /// <see cref="InvokeDefaultConstructor"/> by default set to true.
        /// </summary>
        public ReflectiveObjectBitsSerializableAttribute()
        {
            InvokeDefaultConstructor = true;
        }
    }
}
