/*
 * Builds a grid of hollow rectangles made of one part, placed around the origin. The column count,
 * row count, column widths and row heights are drawn from the Min/Max ranges. The rectangles are
 * then emitted column by column, and each column is emitted top to bottom.
 */
using System.Collections.Generic;
using System.Linq;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Generators.Stages
{
    /// <summary>
    /// Creates a grid of empty cells separated by a single-cell-width border
    /// on all sides.
    /// </summary>
    class GridStage : GeneratorStage
    {
        [Editable]
        [Serial(Optional=true)]
        public PartRules Part = ShipRules.Player.DefaultPart;

        [Editable]
        [Ranged(1, 10, 1)]
        [Serial(Optional=true)]
        public int MinColumns = 1;

        [Editable]
        [Ranged(1, 10, 1)]
        [Serial(Optional=true)]
        public int MaxColumns = 2;

        [Editable]
        [Ranged(1, 10, 1)]
        [Serial(Optional=true)]
        public int MinRows = 1;

        [Editable]
        [Ranged(1, 10, 1)]
        [Serial(Optional=true)]
        public int MaxRows = 4;

        [Editable]
        [Ranged(0, 10, 1)]
        [Serial(Optional=true)]
        public int MinWidth = 2;

        [Editable]
        [Ranged(0, 10, 1)]
        [Serial(Optional=true)]
        public int MaxWidth = 6;

        [Editable]
        [Ranged(0, 10, 1)]
        [Serial(Optional=true)]
        public int MinHeight = 4;

        [Editable]
        [Ranged(0, 10, 1)]
        [Serial(Optional=true)]
        public int MaxHeight = 8;

        [Editable]
        [Serial(Optional=true)]
        public bool UniformCellSize;

        public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, IRand rand)
        {
            int columns = rand.SafeRange(MinColumns, MaxColumns);
            int rows = rand.SafeRange(MinRows, MaxRows);

            List<int> widths = new List<int>(columns);
            List<int> heights = new List<int>(rows);

            // With UniformCellSize, one width and one height are drawn and shared by every column
            // and row. Otherwise each column and each row draws its own.
            if (UniformCellSize)
            {
                int width = rand.SafeRange(MinWidth, MaxWidth);
                int height = rand.SafeRange(MinHeight, MaxHeight);

                for (int i = 0; i < columns; i++) { widths.Add(width); }
                for (int i = 0; i < rows; i++) { heights.Add(height); }
            }
            else
            {
                for (int i = 0; i < columns; i++)
                {
                    widths.Add(rand.SafeRange(MinWidth, MaxWidth));
                }
                for (int i = 0; i < rows; i++)
                {
                    heights.Add(rand.SafeRange(MinHeight, MaxHeight));
                }
            }

            // Each column takes its width plus one border column, and one more border closes the
            // far side: widths 3 and 4 give 3+4+2+1 = 10.
            int totalWidth = widths.Sum() + widths.Count + 1;
            int totalHeight = heights.Sum() + heights.Count + 1;

            // Halving the total places the grid around the origin: a totalWidth of 10 gives a left
            // edge of -5. Integer division truncates toward zero, so a total of 9 gives -4.
            int leftEdge = -totalWidth / 2;
            int topEdge = -totalHeight / 2;

            int x = leftEdge;
            foreach (int colWidth in widths)
            {
                int y = topEdge;
                foreach (int rowHeight in heights)
                {
                    yield return
                        AddHollowRect(x, y, colWidth, rowHeight,
                                      Part).ToMultiple(true);
                    // Stepping by the height plus one matches the single border row per cell
                    // counted in totalHeight, so the next rectangle starts one row beyond this
                    // one's height.
                    y += (rowHeight + 1);
                }
                x += (colWidth + 1);
            }

        }
    }
}
