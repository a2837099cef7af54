/*
 * Serializes ships either by value, as the whole ship, or by reference, as an ObjectID that is
 * resolved again through the GameRoot lookup. Write picks the mode from the runtime object, where
 * a ByValue<Ship> wrapper means by value. Read picks it from the requested type. A null ship and
 * an unresolvable id both come back as null.
 */
using System;
using Halfling;
using Halfling.Network;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Ships.Parts;
using ZennoVik.Game;

namespace ZennoVik.Ships
{
    internal class ShipReferenceSerializer
        : IGenericSerializer, IGenericDeserializer
    {
        private readonly GameRoot _game;
        public ShipReferenceSerializer(GameRoot game)
        {
            if (game == null)
                throw new ArgumentNullException("game");

            _game = game;
        }

        public bool CanWrite(Type type)
        {
            // Both the plain Ship and its ByValue wrapper are claimed, so the one serializer
            // handles both forms.
            return type == typeof(Ship) || type == typeof(ByValue<Ship>);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            if (obj is ByValue<Ship>)
            {
                Ship ship = (Ship)(ByValue<Ship>)obj;
                ship.WriteTo(writer, progressTracker);
            }
            else
            {
                Ship ship = (Ship)obj;
                // A ship is identified by its parts manager's object id, and null is written as
                // ObjectID.None.
                ObjectID id = ship != null ? ship.Parts.LastObjectID.Value
                    : ObjectID.None;
                writer.Write(id);
            }
        }

        public bool CanRead(Type type)
        {
            return type == typeof(Ship) || type == typeof(ByValue<Ship>);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            if (type == typeof(ByValue<Ship>))
            {
                return new ByValue<Ship>(new Ship(reader));
            }
            else
            {
                ObjectID id = reader.Read<ObjectID>();
                if (id != ObjectID.None)
                {
                    PartsManager manager;
                    // The lookup yields the PartsManager registered under the id, and its owning
                    // Ship is returned; an unknown id falls through to null.
                    if (_game.TryGetObjectByID(id, out manager))
                        return manager.Ship;
                }

                return null;
            }
        }
    }
}
