using Halfling.ObjectBits;
using Halfling.RawBits;
using System;

namespace Halfling.Serialization.ObjectBits
{
    public partial class ObjectBitsSerializer
    {
        /// <summary>
        /// Returns true if this serializer can serialize the given type.
        /// </summary>
        /// <param name="type">Type to check.</param>
        /// <returns>True if this serializer can serialize the given type.</returns>
        public bool can_serialize(Type type)
        {
            return caching_serializers.ContainsKey(type) || serializers.Exists(s => s.Value.CanWrite(type));
        }

        /// <summary>
        /// Returns true if this serializer can deserialize the given type.
        /// </summary>
        /// <param name="type">Type to check.</param>
        /// <returns>True if this serializer can deserialize the given type.</returns>
        public bool can_deserialize(Type type)
        {
            return deserializers.Exists(d => d.Value.CanRead(type));
        }
    }
}
