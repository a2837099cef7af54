using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Developer.Editing;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Generators.Stages
{
    /// <summary>
    /// Awesome stage which uses a provided part's hollow rect (so to actually form a grid
    /// structure of the part) to create new space, given randomly chosen numbers of
    /// columns/rows and their sizes, centered on the origin.
    /// </summary>
    internal class GridStage : GeneratorStage
    {
        // -- Serialized Properties --

        /// <summary>
        /// The default part or turret to use in the grid.
        /// </summary>
        [Serial(Optional = true), Editable]
        public PartRules Part = ShipRules.Player.DefaultPart;

        /// <summary>
        /// The minimum number of columns to create.
        /// </summary>
        [Serial(Optional = true), Editable, Ranged(1, 10, HasSlider = true, SliderInterval = 1)]
        public int MinColumns = 1;

        /// <summary>
        /// The maximum number of columns to create.
        /// </summary>
        [Serial(Optional = true), Editable, Ranged(1, 10, HasSlider = true, SliderInterval = 1)]
        public int MaxColumns = 2;

        /// <summary>
        /// The minimum number of rows to create.
        /// </summary>
        [Serial(Optional = true), Editable, Ranged(1, 10, HasSlider = true, SliderInterval = 1)]
        public int MinRows = 1;

        /// <summary>
        /// The maximum number of rows to create.
        /// </summary>
        [Serial(Optional = true), Editable, Ranged(1, 10, HasSlider = true, SliderInterval = 1)]
        public int MaxRows = 4;

        /// <summary>
        /// The minimum number of cells to create per column.
        /// </summary>
        [Serial(Optional = true), Editable, Ranged(0, 10, HasSlider = true, SliderInterval = 1)]
        public int MinWidth = 2;

        /// <summary>
        /// The maximum number of cells to create per column.
        /// </summary>
        [Serial(Optional = true), Editable, Ranged(0, 10, HasSlider = true, SliderInterval = 1)]
        public int MaxWidth = 6;

        /// <summary>
        /// The minimum number of cells to create per row.
        /// </summary>
        [Serial(Optional = true), Editable, Ranged(0, 10, HasSlider = true, SliderInterval = 1)]
        public int MinHeight = 4;

        /// <summary>
        /// The maximum number of cells to create per row.
        /// </summary>
        [Serial(Optional = true), Editable, Ranged(0, 10, HasSlider = true, SliderInterval = 1)]
        public int MaxHeight = 8;

        /// <summary>
        /// If true, all rows will be the exact same height, and all columns
        /// will be the exact same width.
        /// </summary>
        [Serial(Optional = true), Editable]
        public bool UniformCellSize;

        // -- Overrides --

        /// <summary>
        /// See base.
        /// </summary>
        public override IEnumerable<GeneratorCommand> Generate(
            Ship currentShip, Rand rand)
        {
            // STEP 1
            // Determine number of columns and rows:
            int numCol = rand.SafeRange(MinColumns, MaxColumns);
            int numRow = rand.SafeRange(MinRows, MaxRows);
            List<int> colWidths = new List<int>(numCol);
            List<int> rowHeights = new List<int>(numRow);

            // STEP 2
            // Determine width and height:
            if (UniformCellSize)
            {
                // Uniform size:
                int w = rand.SafeRange(
                    this.MinWidth, this.MaxWidth);
                int h = rand.SafeRange(
                    this.MinHeight, this.MaxHeight);

                for (int x = 0; x < numCol; x++)
                    colWidths.Add(w);
                for (int y = 0; y < numRow; y++)
                    rowHeights.Add(h);
            }
            else
            {
                // Nonuniform size:
                for (int x = 0; x < numCol; x++)
                    colWidths.Add(rand.SafeRange(this.MinWidth, this.MaxWidth));
                for (int y = 0; y < numRow; y++)
                    rowHeights.Add(rand.SafeRange(this.MinHeight, this.MaxHeight));
            }

            // STEP 3
            // Determine where to start it:
            int sumW = colWidths.Sum() + colWidths.Count + 1;
            int sumH = rowHeights.Sum() + rowHeights.Count + 1;

            // Place the left X and top Y so that the grid is centered on the origin.
            int left = -sumW / 2;
            int top = -sumH / 2;

            // STEP 4
            // Place each cell of the grid as a hollow rect of the part:
            int x1 = left;  // Start from the left,
            foreach (int w in colWidths)
            {
                int y = top;  // And the top,
                foreach (int h in rowHeights)
                {
                    // Place a hollow rect with no contiguousness requirement:
                    yield return this.AddHollowRect(
                        x1/*X*/, y/*Y*/,
                        w/*Width*/, h/*Height*/, this.Part,
                        0, true, false, true).ToMultiple(true);
                    y += h + 1;
                }
                x1 += w + 1;
            }
        }
    }
}
