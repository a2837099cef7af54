/*
 * Handles OwnerID values in generic serialization by writing nothing for them and, on reading,
 * producing an OwnerID with the ID given at construction, so every owner read back becomes the
 * local owner.
 */
using System;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Networking
{
    /// <summary>
    /// Generic serializer that converts all OwnerID types to the local owner ID.
    /// </summary>
    internal class LocalOwnerIDSerializer : IGenericSerializer, IGenericDeserializer
    {
        private readonly int _localID;

        public LocalOwnerIDSerializer(int localID)
        {
            _localID = localID;
        }

        public bool CanWrite(Type type)
        {
            return type == typeof(OwnerID);
        }

        /// <summary>
        /// Writes no data, so Read must not consume any either.
        /// </summary>
        public void Write(GenericSerialWriter writer, Object obj, Type type, ProgressTracker progressTracker)
        {
        }

        public bool CanRead(Type type)
        {
            return type == typeof(OwnerID);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            // Ignores the reader and the requested type.
            return new OwnerID(_localID);
        }
    }
}
