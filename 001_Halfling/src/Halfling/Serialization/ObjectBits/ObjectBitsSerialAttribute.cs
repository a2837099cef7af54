using System;
using JetBrains.Annotations;

namespace Halfling.Serialization.ObjectBits
{
    /// <summary>
    /// Attribute that can be marked on property or fields to determine
    /// the serializable behavior of the property or field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    [MeansImplicitUse]
    public class ObjectBitsSerialAttribute : Attribute
    {
        /// <summary>
        /// Determines if the given property or field can be read
        /// from a serialized object. By default this is true.
        /// </summary>
        public bool Read { get; set; }

        /// <summary>
        /// Determines if the given property or field can be written
        /// to a serialized object. By default this is true.
        /// </summary>
        public bool Write { get; set; }

        /// <summary>
        /// Determines if the value is optional or not. If false specifies
        /// an exception will be thrown if the value is not present on read. By default
        /// this is false.
        /// </summary>
        public bool Optional { get; set; }

        /// <summary>
        /// Determines if the value is to be force reflected, that is to be
        /// created using reflective serialization rather than sub serializers.
        /// </summary>
        public bool ForceReflective { get; set; }

        /// <summary>
        /// Determines the alias to use in serialization of this value, if left
        /// null no alias is used.
        /// </summary>
        public string Alias { get; set; }

        /// <summary>
        /// An array of other aliases that can be used to look up a name while deserializing
        /// </summary>
        public string[] AlternateAliases { get; set; }

        /// <summary>
        /// Determines the default value of the object that is to be set
        /// if the object's field is not found during deserialization.
        /// </summary>
        public object DefaultValue { get; set; }

        /// <summary>
        /// Denotes the weight this value should provide to the serializer's progress.
        /// Defaults to a weight of one.
        /// </summary>
        public float ProgressWeight { get; set; }

        public ObjectBitsSerialAttribute()
        {
            Read = true;
            Write = true;
            ProgressWeight = 1f;
        }
    }
}
