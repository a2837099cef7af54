/*
 * Keeps wall sprites around blueprint parts whose rules mark them as external, one wall quad per
 * grid cell. Part add and remove events only queue the part and ask the blueprint renderer for a
 * geometry refresh. The renderer later calls RefreshGeometry, which recomputes every physical cell
 * of each queued part plus the neighbouring cells its rotated wall flags select. For each cell, an
 * eight-bit neighbour code picks a sprite from the rules, and a quad is created, re-sprited or
 * removed to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Rendering;
using Halfling.Geometry;

namespace ZennoVik.Ships.Blueprints
{
	/// <summary>
	/// Creates and removes walls surrounding parts marked as external.
	/// This is used to make external parts like navlights and ladders obviously external.
	/// </summary>
	class ExternalBlueprintWallsManager : ShipComponent, IGeometryRefreshable
	{
		/// <summary>
		/// Wall quad per cell; a cell has an entry only while its code resolves to a non-null
		/// sprite.
		/// </summary>
		private readonly Dictionary<IntVector2D, ManagedShipQuad> _walls = new Dictionary<IntVector2D, ManagedShipQuad>();
		public ExternalBlueprintWallRules Rules => Ship.Rules.Blueprints.ExternalWalls;

		/// <summary>
		/// A HashSet, so a part added and removed before the next refresh is processed once.
		/// </summary>
		private readonly HashSet<BlueprintPart> _updatedParts = new HashSet<BlueprintPart>();

		public ExternalBlueprintWallsManager(Ship ship)
		{
			ship.BlueprintParts.PartAdded += OnBlueprintPartAdded;
			ship.BlueprintParts.PartRemoved += OnBlueprintPartRemoved;
		}

		void IGeometryRefreshable.RefreshGeometry(Ship callingShip)
		{
			foreach (var part in _updatedParts)
				UpdateCells(part);
			_updatedParts.Clear();
		}

		private void OnBlueprintPartAdded(BlueprintPart part)
		{
			_updatedParts.Add(part);
			Ship.BlueprintRenderer.RegisterGeometryRefresh(this);
		}

		private void OnBlueprintPartRemoved(BlueprintPart part)
		{
			_updatedParts.Add(part);
			Ship.BlueprintRenderer.RegisterGeometryRefresh(this);
		}

		private void UpdateCells(BlueprintPart part)
		{
			foreach (var cell in part.GetCells(PartRectType.Physical))
				UpdateCell(cell);
			// The part's wall flags are rotated with the part, so the neighbour cells recomputed
			// follow its orientation.
			foreach (var cell in part.GetAdjacentCells(PartRectType.Physical, part.Rules.ExternalWalls.Rotate(part.Rotation)))
				UpdateCell(cell);
		}

		private void UpdateCell(IntVector2D cell)
		{
			byte sitCode = CalculateSitCode(cell);
			UpdateCell(cell, sitCode);
		}

		private void UpdateCell(IntVector2D cell, byte sitCode)
		{
			// Sprites are always taken at damage level zero.
			var sprite = Rules.GetUnambiguousSprite(sitCode).GetAtlasSpriteForDamage(0);

			ManagedShipQuad wall;
			if (_walls.TryGetValue(cell, out wall))
			{
				if (sprite != null)
					wall.SetSprite(sprite, RootNode?.Clock);
				else
				{
					// The sprite is cleared before the entry is dropped, because nothing else here
					// still references the quad.
					wall.Sprite = null;
					_walls.Remove(cell);
				}
			}
			else
			{
				if (sprite != null)
				{
					wall = new ManagedShipQuad(
						Ship.BlueprintRenderer.ExternalWallQuads,
						sprite,
						false,
						(Vector2D)cell + Vector2D.Half,
						Vector2D.Zero,
						Direction.Zero,
						RootNode?.Clock);
					_walls.Add(cell, wall);
				}
			}
		}

		/// <summary>
		/// Each bit records whether one of the eight neighbours can blend with this cell.
		/// Bottom-right is 0b10000000, and the bits run round to right, which is 0b00000001. For
		/// example, if only the (0,-1) and (1,0) neighbours blend, the code is 0b01010000.
		/// </summary>
		private byte CalculateSitCode(IntVector2D cell)
		{
			// An occupied, non-external cell short-circuits to the all-bits code without examining
			// neighbours.
			if (!CanBlendWith(cell, cell, AdjacencyFlags.All))
				return 0b11111111;

			byte sitCode = 0;
			if (CanBlendWith(cell + new IntVector2D(-1, -1), cell, AdjacencyFlags.BottomRight))
				sitCode |= 0b10000000;
			if (CanBlendWith(cell + new IntVector2D(0, -1), cell, AdjacencyFlags.Bottom))
				sitCode |= 0b01000000;
			if (CanBlendWith(cell + new IntVector2D(1, -1), cell, AdjacencyFlags.BottomLeft))
				sitCode |= 0b00100000;
			if (CanBlendWith(cell + new IntVector2D(1, 0), cell, AdjacencyFlags.Left))
				sitCode |= 0b00010000;
			if (CanBlendWith(cell + new IntVector2D(1, 1), cell, AdjacencyFlags.TopLeft))
				sitCode |= 0b00001000;
			if (CanBlendWith(cell + new IntVector2D(0, 1), cell, AdjacencyFlags.Top))
				sitCode |= 0b00000100;
			if (CanBlendWith(cell + new IntVector2D(-1, 1), cell, AdjacencyFlags.TopRight))
				sitCode |= 0b00000010;
			if (CanBlendWith(cell + new IntVector2D(-1, 0), cell, AdjacencyFlags.Right))
				sitCode |= 0b00000001;

			return sitCode;
		}

		private bool CanBlendWith(IntVector2D cell, IntVector2D sourceCell, AdjacencyFlags adjacency)
		{
			// An empty cell or an external part always blends.
			var adjacentPart = Ship.BlueprintParts[cell, PartRectType.Physical];
			if (adjacentPart == null || adjacentPart.Rules.IsExternal)
				return true;
			if (cell == sourceCell)
				return false;

			// A non-external neighbour blends unless its rotated wall flags, limited to the one
			// direction asked for, produce an adjacent cell equal to the source cell.
			var myFlags = adjacentPart.Rules.ExternalWalls.Rotate(adjacentPart.Rotation);
			return adjacentPart.GetAdjacentCells(
				PartRectType.Physical,
				adjacency & myFlags)
				.All(c => c != sourceCell);
		}
	}
}
