/*
 * Write-only serializer for save games that stores each distinct Part in full once and writes
 * later occurrences as a number only. Ids come from a per-instance dictionary, so they are
 * consistent only across writes made through the same instance.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Application;
using Halfling.Game;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships.Parts
{
    internal class SaveGamePartSerializer : IGenericSerializer
    {
        private readonly Dictionary<Part, int> _idsByPart = new Dictionary<Part, int>();

        public bool CanWrite(Type type)
        {
            return type == typeof(Part);
        }

        public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
        {
            Part part = (Part)obj;
            if (part != null)
            {
                int id;
                if (_idsByPart.TryGetValue(part, out id))
                {
                    writer.Write("UniqueID", id);
                }
                else
                {
                    // Ids count up from int.MinValue: the first part gets int.MinValue, the second
                    // int.MinValue + 1, and so on.
                    id = int.MinValue + _idsByPart.Count;
                    _idsByPart.Add(part, id);
                    writer.Write("UniqueID", id);
                    // The id precedes the body, so a reader can tell a first occurrence from a
                    // repeat that has no body.
                    writer.Write(part, true, progressTracker: progressTracker);
                }
            }
            else
            {
                // Null is marked with int.MaxValue and nothing follows it.
                writer.Write("UniqueID", int.MaxValue);
            }
        }
    }
}
