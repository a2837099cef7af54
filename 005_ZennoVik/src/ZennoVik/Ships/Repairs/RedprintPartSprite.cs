/*
 * Shows a fixed sprite for a destroyed part in the redprint. The quad is created at the part's
 * centre, using the part's direction, when the part is attached, and its sprite is cleared and the
 * quad released when the part is detaching.
 */
using System;
using Halfling.Geometry;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Repairs
{
    internal class RedprintPartSprite
    {
        private readonly DestroyedPart _part;
        private readonly AtlasSprite _sprite;

        private ManagedShipQuad _quad;

        public RedprintPartSprite(DestroyedPart part, AtlasSprite sprite)
        {
            if (part == null) throw new ArgumentNullException(nameof(part));
            if (sprite == null) throw new ArgumentNullException(nameof(sprite));

            _part = part;
            _sprite = sprite;

            _part.Attached += OnPartAttached;
            _part.Detaching += OnPartDetaching;
        }

        private void OnPartAttached(object sender, Halfling.Scene.Dim2.NodeEventArgs e)
        {
            // The centre is Location plus half of Size, so a 2x1 part at (3,4) is drawn at
            // (4,4.5).
            _quad = new ManagedShipQuad(
                _part.Ship.RedprintRenderer.PartQuads, _sprite, false, _part.Location + (Vector2D)_part.Size / 2,
                Vector2D.Zero, _part.Direction, _part.RootNode?.Clock);
        }

        private void OnPartDetaching(object sender, Halfling.Scene.Dim2.NodeEventArgs e)
        {
            _quad.Sprite = null;
            _quad = null;
        }
    }
}
