/*
 * Holds the location and owning ship common to all doors and reads door rules through the ship's
 * door manager. On removal it detaches the ship first, then runs the subclass cleanup hook, so
 * Rules cannot be read after removal.
 */
using System;

namespace ZennoVik.Ships.Parts.Doors
{
    internal abstract class CommonBaseDoor
    {
        #region Interface

        public DoorLocation Location { get; private set; }
        public Ship Ship { get; private set; }

        public DoorRules Rules { get { return Ship.Doors.Rules; } }

        #endregion

        #region Implementation

        protected CommonBaseDoor(DoorLocation loc, Ship ship)
        {
            if (ship == null)
                throw new ArgumentNullException("ship");

            Location = loc;
            Ship = ship;
        }

        public void OnRemoved()
        {
            Ship = null;

            OnRemovedFromShip();
        }
        protected virtual void OnRemovedFromShip()
        {
        }

        #endregion
    }
}
