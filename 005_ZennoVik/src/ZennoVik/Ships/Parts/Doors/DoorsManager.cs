/*
 * Tracks the ship's physical doors and keeps each one paired with the blueprint door at the same
 * place with the same rules. Each added physical door is looked up among the blueprint doors and
 * is either matched or put in an unmatched set. Blueprint additions and removals flip the state of
 * the matching physical door. Blueprint handlers are attached only when the ship raises
 * ComponentsCreated. Saving writes door rule IDs with their locations, and loading recreates the
 * doors through CreateDoor. Destroyed doors that are not holes are recorded with the ship and can
 * later be rebuilt in place of the holes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Repairs;

namespace ZennoVik.Ships.Parts.Doors
{
    internal class DoorsManager : CommonBaseDoorsManager<Door, Part>
    {
        /// <summary>
        /// Physical doors that have no blueprint counterpart; the constructor exposes them
        /// read-only through UnmatchedDoors.
        /// </summary>
        private readonly HashSet<Door> _unmatchedDoors = new HashSet<Door>();

        public event Action<Door> DoorMatched;
        public event Action<Door> DoorUnmatched;

        public ICollection<Door> UnmatchedDoors { get; private set; } 

        public bool MatchesBlueprints
        {
            // True only when both sides are paired: no physical door lacks a blueprint and no
            // blueprint door lacks a physical door.
            get { return this._unmatchedDoors.Count == 0 && this.Ship.BlueprintDoors.UnmatchedDoors.Count == 0; }
        }

        public DoorsManager(Ship ship)
            : base(ship.Parts)
        {
            this.UnmatchedDoors = this._unmatchedDoors.AsReadOnly();

            ship.ComponentsCreated += this.OnShipComponentsCreated;
            this.DoorAdded += this.OnPhysicalDoorAdded;
            this.DoorRemoving += this.OnPhysicalDoorRemoving;
        }

        public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
        {
            if (writer == null)
                throw new ArgumentNullException("writer");

            // Base data is written before the "Doors" entry, the same order ReadFrom reads them
            // back.
            base.WriteTo(writer, pt);

            writer.Write("Doors", this.GetSaveData());
        }

        public override void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
        {
            if (reader == null)
                throw new ArgumentNullException("reader");

            base.ReadFrom(reader, pt);

            var doorsSaveData = reader.Read<DoorSaveData[]>("Doors");
            foreach (var t in doorsSaveData)
            {
                // A save entry with a null IDString falls back to the ship's default door rules.
                var rules = t.IDString != null
                    ? this.Ship.Rules.GetDoorByID(t.IDString)
                    : this.Ship.Rules.DefaultDoor;
                // Loaded doors go through CreateDoor, the same path as newly built ones, rather
                // than being inserted directly.
                this.CreateDoor(rules, t.Location);
            }

            // This key may be missing from a save; DestroyedDoors is then left as it was. The
            // records are loaded with a zero offset.
            if (reader.HasValueAt("DestroyedDoors"))
            {
                this.Ship.DestroyedDoors.LoadSaveData(reader.Read<DoorSaveData[]>("DestroyedDoors"), default(IntVector2D));
            }
        }

        private void OnShipComponentsCreated(object sender, EventArgs e)
        {
            this.Ship.BlueprintDoors.DoorAdded += this.OnBlueprintDoorAdded;
            this.Ship.BlueprintDoors.DoorRemoving += this.OnBlueprintDoorRemoving;
        }

        /// <summary>
        /// When a blueprint door appears over an existing exact physical door, that door leaves the
        /// unmatched set, is told which blueprint it matches, and DoorMatched is raised.
        /// </summary>
        private void OnBlueprintDoorAdded(BlueprintDoor blueprintDoor)
        {
            var physicalDoor = this.GetMatchingDoor(blueprintDoor);
            if (physicalDoor != null)
            {
                this._unmatchedDoors.Remove(physicalDoor);
                physicalDoor.OnMatched(blueprintDoor);

                if (this.DoorMatched != null)
                {
                    this.DoorMatched(physicalDoor);
                }
            }
        }

        /// <summary>
        /// This is the reverse of OnBlueprintDoorAdded: the physical door under the blueprint being
        /// removed becomes unmatched and DoorUnmatched is raised.
        /// </summary>
        private void OnBlueprintDoorRemoving(BlueprintDoor blueprintDoor)
        {
            var physicalDoor = this.GetMatchingDoor(blueprintDoor);
            if (physicalDoor != null)
            {
                this._unmatchedDoors.Add(physicalDoor);
                physicalDoor.OnUnmatched();

                if (this.DoorUnmatched != null)
                {
                    this.DoorUnmatched(physicalDoor);
                }
            }
        }

        /// <summary>
        /// A physical door added with no blueprint door at its place goes into the unmatched set;
        /// otherwise it is paired at once.
        /// </summary>
        private void OnPhysicalDoorAdded(Door door)
        {
            var blueprintDoor = this.Ship.BlueprintDoors.GetMatchingBlueprintDoor(door);
            if (blueprintDoor == null)
            {
                this._unmatchedDoors.Add(door);
                door.OnUnmatched();
                if (this.DoorUnmatched != null)
                {
                    this.DoorUnmatched(door);
                }
            }
            else
            {
                door.OnMatched(blueprintDoor);
                if (this.DoorMatched != null)
                {
                    this.DoorMatched(door);
                }
            }
        }

        private void OnPhysicalDoorRemoving(Door door)
        {
            // The door leaves the unmatched set so it is not held after removal; HashSet.Remove
            // does nothing if the door was never in it.
            this._unmatchedDoors.Remove(door);
        }

        public Door CreateDoor(DoorRules rules, DoorLocation doorLoc)
        {
            if (rules == null)
                throw new ArgumentNullException("rules");

            var door = new Door(rules, doorLoc);

            this.AddDoor(door);
            return door;
        }

        public void AddDoor(Door door)
        {
            this.AddDoor(door, null);
        }

        public void RemoveDoor(Door door, bool destroyed)
        {
            if (door == null)
                throw new ArgumentNullException("door");

            this.RemoveDoor(door, null);

            // Holes are not recorded as destroyed doors. Rules and location are still read from
            // the door after it has left the collection.
            if (destroyed && !door.Rules.IsHole)
            {
                this.Ship.DestroyedDoors.CreateDestroyedDoor(door.Rules, door.Location);
            }
        }

        public void RebuildDestroyedDoors()
        {
            // The holes are copied into a list first, because removing them while enumerating this
            // collection would change it during iteration.
            var holes = new List<Door>(this.Where(d => d.Rules.IsHole));
            foreach (var door in holes)
            {
                this.RemoveDoor(door, null);
            }

            foreach (var dd in this.Ship.DestroyedDoors)
            {
                this.CreateDoor(dd.Rules, dd.Location);
            }

            // Destroyed records are cleared only after every one has been recreated as a door.
            this.Ship.DestroyedDoors.Clear();
        }

        public Door GetMatchingDoor(BlueprintDoor door)
        {
            // Requires the same rules and the same location, through GetExactDoor.
            return this.GetExactDoor(door.Rules, door.Location);
        }

        /// <summary>
        /// Yields horizontal doors along the top and bottom edges and vertical doors along the left
        /// and right edges. For example, Left 0, Top 0, Right 2 and Bottom 1 give horizontal doors
        /// at (0,0), (0,1), (1,0) and (1,1), then vertical doors at (0,0) and (2,0).
        /// </summary>
        public static IEnumerable<DoorLocation> GetAllDoorLocationsFor(IntRect rect)
        {
            for (int x = rect.Left; x < rect.Right; x++)
            {
                yield return new DoorLocation(new IntVector2D(x, rect.Top), DoorOrientation.Horizontal);
                yield return new DoorLocation(new IntVector2D(x, rect.Bottom), DoorOrientation.Horizontal);
            }
            for (int y = rect.Top; y < rect.Bottom; y++)
            {
                yield return new DoorLocation(new IntVector2D(rect.Left, y), DoorOrientation.Vertical);
                yield return new DoorLocation(new IntVector2D(rect.Right, y), DoorOrientation.Vertical);
            }
        }
    }
}
