/*
 * Keeps the parts destroyed on a ship so they can be shown as redprint sprites, checked against
 * surviving parts, and saved and reloaded. DestroyedPart adds a redprint sprite and blend sprite
 * when its rules supply them. Its door lookups go through the ship's DestroyedDoors manager rather
 * than the live doors. DestroyedPartsManager rebuilds parts from PartSaveData, skipping unknown
 * IDs and occupied rects, and writes them under the "DestroyedParts" key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Input;
using static Halfling.App;
using Halfling.Graphics;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Ships;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Rendering;
using ZennoVik.Ships.Commands;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Repairs;
using Halfling.Logging;

namespace ZennoVik.Ships.Repairs
{
    class DestroyedPart : CommonBasePart, IGenericSerializable
    {
        public DestroyedPart(PartRules rules, IntVector2D loc, int rot) : base(rules, loc, rot)
        {
            if(Rules.BlueprintSprite != null)
            {
                // The sprite objects are not kept in a field; the part is handed to their
                // constructors.
                new RedprintPartSprite(this, Rules.BlueprintSprite);
            }

            if(Rules.BlueprintBlendSprites != null)
            {
                new RedprintPartBlendSprite(this, Rules.BlueprintBlendSprites);
            }
        }

        public IEnumerable<DestroyedDoor> GetDestroyedDoors()
        {
            // Each door location on the part's rect is looked up in the destroyed doors; locations
            // with no destroyed door give null and are skipped, so fewer doors than locations may
            // be yielded.
            foreach (var doorLoc in DoorsManager.GetAllDoorLocationsFor(Rect))
            {
                var door = Ship.DestroyedDoors[doorLoc];
                if (door == null)
                    continue;

                yield return door;
            }
        }

        protected override bool ShipHasDoorAt(IntVector2D cell, TravelDirection dir)
        {
            // Door checks for a destroyed part consult the destroyed doors, not the live ship's
            // doors.
            return Ship.DestroyedDoors.HasDoorAt(cell, dir);
        }

        public bool HasAdjacentExistingPart()
        {
            // Only adjacent physical cells valid for the current rotation are checked; the first
            // cell holding a live part in Ship.Parts returns true, and with no such cell the
            // result is false.
            foreach( var cell in GetAdjacentCells(PartRectType.Physical, Rules.GetValidAdjacency(Rotation)))
            {
                if (Ship.Parts[cell, PartRectType.Physical] != null)
                    return true;
            }

            return false;
        }
    }

    class DestroyedPartsManager : CommonBasePartsManager<DestroyedPart>
    {
        public int DestroyedCrewCapacity
        {
            get
            {
                // Crew capacity is summed over every destroyed part; two parts with 2 and 3 give
                // 5, and an empty manager gives 0.
                return this.Sum(p => p.Rules.CrewCapacity);
            }
        }

        public void LoadSaveData(PartSaveData[] saveData, IntVector2D offset = default(IntVector2D))
        {
            if (saveData == null)
            {
                throw new ArgumentNullException(nameof(saveData));
            }

            foreach (var psd in saveData)
            {
                var id = psd.IDString;
                // Entries whose ID has no matching part rules are skipped.
                if (!Ship.Rules.TryGetPartByID(id, out PartRules rules))
                {
                    continue;
                }

                // Parts that can't rotate are forced to rotation 0 whatever the save holds.
                var rot = rules.IsRotateable ? psd.Rotation : 0;
                // The saved location includes a rules offset for the rotation, which is removed
                // here; saved (5,5), offset (2,0) and rules offset (1,1) give position (6,4).
                var pos = psd.Location + offset - rules.GetSaveLocationOffset(rot);
                var rect = rules.GetRect(pos, rot);

                // A part whose rect would hit an existing destroyed part is skipped instead of
                // being stacked.
                if (HasPartAt(rect, PartRectType.Normal))
                {
                    continue;
                }
                
                CreateDestroyedPart(rules, pos, rot);
            }
        }

        #region ProseableComponent Implementation
        public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
        {
            if (writer == null)
            {
                throw new ArgumentNullException(nameof(writer));
            }

            base.WriteTo(writer, pt);

            writer.Write("DestroyedParts", GetSaveData());
        }

        public override void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
        {
            if (reader == null)
            {
                throw new ArgumentNullException(nameof(reader));
            }

            base.ReadFrom(reader, pt);

            // The key must match WriteTo; a null array makes LoadSaveData throw
            // ArgumentNullException.
            var saveData = reader.Read<PartSaveData[]>("DestroyedParts");

            LoadSaveData(saveData);
        }
        #endregion

        public DestroyedPart CreateDestroyedPart(PartRules rules, IntVector2D loc, int rot)
        {
            var part = new DestroyedPart(rules, loc, rot);
            AddDestroyedPart(part);

            return part;
        }

        public void AddDestroyedPart(DestroyedPart part)
        {
            AddPart(part);
        }

        public void RemoveDestroyedPart(DestroyedPart part)
        {
            RemovePart(part);
        }

        public void Clear()
        {
            while (Count > 0)
            {
                // Index 0 is removed repeatedly until Count reaches zero.
                RemoveDestroyedPart(this[0]);
            }
        }
    }

}
