/*
 * Shows a sprite that depends on the ammo held by an AmmoStorage component of the same part. The
 * quad and the AmmoChanged subscription exist only while the part is attached: attaching creates
 * them, and detaching clears the sprite, drops the quad and unsubscribes. Location and rotation
 * changes are passed on to the quad when it exists.
 */
using System;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Timing;
using ZennoVik.Ships.Parts.Ammo;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Parts.Graphics {
	class PartAmmoSprites : ChainablePartComponent {
		public PartAmmoSpritesRules Rules { get; private set; }
		private ManagedShipQuad _quad;
		private readonly AmmoStorage _ammoStorage;
		public PartAmmoSprites(Part part, PartAmmoSpritesRules rules)
			: base(part, rules)
		{
			Rules = rules;
			// The cast throws if the component named by the rules is not an AmmoStorage.
			_ammoStorage = (AmmoStorage)part.Components[rules.AmmoStorage];

			((Component)part).Attached += OnPartAttached;
			((Component)part).Detaching += OnPartDetaching;

			LocationChanged += OnLocationChanged;
			RotationChanged += OnRotationChanged;
		}
		private void OnPartAttached(object sender, NodeEventArgs e)
		{
			_ammoStorage.AmmoChanged += OnAmmoChanged;

			// CreateQuad must come first, because UpdateSprite writes to the quad without checking
			// it.
			CreateQuad();
			UpdateSprite();
		}
		private void OnPartDetaching(object sender, NodeEventArgs e)
		{
			ClearSprite();

			_quad = null;

			_ammoStorage.AmmoChanged -= OnAmmoChanged;
		}
		private void OnAmmoChanged(object sender, EventArgs e)
		{
			UpdateSprite();
		}
		private void OnLocationChanged(object sender, EventArgs e)
		{
			// Checked because location and rotation can change while the part is detached and no
			// quad exists.
			if(_quad != null)
				_quad.Location = Location;
		}
		private void OnRotationChanged(object sender, EventArgs e)
		{
			if(_quad != null)
				_quad.Rotation = Rotation;
		}
		private void ClearSprite()
		{
			_quad.Sprite = null;
		}
		private void CreateQuad()
		{
			_quad = new ManagedShipQuad(
				Ship.Renderer.GetLayerQuads(Rules.Layer),
				null,
				false,
				Location,
				Vector2D.Zero,
				Rotation,
				Time.Zero);
		}
		private void UpdateSprite()
		{
			// The rules pick the sprite from the current ammo and the storage's maximum.
			_quad.Sprite = Rules.GetAtlasSpriteForAmmo(_ammoStorage.Ammo, _ammoStorage.Rules.MaxAmmo);
		}
	}
}
