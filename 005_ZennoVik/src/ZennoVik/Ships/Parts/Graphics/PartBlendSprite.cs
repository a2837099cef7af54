/*
 * Draws a 1x1 part's sprite so that it blends with nearby parts. The variant is chosen from which
 * of the eight surrounding cells hold a part of a matching category, and the damage level is then
 * picked from the part's damage. Changes to adjacent parts only queue a geometry refresh with the
 * renderer, and that refresh recomputes the neighbour code before setting the sprite. Health
 * changes only reselect the damage level.
 */
using System.Linq;
using Halfling.Geometry;
using Halfling.Serialization;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Parts.Graphics
{
	class PartBlendSprite : ChainablePartComponent, IGeometryRefreshable
	{
		ManagedShipQuad _quad;
		/// <summary>
		/// Holds one bit per neighbour cell, from offset (-1,-1) at bit 7 round to (-1,0) at bit 0.
		/// </summary>
		[Serial(Alias = "SitCode")] byte _sitCode;

		public new PartBlendSpriteRules Rules { get; }
		
		public PartBlendSprite(Part part, PartBlendSpriteRules rules) : base(part, rules)
		{
			// Neighbour offsets are taken from Part.Location alone, which holds only for a
			// single-cell part.
			if (part.Size != IntVector2D.One)
			{
				throw new System.InvalidOperationException(
					"A part blend sprite cannot be attached to a part whose size is not 1x1.");
			}

			Rules = rules;

			part.AdjacentPartAdded += OnAdjacentPartAddedOrRemoved;
			part.AdjacentPartRemoved += OnAdjacentPartAddedOrRemoved;
		}

		void IGeometryRefreshable.RefreshGeometry(Ship callingShip)
		{
			RecalculateSitCode();
			UpdateSprite();
		}

		public override void OnPartAttached()
		{
			Part.HealthChanged += OnPartHealthChanged;

			CreateQuad();
			// The quad starts with no sprite, and the first queued refresh computes the code and
			// sets one.
			Ship.Renderer.RegisterGeometryRefresh(this);
		}

		public override void OnPartDetaching()
		{
			Ship.Renderer.UnregisterGeometryRefresh(this);
			ClearSprite();
			_quad = null;

			Part.HealthChanged -= OnPartHealthChanged;
		}

		private void OnPartHealthChanged(object sender, System.EventArgs e)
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

		private void OnAdjacentPartAddedOrRemoved(CommonBasePart adjPart)
		{
			Ship.Renderer.RegisterGeometryRefresh(this);
		}

		private void ClearSprite()
		{
			if (_quad != null)
			{
				_quad.Sprite = null;
			}
		}

		private void CreateQuad()
		{
			_quad = new ManagedShipQuad(
				Ship.Renderer.GetLayerQuads(Rules.Layer), null, false, Location,
				Vector2D.Zero, Direction.Zero, Part.RootNode?.Clock);
		}

		private void UpdateSprite()
		{
			_quad?.SetSprite(Rules
				.GetUnambiguousSprite(_sitCode)
				.GetAtlasSpriteForDamage(Part.DamageFraction),
				Part.RootNode?.Clock);
		}

		private void RecalculateSitCode()
		{
			// For example, matching parts only at (0,-1) and (1,0) give 0b01000000 | 0b00010000 =
			// 80.
			_sitCode = 0;

			if (CanBlendWith(Part.Location + new IntVector2D(-1, -1)))
				_sitCode |= 0b10000000;
			if (CanBlendWith(Part.Location + new IntVector2D(0, -1)))
				_sitCode |= 0b01000000;
			if (CanBlendWith(Part.Location + new IntVector2D(1, -1)))
				_sitCode |= 0b00100000;

			if (CanBlendWith(Part.Location + new IntVector2D(1, 0)))
				_sitCode |= 0b00010000;

			if (CanBlendWith(Part.Location + new IntVector2D(1, 1)))
				_sitCode |= 0b00001000;
			if (CanBlendWith(Part.Location + new IntVector2D(0, 1)))
				_sitCode |= 0b00000100;
			if (CanBlendWith(Part.Location + new IntVector2D(-1, 1)))
				_sitCode |= 0b00000010;

			if (CanBlendWith(Part.Location + new IntVector2D(-1, 0)))
				_sitCode |= 0b00000001;
		}

		private bool CanBlendWith(IntVector2D cell)
		{
			Part otherPart = Ship.Parts[cell, PartRectType.Normal];

			// Empty cells, and parts sharing no category with BlendsWithCategories, leave their
			// bit clear.
			return otherPart != null && otherPart.Rules.TypeCategories.Any(c => Rules.BlendsWithCategories.Contains(c));
		}
	}
}
