/*
 * Writes ships into a save so that each Ship appears in full only once. Ships get int IDs counting
 * up from int.MinValue in the order they are first seen. The first write of a ship emits its ID
 * and body, later writes emit only the ID, and null is written as int.MaxValue, the marker
 * LoadGameShipDeserializer turns back into null.
 */
using System;
using System.Collections.Generic;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships
{
    /// <summary>
    /// Serializes ships as part of a SaveGameSerializer.
    /// </summary>
    internal class SaveGameShipSerializer : IGenericSerializer
    {
        /// <summary>
        /// Kept for this instance's lifetime, so IDs keep counting across every ship written
        /// through it.
        /// </summary>
        private readonly Dictionary<Ship,int> _idsByShip
            = new Dictionary<Ship,int>();

        public bool CanWrite(Type type)
        {
            return type == typeof(Ship);
        }

        public void
        Write(
            GenericSerialWriter writer,
            object obj,
            Type type,
            ProgressTracker progressTracker)
        {
            var ship = (Ship)obj;

            if (ship != null)
            {
                int id;
                if (_idsByShip.TryGetValue(ship, out id))
                {
                    writer.Write("UniqueID", id);
                }
                else
                {
                    // For example, the first ship gets int.MinValue and the second int.MinValue +
                    // 1, which keeps IDs well away from the int.MaxValue null marker.
                    id = int.MinValue + _idsByShip.Count;
                    // Registered before the body is written, so a reference back to this ship from
                    // inside its own data comes out as an ID only.
                    _idsByShip.Add(ship, id);
                    writer.Write("UniqueID", id);
                    writer.Write(ship, true, false, progressTracker);
                }
            }
            else
            {
                writer.Write("UniqueID", int.MaxValue);
            }
        }
    }
}
