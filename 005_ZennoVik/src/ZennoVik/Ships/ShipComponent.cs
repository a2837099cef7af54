/*
 * Base class for components that may be attached only to a Ship node: attaching to any other node
 * throws. It keeps the Ship it is attached to and exposes the root node as a GameRoot. Subclasses
 * override the ship-specific hooks instead of the sealed component callbacks. Serialization writes
 * and reads the component's members by reflection, and subclasses can extend it.
 */
using System;
using ZennoVik.Game;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using Halfling;

namespace ZennoVik.Ships
{
    [ReflectiveSerializable(Explicit = true)]
    internal abstract class ShipComponent : Component
    {
        public Ship Ship { get; private set; }

        public GameRoot Game
        { get { return this.RootNode as GameRoot; } }

        public virtual void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
        {
            if (writer == null)
            {
                throw new ArgumentNullException("writer");
            }
            writer.ReflectiveWrite(this);
        }
        public virtual void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
        {
            if (reader == null)
            {
                throw new ArgumentNullException("reader");
            }
            reader.ReflectiveRead(this);
        }

        /// <summary>
        /// The hook runs before Ship is assigned, so during OnShipComponentAttaching the Ship
        /// property still holds its previous value; the ship is passed as an argument instead.
        /// </summary>
        protected sealed override void OnComponentAttaching(Node node)
        {
            Ship ship = node as Ship;
            if (ship == null)
            {
                throw new InvalidOperationException("Attempted to attach a ShipComponent to a non-ship node.");
            }
            this.OnShipComponentAttaching(ship);
            this.Ship = ship;
        }
        protected virtual void OnShipComponentAttaching(Ship ship)
        {
        }

        /// <summary>
        /// Ship is cleared before the hook runs, and the former ship is handed to
        /// OnShipComponentDetached as its argument.
        /// </summary>
        protected sealed override void OnComponentDetached(Node node)
        {
            Ship ship = this.Ship;
            this.Ship = null;
            this.OnShipComponentDetached(ship);
        }
        protected virtual void OnShipComponentDetached(Ship ship)
        { }
    }
}
