/*
 * Places copies of one part across a ship's bounding rectangle, visiting cells in the order chosen
 * by FillOrder. Any cell that IsNewPartLocationValid rejects is skipped. GetCellsInFillOrder hands
 * off to one of three order generators, and Generate asks for a fresh order on each of the
 * Iterations passes.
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
    class FillWithPartsStage : BasePlacePartsStage
    {
        public enum FillOrderMode
        {
            LineScan,
            Random,
            SixBySix
        }

        [Editable]
        [Serial(Optional=true)]
        public PartRules Part = ShipRules.Player.DefaultPart;

        [Editable]
        [Ranged(1, 10)]
        [Serial(Optional=true)]
        public int Iterations = 2;

        [Serial(Optional=true)]
        [Editable]
        public FillOrderMode FillOrder;

        public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, IRand rand)
        {
            for(int i = 0; i < Iterations; i++)
            {
                foreach(IntVector2D cell in GetCellsInFillOrder(currentShip, rand))
                {
                    // Validity is checked against currentShip as each cell is reached. Whether
                    // earlier placements in the same pass affect later cells depends on the caller
                    // applying each yielded command before resuming.
                    if(!IsNewPartLocationValid(currentShip, Part, cell))
                    {
                        continue;
                    }

                    yield return AddPart(Part, cell, 0, true, true, true);
                }
            }
        }

        private IEnumerable<IntVector2D> GetCellsInFillOrder(
            Ship ship,
            IRand rand)
        {
            switch(FillOrder)
            {
                case FillOrderMode.LineScan:
                    return GetCellsInLineScanOrder(ship);
                case FillOrderMode.Random:
                    return GetCellsInRandomOrder(ship, rand);
                case FillOrderMode.SixBySix:
                    return GetCellsInSixBySixOrder(ship);
                default:
                    throw new NotSupportedException(
                        "Unknown FillOrderMode '" + FillOrder + "'.");
            }
        }

        //////////////////////////////
        // Fill Orders
        //////////////////////////////

        private static IEnumerable<IntVector2D> GetCellsInLineScanOrder(Ship ship)
        {
            return ship.Parts.BoundingRect.Value;
        }

        private static IEnumerable<IntVector2D> GetCellsInRandomOrder(
            Ship ship,
            IRand rand)
        {
            // The rectangle's cells are copied into a list so they can be shuffled in place, and
            // the shuffle is redone on every pass.
            List<IntVector2D> cells = new List<IntVector2D>(ship.Parts.BoundingRect.Value);
            rand.RandomizeOrder(cells);
            return cells;
        }

        private static IEnumerable<IntVector2D> GetCellsInSixBySixOrder(Ship ship)
        {
            var rect = ship.Parts.BoundingRect.Value;

            // Splits the rectangle into 6 by 6 tiles from its top-left corner and visits one
            // offset in every tile before moving on to the next, from offset (5,5) back to (0,0).
            // With Left 0 and Right 8 the tile lefts are 0 and 6, so column offset 5 yields X 5
            // and 11. Cells past Right or Bottom are produced as well and are left to the validity
            // check.
            for (int colIndex = 5; colIndex >= 0; colIndex--)
            {
                for (int rowIndex = 5; rowIndex >= 0; rowIndex--)
                {
                    for (int top = rect.Top; top < rect.Bottom; top += 6)
                    {
                        for (int left = rect.Left; left < rect.Right; left += 6)
                        {
                            yield return new IntVector2D(left + colIndex, top + rowIndex);
                        }
                    }
                }
            }
        }
    }
}
