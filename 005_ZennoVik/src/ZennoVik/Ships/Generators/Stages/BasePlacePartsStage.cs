using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Developer.Editing;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Blueprints;

namespace ZennoVik.Ships.Generators.Stages
{
    /// <summary>
    /// Abstract base class for generator stages that place parts, providing the
    /// logic for how to pick a location for new parts.  We review only those locations
    /// wherein the entirety of the new part's physical rect is over previously defined
    /// space -- as defined by ReplaceableParts.
    /// </summary>
    internal abstract class BasePlacePartsStage : GeneratorStage
    {
        //  -- Serialized properties --

        /// <summary>
        /// The list of parts which are OK to overwrite.  New parts are only placed
        /// where they lie entirely over parts of these types.
        /// </summary>
        /// <remarks>
        /// Note that these are checked against the new part's entire physical rect.
        /// </remarks>
        [Serial(Optional = true), Editable]
        public PartRules[] ReplaceableParts = new PartRules[] { ShipRules.Player.DefaultPart };

        /// <summary>
        /// For new parts, when we are checking to make sure that placing
        /// the new part doesn't make us unable to go from one of its
        /// surrounding cells to another, this is the max path distance
        /// we'll try looking for.
        /// </summary>
        [Serial(Optional = true), Editable]
        public int ContiguousPathSearchLength = 16;

        // -- Protected Methods --

        /// <summary>
        /// Given the ship and a specific rotation, locates a location to place
        /// the given part.  This searches for any location compatible with the
        /// ship (i.e. which could be added without altering the blueprint), in any
        /// location given the ReplaceableParts.  The precedence is given by
        /// locationComparison.
        /// </summary>
        protected bool TryFindBestPartLocation(
            Ship ship, PartRules part, int rot, LocationComparison locationComparison,
            Rand rand, out IntRect foundLoc)
        {
            int foundRot;
            return TryFindBestPartLocation(ship, part, new int[] { rot }, locationComparison,
                rand, out foundLoc, out foundRot);
        }

        /// <summary>
        /// Locates a location to place the given part with any rotation supported
        /// by the part.  This searches for any location compatible with the
        /// ship (i.e. which could be added without altering the blueprint), in any
        /// location given the ReplaceableParts.  The precedence is given by
        /// locationComparison.
        /// </summary>
        protected bool TryFindBestPartLocation(
            Ship ship, PartRules part, LocationComparison locationComparison,
            Rand rand, out IntRect foundLoc, out int foundRot)
        {
            return TryFindBestPartLocation(ship, part, null, locationComparison,
                rand, out foundLoc, out foundRot);
        }

        /// <summary>
        /// Locates a location to place the given part with any of the given rotations (tried
        /// in that order, given equal comparisons).  This searches for any location compatible with the
        /// ship (i.e. which could be added without altering the blueprint), in any
        /// location given the ReplaceableParts.  The precedence is given by
        /// locationComparison.
        /// </summary>
        protected bool TryFindBestPartLocation(Ship ship, PartRules part,
            int[] rotsInPreferenceOrder, LocationComparison locationComparison,
            Rand rand, out IntRect foundLoc, out int foundRot)
        {
            if (ship == null)
                throw new ArgumentNullException("ship");
            if (part == null)
                throw new ArgumentNullException("part");
            if (locationComparison == null)
                throw new ArgumentNullException("locationComparison");
            if (rand == null)
                throw new ArgumentNullException("rand");

            if (rotsInPreferenceOrder == null)
            {
                rotsInPreferenceOrder = new int[] { 0, 1, 2, 3 };
                rand.RandomizeOrder<int>(rotsInPreferenceOrder);
            }

            // Search the replaceable cells for a location better than any
            // previous location found, but also valid.
            var replaceableCells = new List<IntVector2D>(
                ship.Parts.Where(p => IsPartReplaceable(p)).
                SelectMany(p => p.GetCells(PartRectType.Normal)));
            // (Note: I would rather do it using a RouletteWheel here, but we have to
            //  do this so that we have a 100% solid chance of finding a solution in small
            //  cases.)
            rand.RandomizeOrder<IntVector2D>(replaceableCells); // and the cells
            IntRect? bestLoc = null; int bestRot = 0;
            foreach (int rot in rotsInPreferenceOrder)
            {
                for (int c = 0; c < replaceableCells.Count; c++)
                {
                    // (We iterate over the cells, because the physical rect
                    // may be laid out differently than the normal rect, so we
                    // just basically pick any cell in the cells list we were given,
                    // then return to the top-left for the actual location on the new
                    // part.)
                    IntRect loc = part.GetRect(
                        replaceableCells[c] - part.GetPhysicalLocationOffset(rot), rot);
                    if ((bestLoc == null) ||
                        locationComparison(ship, loc, rot, bestLoc.Value, bestRot) > 0)
                    {
                        // The rect is better than any found previously, so validate it:
                        if (IsNewPartLocationValid(ship, part, loc.Location, rot))
                        {
                            // We have a new best location!
                            bestLoc = loc; bestRot = rot;
                        }
                    }
                }
            }
            if (bestLoc != null)
            {
                foundLoc = bestLoc.Value;
                foundRot = bestRot;
                return true;
            }
            else
            {
                foundLoc = IntRect.Zero;
                foundRot = 0;
                return false;
            }
        }

        /// <summary>
        /// Returns if the location and rotation specified is a valid spot to
        /// place the new part.  The ship is also provided as a parameter for
        /// subclasses that define custom behavior involving the ship.
        /// </summary>
        protected virtual bool IsNewPartLocationValid(Ship ship, PartRules part, IntVector2D loc, int rot)
        {
            var normalRect = part.GetRect(loc, rot);
            var rect = part.GetPhysicalRect(loc, rot);
            return
                // They are above old parts (defined by a variable list):
                IsRectReplaceable(ship, rect) &&
                // They can be attached to the blueprint without overwrite of an existing part:
                ship.BlueprintParts.IsNewPartValid(part, loc, rot,
                BlueprintPartsManager.AllowOverwriteMode.FullRect, false) &&
                // They have at least one neighbor from or to which a door can be placed:
                NewPartHasAtLeastOneDoor(ship, part, loc, rot) &&
                // We don't remove the "connectedness" of the walkable space surrounding the part:
                CheckPathSurroundingRemainsContiguous(ship, normalRect);
        }

        /// <summary>
        /// Collects the cells adjacent to the rect which have a part and are not walled
        /// off from their neighbor toward the rect, then makes sure that every one of
        /// them can still be reached from the others without passing through the rect.
        /// </summary>
        protected bool CheckPathSurroundingRemainsContiguous(Ship ship, IntRect rect)
        {
            var remaining = new HashSet<IntVector2D>();
            foreach (var borderCell in rect.GetAdjacentCells(false))
            {
                var borderPart = ship.Parts[borderCell, PartRectType.Normal];
                if (borderPart != null)
                {
                    IntVector2D outdex;
                    if (borderCell.X < rect.Left)
                        outdex = new IntVector2D(borderCell.X + 1, borderCell.Y);
                    else if (borderCell.X >= rect.Right)
                        outdex = new IntVector2D(borderCell.X - 1, borderCell.Y);
                    else if (borderCell.Y < rect.Top)
                        outdex = new IntVector2D(borderCell.X, borderCell.Y + 1);
                    else
                        outdex = new IntVector2D(borderCell.X, borderCell.Y - 1);
                    var outdexPart = ship.Parts[outdex, PartRectType.Normal];
                    if (outdexPart != null && !borderPart.IsWalledAgainst(outdexPart, outdex))
                        remaining.Add(borderCell);
                }
            }
            if (remaining.Count == 0)  // No neighbors that would be stopped by a wall
                return true;
            var initialCell = remaining.First();  // Any old cell'll do
            // Find each cell reachable from this point without entering the rect:
            foreach (var pair in ship.Paths.BreadthFirstPassabilitySearch(
                initialCell, ContiguousPathSearchLength,
                c => !rect.Contains(c), null))
            {
                remaining.Remove(pair.First);
                // Last border cell is done; success!
                if (remaining.Count == 0)
                    return true;
            }
            // At least one border cell lay unreachable:
            return false;
        }

        /// <summary>
        /// Returns if the rect is entirely over parts that we may overwrite.
        /// Subclasses may override for custom behavior.
        /// </summary>
        protected virtual bool IsRectReplaceable(Ship ship, IntRect rect)
        {
            if (ship == null)
                throw new ArgumentNullException("ship");

            foreach (var location in rect)
            {
                Part part = ship.Parts[location, PartRectType.Normal];
                if (part == null || !IsPartReplaceable(part))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Returns if the part is one this stage is allowed to replace.
        /// Subclasses may override for custom behavior.
        /// </summary>
        protected virtual bool IsPartReplaceable(Part part)
        {
            if (part == null)
                throw new ArgumentNullException("part");
            return IsPartReplaceable(part.Rules);
        }

        /// <summary>
        /// Returns if the part is one this stage is allowed to replace.
        /// Subclasses may override for custom behavior.
        /// </summary>
        protected virtual bool IsPartReplaceable(PartRules part)
        {
            if (part == null)
                throw new ArgumentNullException("part");
            return Algorithms.IndexOf(ReplaceableParts, part) >= 0;
        }

        /// <summary>
        /// Simulates attaching the new part and checks if at least one door
        /// would be added for it.
        /// </summary>
        protected static bool NewPartHasAtLeastOneDoor(Ship ship, PartRules part,
            IntVector2D loc, int rot)
        {
            if (!part.AutoAddDoor)
                // We don't care to check if it has a door, because this part
                // doesn't get doors added automatically.
                return true;

            using (var info = ShipUpdateInfo.Alloc())
            {
                info.TryAddBlueprintPart(
                    ship, part, loc, rot, false, true, true, false, true);
                return info.BlueprintDoorsToAdd.Count > 0;
            }
        }

        /// <summary>
        /// Returns if the cell is on the outside of the ship.  Optionally,
        /// diagonals are considered to be outside even if all four on-axis
        /// directions are filled.
        /// </summary>
        protected static bool IsCellAdjacentToExterior(Ship ship, IntVector2D cell, bool includeDiagonals)
        {
            if (!ship.Parts.HasPartAt(cell, PartRectType.Normal))
                return false;
            if (includeDiagonals)
            {
                IntVector2D nw = new IntVector2D(cell.X - 1, cell.Y - 1);
                IntVector2D ne = new IntVector2D(cell.X + 1, cell.Y - 1);
                IntVector2D sw = new IntVector2D(cell.X - 1, cell.Y + 1);
                IntVector2D se = new IntVector2D(cell.X + 1, cell.Y + 1);
                if (!ship.Parts.HasPartAt(nw, PartRectType.Normal) ||
                    !ship.Parts.HasPartAt(ne, PartRectType.Normal) ||
                    !ship.Parts.HasPartAt(sw, PartRectType.Normal) ||
                    !ship.Parts.HasPartAt(se, PartRectType.Normal))
                    return true;
            }
            IntVector2D n = new IntVector2D(cell.X - 1, cell.Y);
            IntVector2D e = new IntVector2D(cell.X + 1, cell.Y);
            IntVector2D w = new IntVector2D(cell.X, cell.Y - 1);
            IntVector2D s = new IntVector2D(cell.X, cell.Y + 1);
            if (!ship.Parts.HasPartAt(n, PartRectType.Normal) ||
                !ship.Parts.HasPartAt(e, PartRectType.Normal) ||
                !ship.Parts.HasPartAt(w, PartRectType.Normal) ||
                !ship.Parts.HasPartAt(s, PartRectType.Normal))
                return true;
            return false;
        }

        // -- Class containers for generation logic --

        /// <summary>
        /// Controls how parts placed by this stage are placed.
        /// </summary>
        public enum PartPlacementStrategy
        {
            /// <summary>
            /// No preference between locations is made -- the first valid location
            /// found is always picked.
            /// </summary>
            None,

            /// <summary>
            /// Prefers the most central locations.
            /// </summary>
            Centralized,

            /// <summary>
            /// Prefers the deepest locations within the existing blueprint the ship
            /// has now.
            /// </summary>
            Protected,

            /// <summary>
            /// Prefers locations whose edges align with adjacent parts of more than one cell.
            /// </summary>
            AlignWithSimilar
        }

        // -- Protected Class Containers --

        /// <summary>
        /// Compares two part placements, returning a result which is first-better
        /// (positive), equal (zero), or second-better (negative).
        /// </summary>
        protected delegate int LocationComparison(
            Ship ship,
            IntRect aLoc, int aRot,
            IntRect bLoc, int bRot);

        /// <summary>
        /// Weights for each of the four rotations, used to pick a weighted random
        /// order of rotations.
        /// </summary>
        [ReflectiveSerializable(Explicit = true), ReflectiveEditable(Explicit = true)]
        public class RotationWeightValues
        {
            /// <summary>
            /// Selects a weighted random sequence of the rotations with positive weights.
            /// Whichever rotation has the most weight is the most likely to come first.
            /// </summary>
            public int[] PickRotationSequence(Rand rand)
            {
                var roulette = new RouletteWheel<int>();
                if (this.RotZeroWeight > 0)
                    roulette.Add(0, this.RotZeroWeight);
                if (this.RotOneWeight > 0)
                    roulette.Add(1, this.RotOneWeight);
                if (this.RotTwoWeight > 0)
                    roulette.Add(2, this.RotTwoWeight);
                if (this.RotThreeWeight > 0)
                    roulette.Add(3, this.RotThreeWeight);
                if (roulette.Count == 0){
                    throw new InvalidOperationException("Tried to pick a random weighted rotation sequence, " +
                        "but no rotations had positive weights.");
                }

                List<int> rots = new List<int>(roulette.Count);
                while (roulette.Count > 0)
                {
                    var result = roulette.PickRandom(rand);
                    roulette.Remove(result);
                    rots.Add(result.Object);
                }
                return rots.ToArray();
            }

            /// <summary>
            /// The weight of rot=0.
            /// </summary>
            [Serial(Optional = true), Editable, Ranged(0, 10, HasSlider = true, SliderInterval = 1)]
            public float RotZeroWeight = 1;

            /// <summary>
            /// The weight of rot=1.
            /// </summary>
            [Serial(Optional = true), Editable, Ranged(0, 10, HasSlider = true, SliderInterval = 1)]
            public float RotOneWeight = 1;

            /// <summary>
            /// The weight of rot=2.
            /// </summary>
            [Serial(Optional = true), Editable, Ranged(0, 10, HasSlider = true, SliderInterval = 1)]
            public float RotTwoWeight = 1;

            /// <summary>
            /// The weight of rot=3.
            /// </summary>
            [Serial(Optional = true), Editable, Ranged(0, 10, HasSlider = true, SliderInterval = 1)]
            public float RotThreeWeight = 1;
        }

        // -- Protected Class Methods --

        // The default comparison that says that a part is always as good as the best
        // previously existing part (so we always pick the first we find).
        protected static int DefaultComparison(
            Ship ship, IntRect aLoc, int aRot, IntRect bLoc, int bRot)
        {
            return 0;
        }

        // Whichever location is closer to the ship's center is better (returns positive).
        protected static int CentralizedComparison(
            Ship ship, IntRect aLoc, int aRot, IntRect bLoc, int bRot)
        {
            var center = ship.Parts.LocalCenter;
            float arDist = center.DistanceSquaredTo((Vector2D)aLoc.IntCenter);
            return center.DistanceSquaredTo((Vector2D)bLoc.IntCenter).CompareTo(arDist);
        }

        // Whichever location is more protected is better (returns positive)
        protected static int ProtectedComparison(
            Ship ship, IntRect aLoc, int aRot, IntRect bLoc, int bRot)
        {
            return GetProtectionDepth(ship, aLoc, aRot) - GetProtectionDepth(ship, bLoc, bRot);
        }

        // Returns the number of layers of parts there are between the rect's perimeter and
        // the nearest cell without a part.
        protected static int GetProtectionDepth(Ship ship, IntRect loc, int rot)
        {
            int ret = 0;

            HashSet<IntVector2D> included = new HashSet<IntVector2D>(loc);
            HashSet<IntVector2D> bordered = new HashSet<IntVector2D>(loc.GetBorderCells());
            HashSet<IntVector2D> swap = new HashSet<IntVector2D>();
            while (bordered.Count > 0)
            {
                foreach (IntVector2D cell in bordered)
                    foreach (IntVector2D neighbor in new IntRect(cell, IntVector2D.One).GetAdjacentCells(false))
                    {
                        if (!ship.Parts.HasPartAt(neighbor, PartRectType.Normal))
                            return ret;  // The location is adjacent to a slot where there is no part...

                        if (!included.Contains(neighbor))
                        {
                            included.Add(cell);
                            swap.Add(neighbor);
                        }
                    }

                // Move to the next layer:
                Util.Swap(ref bordered, ref swap);
                swap.Clear();
                ++ret;
            }
            return ret;
        }

        /// <summary>
        /// Counts the parts of more than one cell adjacent to the location (diagonals
        /// included) whose rect shares the location's X and width, or its Y and height.
        /// </summary>
        protected static int CountAlignedParts(Ship ship, IntRect loc)
        {
            var set = new HashSet<Part>();
            foreach (var cell in loc.GetAdjacentCells(true))
            {
                var part = ship.Parts[cell, PartRectType.Normal];
                if (part != null)
                {
                    if (part.Rect.Area > 1)
                    {
                        var aRect = part.Rect;
                        // I'd prefer to use Intersect here, but since the rects' edges
                        // are touching, and their interiors aren't overlapped, Intersect
                        // returns an "empty" rect of the touching dimension's width on that
                        // edge (so, if two rects are "stacked" on top of each other, the
                        // same width but different height, with the same X... Intersect
                        // returns the width of each, with height of 0).  It would be a lot
                        // less hacky if they separated "intersecting" from "manifold" for
                        // IntRects... until then, this works.
                        if (aRect.X == loc.X && aRect.Width == loc.Width || aRect.Y == loc.Y && aRect.Height == loc.Height)
                            set.Add(part);
                    }
                }
            }
            return set.Count;
        }

        protected static LocationComparison GetComparisonForStrategy(PartPlacementStrategy strategy)
        {
            switch (strategy)
            {
                case PartPlacementStrategy.None:
                    return new LocationComparison(DefaultComparison);
                case PartPlacementStrategy.Centralized:
                    return new LocationComparison(CentralizedComparison);
                case PartPlacementStrategy.Protected:
                    return new LocationComparison(ProtectedComparison);
                case PartPlacementStrategy.AlignWithSimilar:
                    return new LocationComparison(AlignWithSimilarComparison);
                default:
                    throw new NotSupportedException(String.Format(
                        "Unknown PartPlacementStrategy '{0}'.", strategy));
            }
        }

        // Whichever location is more aligned with adjacent parts is better (returns positive)
        protected static int AlignWithSimilarComparison(
            Ship ship, IntRect aLoc, int aRot, IntRect bLoc, int bRot)
        {
            var aTotal = CountAlignedParts(ship, aLoc);
            var bTotal = CountAlignedParts(ship, bLoc);
            return aTotal - bTotal;
        }
    }
}
