/*
 * Shows a sprite picked from a part's ammo level and redraws it on every ammo change. The quad is
 * created on attach, follows the part's location and rotation, and is cleared and dropped on
 * detach.
 */
using System;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Timing;
using ZennoVik.Ships.Parts.Ammo;
using ZennoVik.Ships.Rendering;
using Math = System.Math;

namespace ZennoVik.Ships.Parts.Graphics
{
	class PartAmmoSprites : ChainablePartComponent
	{
		ManagedShipQuad _quad;
		readonly BaseAmmoStorage _ammoStorage;

		public new PartAmmoSpritesRules Rules { get; }

		public PartAmmoSprites(Part part, PartAmmoSpritesRules rules) : base(part, rules)
		{
			Rules = rules;

			// The rules give an index into the part's components, and the cast throws if that
			// component is not an ammo storage.
			_ammoStorage = (BaseAmmoStorage)part.Components[rules.AmmoStorage];
		}

		public override void OnPartAttached()
		{
			_ammoStorage.AmmoChanged += OnAmmoChanged;
			CreateQuad();

			UpdateSprite();
		}

		public override void OnPartDetaching()
		{
			ClearSprite();
			_quad = null;
			
			_ammoStorage.AmmoChanged -= OnAmmoChanged;
		}

		private void OnAmmoChanged(object sender, EventArgs e)
		{
			UpdateSprite();
		}

		protected override void OnLocationChanged()
		{
			if (_quad != null)
			{
				_quad.Location = Location;
			}
		}

		protected override void OnRotationChanged()
		{
			if (_quad != null)
			{
				_quad.Rotation = Rotation;
			}
		}

		private void ClearSprite()
		{
			_quad.Sprite = null;
		}

		private void CreateQuad()
		{
			_quad = new ManagedShipQuad(Ship.Renderer.GetLayerQuads(Rules.Layer),
			                            null, false, Location, Vector2D.Zero, Rotation, Part.RootNode?.Clock);
		}

		private void UpdateSprite()
		{
			// Both the current and the maximum ammo are passed, so the sprite reflects how full
			// the storage is.
			_quad.SetSprite(Rules.GetAtlasSpriteForAmmo(_ammoStorage.Ammo, _ammoStorage.Rules.MaxAmmo),
				Part.RootNode?.Clock);
		}
	}
}
