/*
 * Serializes parts either by value, as the full part, or by reference, as its ObjectID, which is
 * looked up again in the GameRoot on read. Write chooses by whether the object is wrapped in
 * ByValue<Part>, and Read by the requested type. A null part, ObjectID.None and an id with no
 * registered Part all come back as null.
 */
using System;
using Halfling;
using Halfling.Network;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Game;

namespace ZennoVik.Ships.Parts
{
    internal class PartReferenceSerializer
        : IGenericSerializer, IGenericDeserializer
    {
        private readonly GameRoot _game;
        public PartReferenceSerializer(GameRoot game)
        {
            if (game == null)
                throw new ArgumentNullException("game");

            _game = game;
        }

        public bool CanWrite(Type type)
        {
            return type == typeof(Part) || type == typeof(ByValue<Part>);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            if (obj is ByValue<Part>)
            {
                Part part = (Part)(ByValue<Part>)obj;
                part.WriteTo(writer, progressTracker);
            }
            else
            {
                Part part = (Part)obj;
                // The part's last assigned object id is its reference; null maps to ObjectID.None.
                ObjectID id = part != null ? part.LastObjectID.Value
                    : ObjectID.None;
                writer.Write(id);
            }
        }

        public bool CanRead(Type type)
        {
            return type == typeof(Part) || type == typeof(ByValue<Part>);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            if (type == typeof(ByValue<Part>))
            {
                // The explicit cast uses a conversion from Part to ByValue<Part> to wrap the
                // freshly read part.
                return (ByValue<Part>)new Part(reader);
            }
            else
            {
                ObjectID id = reader.Read<ObjectID>();
                if (id != ObjectID.None)
                {
                    Part part;
                    // The lookup must find a Part under this id; otherwise null is returned.
                    if (_game.TryGetObjectByID(id, out part))
                        return part;
                }

                return null;
            }
        }
    }
}
