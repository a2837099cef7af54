namespace Halfling.Serialization.Binary
{
    /// <summary>
    /// An instance of an BinarySerializer is used to serialize and deserialize binary writable objects.
    /// This class usually is an all-in-one serializer, but it supports installing additional serialization methods.
    /// Once you get a copy of this class, you'll usually not want to modify it.
    /// Instead, you'll make new instances and have them inherit this one.
    /// The static properties allow you to easily creat instances.
    /// </summary>
    public partial class BinarySerializer
    {
        /// <summary>
        /// Internal class used to collect data about a type's serializable fields and properties.
        /// </summary>
        private class SerializationInfo
        {
        }

        /// <summary>
        /// Internal class used to collect data about a type's serializable fields .
        /// </summary>
        private partial class FieldSerializationInfo
        {
        }

        /// <summary>
        /// Internal class used to collect data about a type's serializable properties .
        /// </summary>
        private partial class PropertySerializationInfo
        {
        }

        /// <summary>
        /// Internal class used to help create deserializer methods.
        /// </summary>
        private class DeserializationInfo
        {
        }

        /// <summary>
        /// Internal class used to help create deserializer methods.
        /// </summary>
        private partial class FieldDeserializationInfo
        {
        }

        /// <summary>
        /// Internal class used to help create deserializer methods.
        /// </summary>
        private partial class PropertyDeserializationInfo
        {
        }
    }
}
