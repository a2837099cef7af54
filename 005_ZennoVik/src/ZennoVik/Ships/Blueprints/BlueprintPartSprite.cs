/*
 * Keeps a blueprint part's sprite in one of two quad lists of the ship's blueprint renderer: the
 * valid list, or the invalid list while the part is invalid. Both quads are made when the part
 * attaches, and Refresh puts the sprite in exactly one of them. Later validity changes move the
 * sprite, and detaching clears both quads and drops them.
 */
using System;
using Halfling.Geometry;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Blueprints
{
	/// <summary>
	/// Shows a blueprint part's sprite in the ship's blueprint renderer: among the valid parts, or among the invalid
	/// ones (drawn tinted) while the part is invalid.
	/// </summary>
	internal class BlueprintPartSprite
	{
		private readonly BlueprintPart _part;
		private readonly AtlasSprite _sprite;

		private ManagedShipQuad _validQuad;
		private ManagedShipQuad _invalidQuad;

		public BlueprintPartSprite(BlueprintPart part, AtlasSprite sprite)
		{
			if (part == null) throw new ArgumentNullException(nameof(part));
			if (sprite == null) throw new ArgumentNullException(nameof(sprite));

			_part = part;
			_sprite = sprite;

			_part.Attached += OnPartAttached;
			_part.Detaching += OnPartDetaching;
			_part.IsValidChanged += OnIsValidChanged;
		}

		private void OnPartAttached(object sender, Halfling.Scene.Dim2.NodeEventArgs e)
		{
			// The quad center is the location plus half the size. For example, location (2,3) and
			// size (3,2) give (3.5,4).
			Vector2D center = _part.Location + (Vector2D)_part.Size / 2;
			BlueprintRenderer renderer = _part.Ship.BlueprintRenderer;
			_validQuad = new ManagedShipQuad(renderer.PartQuads, null, false, center, Vector2D.Zero, _part.Direction,
				_part.RootNode?.Clock);
			_invalidQuad = new ManagedShipQuad(renderer.InvalidPartQuads, null, false, center, Vector2D.Zero,
				_part.Direction, _part.RootNode?.Clock);
			Refresh();
		}

		private void OnPartDetaching(object sender, Halfling.Scene.Dim2.NodeEventArgs e)
		{
			if (_validQuad != null) _validQuad.Sprite = null;
			if (_invalidQuad != null) _invalidQuad.Sprite = null;
			_validQuad = null;
			_invalidQuad = null;
		}

		private void OnIsValidChanged(object sender, EventArgs e)
		{
			Refresh();
		}

		private void Refresh()
		{
			// Returns while the part is not attached, since IsValidChanged may fire before
			// attaching or after detaching.
			if (_validQuad == null) return;
			_validQuad.Sprite = _part.IsValid ? _sprite : null;
			_invalidQuad.Sprite = _part.IsValid ? null : _sprite;
		}
	}
}
