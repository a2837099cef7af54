/*
 * Keeps the doors of destroyed ship parts so they can be drawn on the redprint layer, saved and
 * restored. DestroyedDoor builds a quad in the ship's redprint door layer when it is attached to a
 * node, and releases it when detached. DestroyedDoorsManager is built over the ship's
 * DestroyedParts collection. ReadFrom and LoadSaveData rebuild doors from DoorSaveData, skipping
 * locations that CanAddDoorAt rejects. WriteTo stores GetSaveData under the "DestroyedDoors" key.
 */
using System;
using Halfling;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using static Halfling.App;
using Halfling.Input;
using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using Halfling.Timing;
using ZennoVik.Ships;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Commands;
using ZennoVik.Ships.Rendering;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Repairs;
using Halfling.Logging;

namespace ZennoVik.Ships.Repairs
{
    class DestroyedDoor : CommonBaseDoor
    {
        private ManagedShipQuad _quad;

        public DestroyedDoor(DoorRules rules, DoorLocation loc) : base(rules, loc) { }

        protected override void OnComponentAttached(Node node)
        {
            // The sprite is the blueprint atlas sprite for the door's orientation, centred on the
            // door location with zero offset and direction; the clock is null when Ship.Root is
            // null.
            _quad = new ManagedShipQuad(Ship.RedprintRenderer.DoorQuads, Rules.GetBlueprintAtlasSprite(Location.Orientation), false, Location.Center, 
                Vector2D.Zero, Direction.Zero, Ship.Root?.Clock);
        }

        protected override void OnComponentDetaching(Node node)
        {
            // The quad's sprite is set to null before the field is cleared, and a later attach
            // builds a fresh quad.
            _quad.Sprite = null;
            _quad = null;
        }
    }

    class DestroyedDoorsManager : CommonBaseDoorsManager<DestroyedDoor, DestroyedPart>
    {
        public DestroyedDoorsManager(Ship ship) : base(ship.DestroyedParts) { }

        public void LoadSaveData(DoorSaveData[] saveData, IntVector2D offset = default(IntVector2D))
        {
            if(saveData == null)
            {
                throw new ArgumentNullException(nameof(saveData));
            }

            foreach (var save in saveData)
            {
                var slocation = save.Location;
                // The offset shifts only the cell, so saved cell (3,4) with offset (10,0) becomes
                // (13,4) with the same orientation; ReadFrom uses the default offset, so cells
                // load as saved.
                var loc = new DoorLocation(slocation.Cell + offset, slocation.Orientation);
                // A location CanAddDoorAt refuses is skipped, so the rest of the array still
                // loads.
                if (!CanAddDoorAt(loc, false))
                {
                    continue;
                }

                // A save with no ID string gets the ship's default door rules.
                var rules = save.IDString != null ? Ship.Rules.GetDoorByID(save.IDString) : Ship.Rules.DefaultDoor;
                CreateDestroyedDoor(rules, loc);
            }
        }

        #region ProseableComponent Implementation
        public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            // Base state is written before the door list, matching the order ReadFrom reads them
            // back.
            base.WriteTo(writer, pt);

            writer.Write("DestroyedDoors", GetSaveData());
        }
        
        public override void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            base.ReadFrom(reader, pt);

            // The key must match the one WriteTo uses; a null result makes LoadSaveData throw
            // ArgumentNullException.
            var saveData = reader.Read<DoorSaveData[]>("DestroyedDoors");

            LoadSaveData(saveData);
        }
        #endregion

        public DestroyedDoor CreateDestroyedDoor(DoorRules rules, DoorLocation loc)
        {
            var door = new DestroyedDoor(rules, loc);
            AddDestroyedDoor(door);

            return door;
        }

        public void AddDestroyedDoor(DestroyedDoor door)
        {
            if(door == null)
            {
                throw new ArgumentNullException(nameof(door));
            }

            AddDoor(door);
        }

        public void RemoveDestroyedDoor(DestroyedDoor door)
        {
            RemoveDoor(door);
        }

        public void Clear()
        {
            // The loop ends only because each removal lowers Count; GetAnyDoor picks which door
            // goes next.
            while(Count > 0)
            {
                RemoveDestroyedDoor(GetAnyDoor());
            }
        }
    }
}
