namespace ZennoVik.Ships.Parts {
	using System.Collections.Generic;
	using System.Linq;
	using Rendering;
	using Halfling.Geometry;
	using FarseerPhysics.Dynamics;

	// Hull sprites are drawn with rounded corners so that they blend nicely together when they're side-by-side.
	// However, if a hull sprite is by itself in a column or row (or L-shape), then part of its outline corners
	// will be visible as awkward exposed areas that were never supposed to be used.

	// This class goes over tiles with hull components on them, identifying which neighbor tiles have hull components
	// on them, and replacing the hull sprite with a respectively less-rounded variant to avoid the aforementioned
	// issue with "exposed corners."

	internal class ExternalWallsManager : ShipComponent, Rendering.IGeometryRefreshable {
		public ExternalWallRules Rules { get { return Ship.Rules.ExternalWalls; } }
		#region Fields

		private readonly Dictionary<IntVector2D, ManagedShipQuad> _walls = new Dictionary<IntVector2D, ManagedShipQuad>();
		private readonly HashSet<Part> _updatedParts = new HashSet<Part>();

		#endregion // Fields

		#region Methods
		#region Construction

		public ExternalWallsManager(Ship ship) {
			ship.Parts.PartAdded += OnPartAdded;
			ship.Parts.PartRemoved += OnPartRemoved;
		}

		#endregion // Construction

		#region IGeometryRefreshable

		void IGeometryRefreshable.RefreshGeometry(Ship callingShip) {
			foreach(var part in _updatedParts) {
				UpdateCells(part);
			}
			_updatedParts.Clear();
		}

		#endregion // IGeometryRefreshable

		private void OnPartAdded(Part part) {
			_updatedParts.Add(part);
			Ship.Renderer.RegisterGeometryRefresh(this);

			part.HealthChanged += OnPartHealthChanged;
		}

		private void OnPartRemoved(Part part) {
			_updatedParts.Add(part);
			Ship.Renderer.RegisterGeometryRefresh(this);

			part.HealthChanged -= OnPartHealthChanged;
		}

		private void OnPartHealthChanged(object sender, System.EventArgs e) {
			_updatedParts.Add((Part)sender);
			Ship.Renderer.RegisterGeometryRefresh(this);
		}

		private void UpdateCells(Part part) {
			// The cells the part was removed from will have updated, so we update them first:
			foreach(var cell in part.GetCells(PartRectType.Physical)) {
				UpdateCell(cell);
			}
			// Then we update any neighbor cells with rules for being adjacent to us:
			foreach(var cell in part.GetAdjacentCells(
				PartRectType.Physical,
				part.Rules.ExternalWalls.Rotate(part.Rotation)
			)) {
				UpdateCell(cell);
			}
		}

		private void UpdateCell(IntVector2D cell) {
			byte sitCode = CalculateSitCode(cell);
			UpdateCell(cell, sitCode);
		}

		private void UpdateCell(IntVector2D cell, byte sitCode) {
			float dmgFraction = CalculateDamageFraction(cell, sitCode);
			var newSprite = Rules.GetUnambiguousSprite(sitCode).GetAtlasSpriteForDamage(dmgFraction);

			ManagedShipQuad quad;
			if(_walls.TryGetValue(cell, out quad)) {
				// Known cell:
				if(newSprite != null) {
					// Update quad:
					quad.SetSprite(newSprite, RootNode?.Clock);
				} else {
					// Remove quad:
					quad.Sprite = null;
					_walls.Remove(cell);
				}
			} else {
				// Unknown cell:
				if(newSprite != null) {
					// Create quad:
					quad = new ManagedShipQuad(
						Ship.Renderer.GetLayerQuads(Rules.Layer),
						newSprite,
						false, // doesn't need to be healthy as it's just an effect
						cell + Vector2D.Half, // There is no rotation so this is all we need.
						Vector2D.Zero,
						Direction.Zero,
						RootNode?.Clock
					);

					_walls.Add(cell, quad);
				}
			}
		}

		private byte CalculateSitCode(IntVector2D cell) {
			if(!CanBlendWith(cell, cell, AdjacencyFlags.All)) {
				// 255 is considered no lookup.
				return 255;
			}

			byte code = 0;

			if(CanBlendWith(cell + new IntVector2D(-1, -1), cell, AdjacencyFlags.BottomRight)) {
				code |= 128;
			}
			if(CanBlendWith(cell + new IntVector2D(0, -1), cell, AdjacencyFlags.Bottom)) {
				code |= 64;
			}
			if(CanBlendWith(cell + new IntVector2D(1, -1), cell, AdjacencyFlags.BottomLeft)) {
				code |= 32;
			}
			if(CanBlendWith(cell + new IntVector2D(1, 0), cell, AdjacencyFlags.Left)) {
				code |= 16;
			}
			if(CanBlendWith(cell + new IntVector2D(1, 1), cell, AdjacencyFlags.TopLeft)) {
				code |= 8;
			}
			if(CanBlendWith(cell + new IntVector2D(0, 1), cell, AdjacencyFlags.Top)) {
				code |= 4;
			}
			if(CanBlendWith(cell + new IntVector2D(-1, 1), cell, AdjacencyFlags.TopRight)) {
				code |= 2;
			}
			if(CanBlendWith(cell + new IntVector2D(-1, 0), cell, AdjacencyFlags.Right)) {
				code |= 1;
			}
			return code;
		}

		private bool CanBlendWith(IntVector2D cell, IntVector2D sourceCell, AdjacencyFlags adjacency) {
			Part part = Ship.Parts[cell, PartRectType.Physical];

			if(
				// An empty cell can be blended against.
				part == null ||
				// A part with no blending rules wants to blend against anything.
				part.Rules.IsExternal
			) return true;

			// A part won't blend against itself:
			if(cell == sourceCell) return false;

			AdjacencyFlags rotatedFlags = part.Rules.ExternalWalls.Rotate(part.Rotation);

			// Check the neighboring cells that "match" the desired adjacency to see if
			// one of them matches this adjacency:
			return part.GetAdjacentCells(PartRectType.Physical, adjacency & rotatedFlags)
				.All(c => c != sourceCell);
		}

		private float CalculateDamageFraction(IntVector2D cell, byte sitCode) {
			// Wall fragments that are now unambiguous don't need damage visualization as
			// they're "grown over" by neighbor objects, and should be destroyed along with
			// whatever is causing them to be unambiguous.
			if(sitCode == 255) return 0;

			int neighborCount = 0;
			float healthFraction = 0;

			if((sitCode & 128) == 0) {
				healthFraction += GetNormalizedHealth(cell + new IntVector2D(-1, -1));
				++neighborCount;
			}
			if((sitCode & 64) == 0) {
				healthFraction += GetNormalizedHealth(cell + new IntVector2D(0, -1));
				++neighborCount;
			}
			if((sitCode & 32) == 0) {
				healthFraction += GetNormalizedHealth(cell + new IntVector2D(1, -1));
				++neighborCount;
			}
			if((sitCode & 16) == 0) {
				healthFraction += GetNormalizedHealth(cell + new IntVector2D(1, 0));
				++neighborCount;
			}
			if((sitCode & 8) == 0) {
				healthFraction += GetNormalizedHealth(cell + new IntVector2D(1, 1));
				++neighborCount;
			}
			if((sitCode & 4) == 0) {
				healthFraction += GetNormalizedHealth(cell + new IntVector2D(0, 1));
				++neighborCount;
			}
			if((sitCode & 2) == 0) {
				healthFraction += GetNormalizedHealth(cell + new IntVector2D(-1, 1));
				++neighborCount;
			}
			if((sitCode & 1) == 0) {
				healthFraction += GetNormalizedHealth(cell + new IntVector2D(-1, 0));
				++neighborCount;
			}

			return 1.0f - (healthFraction / neighborCount);
		}

		private float GetNormalizedHealth(IntVector2D cell) {
			var part = Ship.Parts[cell, PartRectType.Normal];
			return ((float)part.Health) / ((float)part.Rules.MaxHealth);
		}

		#endregion // Methods
	}
}
