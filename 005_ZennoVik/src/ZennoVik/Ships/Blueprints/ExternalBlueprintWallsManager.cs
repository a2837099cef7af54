/*
 * Keeps one wall quad per grid cell around the ship's blueprint parts, stored in
 * BlueprintRenderer's ExternalWallQuads batch. Whenever a part is added or removed, its own cells
 * and the cells its rotated external walls face are each given an 8-bit situation code from their
 * neighbours. The rules turn that code into a sprite, and a null sprite means the cell has no
 * wall. _walls records which cells currently own a quad, so each one can be updated or dropped.
 */
namespace ZennoVik.Ships.Blueprints
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Halfling.Geometry;
    using Halfling.Timing;
    using ZennoVik.Ships.Parts;
    using ZennoVik.Ships.Rendering;

    internal class ExternalBlueprintWallsManager : ShipComponent
    {
        public ExternalBlueprintWallRules Rules
        {
            get { return Ship.Rules.Blueprints.ExternalWalls; }
        }

        /// <summary>
        /// A cell is present in this map only while its sprite is non-null.
        /// </summary>
        private readonly Dictionary<IntVector2D, ManagedShipQuad> _walls = new Dictionary<IntVector2D, ManagedShipQuad>();

        /// <summary>
        /// Initializes a new instance of <see cref="ExternalBlueprintWallsManager"/>.
        /// </summary>
        public ExternalBlueprintWallsManager(Ship ship)
            : base(false)
        {
            ship.BlueprintParts.PartAdded += OnBlueprintPartAdded;
            ship.BlueprintParts.PartRemoved += OnBlueprintPartRemoved;
        }

        private void OnBlueprintPartAdded(BlueprintPart part)
        {
            UpdateCells(part);
        }

        private void OnBlueprintPartRemoved(BlueprintPart part)
        {
            UpdateCells(part);
        }

        private void UpdateCells(BlueprintPart part)
        {
            foreach (var cell in part.GetCells())
                UpdateCell(cell);

            // Walls in neighbouring cells depend on this part's external walls, so those cells are
            // recomputed as well.
            foreach (var cell in part.GetAdjacentCells(part.Rules.ExternalWalls.Rotate(part.Rotation)))
                UpdateCell(cell);
        }

        private void UpdateCell(IntVector2D cell)
        {
            byte sitCode = CalculateSitCode(cell);
            UpdateCell(cell, sitCode);
        }

        private void UpdateCell(IntVector2D cell, byte sitCode)
        {
            // Blueprint walls are always shown at damage level 0.
            AtlasSprite newSprite = Rules.GetUnambiguousSprite(sitCode).GetAtlasSpriteForDamage(0);

            ManagedShipQuad existing;
            if (_walls.TryGetValue(cell, out existing))
            {
                if (newSprite != null)
                {
                    existing.Sprite = newSprite;
                }
                else
                {
                    // Clears the sprite, then forgets the cell, so a later non-null code creates a
                    // fresh quad.
                    existing.Sprite = null;
                    _walls.Remove(cell);
                }
            }
            else
            {
                if (newSprite != null)
                {
                    // The quad is placed at the cell's center with no rotation; for example, cell
                    // (3, -2) goes at (3.5, -1.5).
                    existing = new ManagedShipQuad(Ship.BlueprintRenderer.ExternalWallQuads, newSprite, false, (Vector2D)cell + Vector2D.Half, Vector2D.Zero, Direction.Zero, Time.Zero);
                    _walls.Add(cell, existing);
                }
            }
        }

        private byte CalculateSitCode(IntVector2D cell)
        {
            // A non-external part on the cell itself yields 255. That is also the code an empty
            // cell gets when every neighbour can blend.
            if (!CanBlendWith(cell, cell, AdjacencyFlags.All))
                return 255;

            // Each bit is set when that neighbour can blend, from 128 for (-1, -1) down to 1 for
            // (-1, 0). For example, an empty cell whose only non-external neighbour is at (-1, 0),
            // with an external wall facing it, gets 255 - 1 = 254.
            byte sitCode = 0;

            if (CanBlendWith(cell + new IntVector2D(-1, -1), cell, AdjacencyFlags.BottomRight))
                sitCode |= 128;

            if (CanBlendWith(cell + new IntVector2D(0, -1), cell, AdjacencyFlags.Bottom))
                sitCode |= 64;

            if (CanBlendWith(cell + new IntVector2D(1, -1), cell, AdjacencyFlags.BottomLeft))
                sitCode |= 32;

            if (CanBlendWith(cell + new IntVector2D(1, 0), cell, AdjacencyFlags.Left))
                sitCode |= 16;

            if (CanBlendWith(cell + new IntVector2D(1, 1), cell, AdjacencyFlags.TopLeft))
                sitCode |= 8;

            if (CanBlendWith(cell + new IntVector2D(0, 1), cell, AdjacencyFlags.Top))
                sitCode |= 4;

            if (CanBlendWith(cell + new IntVector2D(-1, 1), cell, AdjacencyFlags.TopRight))
                sitCode |= 2;

            if (CanBlendWith(cell + new IntVector2D(-1, 0), cell, AdjacencyFlags.Right))
                sitCode |= 1;

            return sitCode;
        }

        /// <summary>
        /// Returns true for an empty cell or one holding an external part, and false when cell is
        /// the source itself. Otherwise it returns true only if sourceCell is not among the cells
        /// GetAdjacentCells returns for the part's rotated external walls, limited to adjacency.
        /// </summary>
        private bool CanBlendWith(IntVector2D cell, IntVector2D sourceCell, AdjacencyFlags adjacency)
        {
            BlueprintPart part = Ship.BlueprintParts[cell];

            // Return true if no part is there or the part is external.
            if (part == null || part.Rules.IsExternal)
                return true;

            // Return false if the part is the source.
            if (cell == sourceCell)
                return false;

            var externalWalls = part.Rules.ExternalWalls.Rotate(part.Rotation);

            return part.GetAdjacentCells(((AdjacencyFlags)adjacency) & externalWalls).All(c => c != sourceCell);
        }
    }
}
