/*
 * Gives each 1x1 destroyed part a redprint sprite that joins up with neighbouring destroyed parts
 * of compatible categories. The quad is created when the part is attached and cleared when it is
 * detaching. A change to an adjacent part, like the attach itself, only registers a geometry
 * refresh with the redprint renderer. The refresh recomputes an 8-bit neighbour code and uses it
 * to choose the sprite from the rules.
 */
using System;
using System.Linq;
using Halfling.Geometry;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Repairs
{
    internal class RedprintPartBlendSprite : IGeometryRefreshable
    {
        private readonly DestroyedPart _part;
        private readonly BlueprintPartBlendSpriteRules _rules;

        private ManagedShipQuad _quad;
        private byte _sitCode;

        public RedprintPartBlendSprite(DestroyedPart part, BlueprintPartBlendSpriteRules rules)
        {
            if (part == null) throw new ArgumentNullException(nameof(part));
            if (rules == null) throw new ArgumentNullException(nameof(rules));

            // The neighbour offsets used for the code are single cells around Location, which only
            // works for a 1x1 part.
            if (part.Size != IntVector2D.One)
                throw new InvalidOperationException(
                    "A redprint part blend sprite cannot be attached to a part whose size is not 1x1.");

            _part = part;
            _rules = rules;

            _part.Attached += OnPartAttached;
            _part.Detaching += OnPartDetaching;

            _part.AdjacentPartAdded += OnAdjacentPartAddedOrRemoved;
            _part.AdjacentPartRemoved += OnAdjacentPartAddedOrRemoved;
        }

        void IGeometryRefreshable.RefreshGeometry(Ship callingShip)
        {
            RecalculateSitCode();
            UpdateSprites();
        }

        private void OnPartAttached(object sender, Halfling.Scene.Dim2.NodeEventArgs e)
        {
            CreateQuads();
            // The new quad has no sprite until the refresh that is registered here runs.
            _part.Ship.RedprintRenderer.RegisterGeometryRefresh(this);
        }

        private void OnPartDetaching(object sender, Halfling.Scene.Dim2.NodeEventArgs e)
        {
            _part.Ship.RedprintRenderer.UnregisterGeometryRefresh(this);
            ClearSprites();
            // With the quad dropped, an UpdateSprites before the next attach does nothing.
            _quad = null;
        }

        private void OnAdjacentPartAddedOrRemoved(CommonBasePart adjPart)
        {
            _part.Ship.RedprintRenderer.RegisterGeometryRefresh(this);
        }

        private void ClearSprites()
        {
            if (_quad != null)
                _quad.Sprite = null;
        }

        private void CreateQuads()
        {
            _quad = new ManagedShipQuad(
                _part.Ship.RedprintRenderer.PartQuads, null, false, _part.Location + (Vector2D)_part.Size / 2, 
                Vector2D.Zero, Direction.Zero, _part.RootNode?.Clock);
        }

        private void UpdateSprites()
        {
            _quad?.SetSprite(_rules.GetUnambiguousSprite(_sitCode).GetAtlasSpriteForDamage(0f), _part.RootNode?.Clock);
        }

        private void RecalculateSitCode()
        {
            // The bit order runs from (-1,-1) at bit 7 round to (-1,0) at bit 0. Blending
            // neighbours at (0,-1) and (-1,0) give 1<<6 | 1<<0 = 65.
            _sitCode = 0;

            if (CanBlendWith(_part.Location + new IntVector2D(-1, -1)))
                _sitCode |= 1 << 7;
            if (CanBlendWith(_part.Location + new IntVector2D(0, -1)))
                _sitCode |= 1 << 6;
            if (CanBlendWith(_part.Location + new IntVector2D(1, -1)))
                _sitCode |= 1 << 5;
            if (CanBlendWith(_part.Location + new IntVector2D(1, 0)))
                _sitCode |= 1 << 4;
            if (CanBlendWith(_part.Location + new IntVector2D(1, 1)))
                _sitCode |= 1 << 3;
            if (CanBlendWith(_part.Location + new IntVector2D(0, 1)))
                _sitCode |= 1 << 2;
            if (CanBlendWith(_part.Location + new IntVector2D(-1, 1)))
                _sitCode |= 1 << 1;
            if (CanBlendWith(_part.Location + new IntVector2D(-1, 0)))
                _sitCode |= 1 << 0;
        }

        /// <summary>
        /// An empty cell never blends. An occupied cell blends when its part has at least one type
        /// category listed in BlendsWithCategories.
        /// </summary>
        private bool CanBlendWith(IntVector2D cell)
        {
            var part = _part.Ship.DestroyedParts[cell, PartRectType.Normal];
            return part != null && part.Rules.TypeCategories.Any(c => _rules.BlendsWithCategories.Contains(c));
        }
    }
}
