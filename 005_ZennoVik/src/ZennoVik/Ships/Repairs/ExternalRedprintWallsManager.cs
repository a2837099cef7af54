/*
 * Draws the outer wall sprites of the redprint around destroyed parts. The constructor subscribes
 * to the ship's destroyed-part added and removed events. Each event queues the part and asks the
 * redprint renderer for a geometry refresh. On refresh, every queued part's own cells and the
 * neighbouring cells on its wall sides get an 8-bit situation code, which picks a sprite from the
 * external wall rules. One quad per cell is kept in _walls and is created, re-sprited or dropped
 * as the sprite changes.
 */
using System.Collections.Generic;
using Halfling.Geometry;
using JetBrains.Annotations;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Repairs
{
    internal class ExternalRedprintWallsManager : ShipComponent, IGeometryRefreshable
    {
        public ExternalBlueprintWallRules Rules => Ship.Rules.Blueprints.ExternalWalls;

        private readonly Dictionary<IntVector2D, ManagedShipQuad> _walls =
            new Dictionary<IntVector2D, ManagedShipQuad>();

        /// <summary>
        /// A set, so several events for the same part before a refresh cause only one update of its
        /// cells.
        /// </summary>
        private readonly HashSet<DestroyedPart> _updatedParts = new HashSet<DestroyedPart>();

        public ExternalRedprintWallsManager(Ship ship)
        {
            ship.DestroyedParts.PartAdded += OnDestroyedPartAdded;
            ship.DestroyedParts.PartRemoved += OnDestroyedPartRemoved;
        }

        void IGeometryRefreshable.RefreshGeometry(Ship callingShip)
        {
            foreach (var part in _updatedParts)
                UpdateCells(part);
            _updatedParts.Clear();
        }

        private void OnDestroyedPartAdded(DestroyedPart part)
        {
            _updatedParts.Add(part);
            Ship.RedprintRenderer.RegisterGeometryRefresh(this);
        }

        private void OnDestroyedPartRemoved(DestroyedPart part)
        {
            _updatedParts.Add(part);
            Ship.RedprintRenderer.RegisterGeometryRefresh(this);
        }

        private void UpdateCells(DestroyedPart part)
        {
            foreach (var cell in part.GetCells(PartRectType.Physical))
                UpdateCell(cell);
            // Neighbouring cells are included only on the sides named by the part's ExternalWalls
            // flags after rotation, because those cells' codes depend on this part.
            foreach (var cell in part.GetAdjacentCells(PartRectType.Physical, part.Rules.ExternalWalls.Rotate(part.Rotation)))
                UpdateCell(cell);
        }

        private void UpdateCell(IntVector2D cell)
        {
            var sitCode = CalculateSitCode(cell);
            UpdateCell(cell, sitCode);
        }

        /// <summary>
        /// Quads exist only for cells whose code maps to a sprite. A null sprite removes the cell's
        /// quad, and a non-null one either replaces the sprite or creates a quad centred on the
        /// cell.
        /// </summary>
        private void UpdateCell(IntVector2D cell, byte sitCode)
        {
            var atlasSprite = Rules.GetUnambiguousSprite(sitCode).GetAtlasSpriteForDamage(0);

            if (_walls.TryGetValue(cell, out var quad))
            {
                if (atlasSprite != null)
                {
                    quad.SetSprite(atlasSprite, RootNode?.Clock);
                }
                else
                {
                    quad.Sprite = null;
                    _walls.Remove(cell);
                }
            }
            else if (atlasSprite != null)
            {
                quad = new ManagedShipQuad(
                    Ship.RedprintRenderer.ExternalWallQuads, atlasSprite, false,
                    cell + Vector2D.Half, Vector2D.Zero, Direction.Zero, RootNode?.Clock);
                _walls.Add(cell, quad);
            }
        }

        private byte CalculateSitCode(IntVector2D cell)
        {
            // A cell covered by a non-external destroyed part cannot blend with itself, so it gets
            // every bit set without checking its neighbours.
            if (!CanBlendWith(cell, cell, AdjacencyFlags.All))
                return 0b1111_1111;

            // Each bit stands for one neighbour and is set unless that neighbour's part has a wall
            // facing back at this cell. The flag passed is the direction from the neighbour to the
            // cell. For example, if the only part nearby sits at (1,0) and its Left wall touches
            // the cell, bit 0b0001_0000 is cleared and the code is 0b1110_1111.
            byte sitCode = 0;
            if (CanBlendWith(cell + new IntVector2D(-1, -1), cell, AdjacencyFlags.BottomRight))
                sitCode |= 0b1000_0000;
            if (CanBlendWith(cell + new IntVector2D(0, -1), cell, AdjacencyFlags.Bottom))
                sitCode |= 0b0100_0000;
            if (CanBlendWith(cell + new IntVector2D(1, -1), cell, AdjacencyFlags.BottomLeft))
                sitCode |= 0b0010_0000;
            if (CanBlendWith(cell + new IntVector2D(1, 0), cell, AdjacencyFlags.Left))
                sitCode |= 0b0001_0000;
            if (CanBlendWith(cell + new IntVector2D(1, 1), cell, AdjacencyFlags.TopLeft))
                sitCode |= 0b0000_1000;
            if (CanBlendWith(cell + new IntVector2D(0, 1), cell, AdjacencyFlags.Top))
                sitCode |= 0b0000_0100;
            if (CanBlendWith(cell + new IntVector2D(-1, 1), cell, AdjacencyFlags.TopRight))
                sitCode |= 0b0000_0010;
            if (CanBlendWith(cell + new IntVector2D(-1, 0), cell, AdjacencyFlags.Right))
                sitCode |= 0b0000_0001;

            return sitCode;
        }

        /// <summary>
        /// Empty cells and external parts never block blending, so they count as true.
        /// </summary>
        private bool CanBlendWith(IntVector2D cell, IntVector2D sourceCell, AdjacencyFlags adjacency)
        {
            var part = Ship.DestroyedParts[cell, PartRectType.Physical];
            if (part == null || part.Rules.IsExternal)
                return true;

            // we don't blend with ourselves
            if (cell == sourceCell)
                return false;

            // Only sides that are both in the requested direction and in the part's rotated
            // external walls are checked for touching the source cell.
            var thisAdjacencyFlags = part.Rules.ExternalWalls.Rotate(part.Rotation);
            foreach (var c in part.GetAdjacentCells(PartRectType.Physical, adjacency & thisAdjacencyFlags))
            {
                if (c == sourceCell)
                    return false;
            }

            return true;
        }
    }
}
