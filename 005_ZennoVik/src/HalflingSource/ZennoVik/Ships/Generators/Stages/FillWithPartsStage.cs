using System.Collections.Generic;
using Halfling;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Developer.Editing;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Generators.Stages
{
    /// <summary>
    /// Scans the bounding rect of the ship's existing parts, and tries to place
    /// the part at each cell wherever it is valid to do so.
    /// </summary>
    internal class FillWithPartsStage : BasePlacePartsStage
    {
        /// <summary>
        /// Controls the order that the stage will use to scan for
        /// spaces to fill with parts.
        /// </summary>
        public enum FillOrderMode
        {
            LineScan, // Move X before moving Y
            Random,  // Completely randomizes the cells' order in which we'll evaluate them
            SixBySix  // Visits the cells in 6x6 blocks, one offset within the blocks at a time
        }

        // -- Serialized Properties --

        /// <summary>
        /// The number of times we should run this stage over the entire blueprint --
        /// since the blueprint changes every time, additional iterations can raise the
        /// "fill rate."
        /// </summary>
        [Serial(Optional = true), Editable, Ranged(1, 10)]
        public int Iterations = 2;

        /// <summary>
        /// The general mode for when we go to pick a new location to place the new part at --
        /// this determines the order in which we'll consider cells.
        /// </summary>
        [Serial(Optional = true), Editable]
        public FillOrderMode FillOrder;

        /// <summary>
        /// The part to attempt to place.
        /// </summary>
        [Serial(Optional = true), Editable]
        public PartRules Part = ShipRules.Player.DefaultPart;

        /// <summary>
        /// See base.
        /// </summary>
        public override IEnumerable<GeneratorCommand> Generate(
            Ship currentShip, Rand rand)
        {
            for (int i = 0; i < Iterations; i++)
            {
                foreach (IntVector2D cell in this.GetCellsInFillOrder(currentShip, rand))
                {
                    // Just try to place the part there, but forget if we can't:
                    if (IsNewPartLocationValid(currentShip, this.Part, cell, 0))
                    {
                        yield return AddPart(
                            this.Part, cell, 0, 
                            true, true, true);
                    }
                }
            }
        }

        private IEnumerable<IntVector2D> GetCellsInFillOrder(Ship ship, Rand rand)
        {
            switch (this.FillOrder)
            {
                case FillOrderMode.LineScan:
                    return GetCellsInLineScanOrder(ship);
                case FillOrderMode.Random:
                    return GetCellsInRandomOrder(ship, rand);
                case FillOrderMode.SixBySix:
                    return GetCellsInSixBySixOrder(ship);
                default:
                    throw new System.NotSupportedException(string.Format(
                        "Unknown FillOrderMode '{0}'.", this.FillOrder));
            }
        }
        
        private static IEnumerable<IntVector2D> GetCellsInLineScanOrder(Ship ship)
        {
            foreach (IntVector2D c in ship.Parts.BoundingRect.Value)
                yield return c;
        }

        private static IEnumerable<IntVector2D> GetCellsInRandomOrder(Ship ship, Rand rand)
        {
            List<IntVector2D> ret = new List<IntVector2D>(ship.Parts.BoundingRect.Value);
            rand.RandomizeOrder(ret);
            return ret;
        }

        private static IEnumerable<IntVector2D> GetCellsInSixBySixOrder(Ship ship)
        {
            IntRect bounds = (IntRect)ship.Parts.BoundingRect;
            for (int minorX = 5; minorX >= 0; minorX--)
                for (int minorY = 5; minorY >= 0; minorY--)
                    for (int majorY = bounds.Top; majorY < bounds.Bottom; majorY += 6)
                        for (int majorX = bounds.Left; majorX < bounds.Right; majorX += 6)
                            yield return new IntVector2D(majorX + minorX, majorY + minorY);
        }
    }
}
