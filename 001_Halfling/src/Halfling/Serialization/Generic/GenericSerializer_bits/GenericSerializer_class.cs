namespace Halfling.Serialization.Generic
{
    /// <summary>
    /// An instance of an GenericSerializer is used to serialize and deserialize generic objects.
    /// This class usually is an all-in-one serializer, but it supports installing additional serialization methods.
    /// Once you get a copy of this class, you'll usually not want to modify it.
    /// Instead, you'll make new instances and have them inherit this one.
    /// The static properties allow you to easily creat instances.
    /// </summary>
    public partial class GenericSerializer
    {
        /// <summary>
        /// Internal class used to collect data about a type's serializable fields and properties.
        /// </summary>
        private class SerializationInfo
        {
        }

        /// <summary>
        /// Internal class used to help create deserializer methods.
        /// </summary>
        private class DeserializationInfo
        {
        }
    }
}
