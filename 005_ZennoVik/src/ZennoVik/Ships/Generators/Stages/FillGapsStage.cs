/*
 * Fills empty cells of a ship's bounding rectangle that lie between existing parts, emitting one
 * add-part command per chosen cell. Generate walks the rectangle and asks ShouldFillCell whether
 * each empty cell is enclosed. ShouldFillCell combines four directional scans that look up to
 * ScanRange cells away, and FillMode picks between needing two opposite sides or any three sides.
 * Iterations repeats the whole pass.
 */
using System;
using System.Collections.Generic;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Generators.Stages
{
    class FillGapsStage : GeneratorStage
    {
        public enum GapFillMode
        {
            TwoSides,
            ThreeSides
        }

        [Editable]
        [Serial(Optional=true)]
        public PartRules Part = ShipRules.Player.DefaultPart;

        [Editable]
        [Ranged(1, 10)]
        [Serial(Optional=true)]
        public int ScanRange = 1;

        [Editable]
        [Serial(Optional=true)]
        public GapFillMode FillMode;
        [Editable]
        [Ranged(1, 10)]
        [Serial(Optional=true)]
        public int Iterations = 1;

        public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, IRand rand)
        {
            for(int i = 0; i < Iterations; i++)
            {
                // Every qualifying cell is gathered before any command is yielded, so the choices
                // in one pass rest on the ship as it stood when that pass began. Later passes see
                // the new parts only if the caller applies the yielded commands in between.
                List<IntVector2D> emptyCells = new List<IntVector2D>();
                foreach(IntVector2D cell in currentShip.Parts.BoundingRect.Value)
                {
                    if(!currentShip.Parts.HasPartAt(cell) && ShouldFillCell(currentShip, cell))
                    {
                        emptyCells.Add(cell);
                    }
                }

                foreach(IntVector2D cell in emptyCells)
                {
                    yield return AddPart(Part, cell);
                }
            }
        }

        private bool ShouldFillCell(Ship ship, IntVector2D cell)
        {
            switch (FillMode)
            {
                case GapFillMode.TwoSides:
                    // A cell counts as a gap when it is covered on both horizontal sides or on
                    // both vertical sides. With ScanRange 2, parts at X-2 and X+1 on the same row
                    // are enough.
                    return 
                        (ScanLeft(ship, cell) && ScanRight(ship, cell)) ||
                        (ScanUp(ship, cell) && ScanDown(ship, cell));
                case GapFillMode.ThreeSides:
                    int filledSides = 0;
                    if (ScanLeft(ship, cell)) { filledSides++; }
                    if (ScanRight(ship, cell)) { filledSides++; }
                    if (ScanUp(ship, cell)) { filledSides++; }
                    if (ScanDown(ship, cell)) { filledSides++; }
                    // Any three of the four sides are enough, so a cell covered on the left, right
                    // and above is filled even with nothing below.
                    return filledSides >= 3;
                default:
                    // Reached only for a FillMode value outside the two named members.
                    throw new NotSupportedException(
                        "Unknown GapFillMode '" + FillMode + "'.");
            }
        }

        private bool ScanLeft(Ship ship, IntVector2D cell)
        {
            // Steps outward from distance 1 and stops at the first part found. If ScanRange were
            // below 1 the loop would not run and the side would count as open. The other three
            // scans follow the same pattern, with up meaning decreasing Y.
            for(int i = 1; i <= ScanRange; i++)
            {
                if (ship.Parts.HasPartAt(new IntVector2D(cell.X - i, cell.Y)))
                {
                    return true;
                }
            }
            return false;
        }

        private bool ScanRight(Ship ship, IntVector2D cell)
        {
            for (int i = 1; i <= ScanRange; i++)
            {
                if (ship.Parts.HasPartAt(new IntVector2D(cell.X + i, cell.Y)))
                {
                    return true;
                }
            }
            return false;
        }

        private bool ScanUp(Ship ship, IntVector2D cell)
        {
            for (int i = 1; i <= ScanRange; i++)
            {
                if (ship.Parts.HasPartAt(new IntVector2D(cell.X, cell.Y - i)))
                {
                    return true;
                }
            }
            return false;
        }

        private bool ScanDown(Ship ship, IntVector2D cell)
        {
            for (int i = 1; i <= ScanRange; i++)
            {
                if (ship.Parts.HasPartAt(new IntVector2D(cell.X, cell.Y + i)))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
