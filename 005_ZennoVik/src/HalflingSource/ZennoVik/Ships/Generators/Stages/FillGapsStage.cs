using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Collections;
using Halfling.Random;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Developer.Editing;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Generators.Stages
{
    /// <summary>
    /// Locates cells in the existing blueprint which are empty, but have parts near them
    /// on two opposite sides or on three of the four axis-directions, then fills them
    /// with the specified part.
    /// 
    /// Useful for filling gaps created by other stages.
    /// </summary>
    internal class FillGapsStage : GeneratorStage
    {
        public enum GapFillMode
        {
            // Fills gaps which have parts both leftward and rightward, or both
            // upward and downward.
            TwoSides,

            // Fills gaps which have parts in three directions out
            // of the four.
            ThreeSides
        }

        // -- Serialized Properties --

        /// <summary>
        /// The part type to fill the holes with.
        /// </summary>
        [Serial(Optional = true), Editable]
        public PartRules Part = ShipRules.Player.DefaultPart;
        
        /// <summary>
        /// The maximum range we're allowed to search for a part when checking
        /// if a given location has parts on its sides.
        /// </summary>
        [Serial(Optional = true), Editable, Ranged(1, 10)]
        public int ScanRange = 1;

        /// <summary>
        /// The search mode for locating locations to fill with filler parts --
        /// whether they need parts on two opposite sides, or on three sides.
        /// </summary>
        [Serial(Optional = true), Editable]
        public GapFillMode FillMode;

        /// <summary>
        /// The number of iterations to perform, after which we stop.
        /// </summary>
        [Serial(Optional = true), Editable, Ranged(1, 10)]
        public int Iterations = 1;

        // -- Overrides --

        public override IEnumerable<GeneratorCommand> Generate(
            Ship currentShip, Rand rand)
        {
            for (int i = 0; i < Iterations; i++)
            {
                // Locate the spaces to add a new block in:
                var enableList = new List<IntVector2D>();
                foreach (IntVector2D cell in currentShip.Parts.BoundingRect.Value)
                {
                    // Must not have a part there already:
                    if (!currentShip.Parts.HasPartAt(cell, PartRectType.Normal) && 
                        // Must have parts on enough sides within our limit:
                        ShouldFillCell(currentShip, cell))
                        enableList.Add(cell);
                }

                // Fill each gap:
                foreach (var cell in enableList)
                {
                    yield return AddPart(Part, cell, 0, true, false, true);
                }
            }
        }

        private bool ShouldFillCell(Ship ship, IntVector2D cell)
        {
            switch (FillMode)
            {
                case GapFillMode.TwoSides:
                    return (this.ScanLeft(ship, cell) && this.ScanRight(ship, cell)) ||
                        (this.ScanUp(ship, cell) && this.ScanDown(ship, cell));
                case GapFillMode.ThreeSides:
                    int walls = 0;
                    if (this.ScanLeft(ship, cell)) walls++;
                    if (this.ScanRight(ship, cell)) walls++;
                    if (this.ScanUp(ship, cell)) walls++;
                    if (this.ScanDown(ship, cell)) walls++;
                    return (walls >= 3);
                default:
                    throw new NotSupportedException(String.Format(
                        "Unknown GapFillMode '{0}'.", this.FillMode));
            }
        }

        private bool ScanLeft(Ship ship, IntVector2D cell)
        {
            for (int i = 1; i <= this.ScanRange; i++)
            {
                if (ship.Parts.HasPartAt(new IntVector2D(cell.X - i, cell.Y), PartRectType.Normal))
                    return true;
            }
            return false;
        }

        private bool ScanRight(Ship ship, IntVector2D cell)
        {
            for (int i = 1; i <= this.ScanRange; i++)
            {
                if (ship.Parts.HasPartAt(new IntVector2D(cell.X + i, cell.Y), PartRectType.Normal))
                    return true;
            }
            return false;
        }

        private bool ScanUp(Ship ship, IntVector2D cell)
        {
            for (int i = 1; i <= this.ScanRange; i++)
            {
                if (ship.Parts.HasPartAt(new IntVector2D(cell.X, cell.Y - i), PartRectType.Normal))
                    return true;
            }
            return false;
        }

        private bool ScanDown(Ship ship, IntVector2D cell)
        {
            for (int i = 1; i <= this.ScanRange; i++)
            {
                if (ship.Parts.HasPartAt(new IntVector2D(cell.X, cell.Y + i), PartRectType.Normal))
                    return true;
            }
            return false;
        }
    }
}
