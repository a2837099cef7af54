/*
 * Declares ObjectTextSerializer with six private nested helper classes. Each helper has only an
 * empty public constructor and no state. They are split by direction (serialization or
 * deserialization) and by target (a whole object, a field or a property).
 */
using Halfling.ObjectText;
using Halfling.Pooling;

namespace Halfling.Serialization.ObjectText
{
    /// <summary>
    /// Handles saving and loading types, primitives, structures, and nested structures.
    /// </summary>
    public class ObjectTextSerializer
    {
        #region Additional Helper Classes
        /// <summary>
        /// Because these classes are private, only code inside ObjectTextSerializer can create or
        /// use them.
        /// </summary>
        private class SerializationInfo
        {
            public SerializationInfo()
            {
            }
        }
        private class FieldSerializationInfo
        {
            public FieldSerializationInfo()
            {
            }
        }
        private class PropertySerializationInfo
        {
            public PropertySerializationInfo()
            {
            }
        }
        private class DeserializationInfo
        {
            public DeserializationInfo()
            {
            }
        }
        private class FieldDeserializationInfo
        {
            public FieldDeserializationInfo()
            {
            }
        }
        private class PropertyDeserializationInfo
        {
            public PropertyDeserializationInfo()
            {
            }
        }
        #endregion
    }
}
