/*
 * Describes what a ship command is aimed at: either a map location or another ship, as two nested
 * variants of one abstract base.
 */
using System;

using Halfling.Geometry;

namespace ZennoVik.Ships.Commands
{
    abstract class CommandContext
    {
        /// <summary>
        /// Private, so only the nested types can derive from the base.
        /// </summary>
        private CommandContext()
        {
        }

        public class PointContext : CommandContext
        {
            public readonly Vector2D Location;

            public PointContext(Vector2D location)
            {
                Location = location;
            }
        }

        public class ShipContext : CommandContext
        {
            public readonly Ship Target;

            public ShipContext(Ship target)
            {
                if (target == null)
                    throw new ArgumentNullException("target");

                Target = target;
            }
        }
    }
}
