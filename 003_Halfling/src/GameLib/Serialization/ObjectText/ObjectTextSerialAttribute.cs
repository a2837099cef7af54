using System;

namespace Halfling.Serialization.ObjectText
{
    /// <summary>
    /// Applying this attribute to a property or field causes it to be serialized and deserialized when using ObjectTextSerializer,
    /// with regard for whether or not the 'Explicit' is set in the containing type's ReflectiveObjectTextSerializable attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = false)]
    public class ObjectTextSerialAttribute : Attribute
    {
        /// <summary>
        /// Whether or not to serialize this property/field.
        /// </summary>
        public bool Write { get; set; }
        /// <summary>
        /// Whether or not to deserialize this property/field.
        /// </summary>
        public bool Read { get; set; }
        /// <summary>
        /// If this property/field is null, do not set it during deserialization. This is useful primarily for properties
        /// with only getters that return values that are constant from instance to instance. For instance, if there is a property
        /// called RandomId that returns something random, you could set Optional = true, and when deserializing the property would
        /// just be skipped rather than an error being thrown.
        /// </summary>
        public bool Optional { get; set; }
        /// <summary>
        /// Whether or not to force serializing this property/field with reflection, even if ReflectiveObjectTextSerializable's
        /// Explicit is false. If it is false and Explicit is false, and a serializer is registered for the type of this property/field,
        /// it will override this setting and serialize with that serializer.
        /// </summary>
        public bool ForceReflective { get; set; }
        /// <summary>
        /// The alias of the property/field that will appear in the serialized ObjectText. If it is null, the property/field's name will be used.
        /// </summary>
        public string Alias { get; set; }
        /// <summary>
        /// This property/field's default value. It will not be serialized if the property/field is equal to this value.
        /// </summary>
        public object DefaultValue { get; set; }
       
        public ObjectTextSerialAttribute()
        {
            Write = true;
            Read = true;
            ProgressWeight = 1;
        }


        /// <summary>
        /// The progress weight of this property/field.
        /// </summary>
        public float ProgressWeight { get; set; }
    }
}
