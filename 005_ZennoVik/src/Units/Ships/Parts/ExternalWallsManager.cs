/*
 * Keeps an external wall quad for each grid cell around a ship's parts, keyed by cell and chosen
 * by an eight-bit sit code. Part build and unbuild events recompute the codes of the part's cells
 * and of its rotated adjacent cells. Removal events only OR new bits into the codes that already
 * exist. A code whose sprite is null drops the wall. Serialization stores only cell and code
 * pairs, and reading replays them through UpdateCell, which rebuilds the quads from the current
 * rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Parts {
	class ExternalWallsManager : ShipComponent {
		public ExternalWallRules Rules { get { return Ship.Rules.ExternalWalls; } }
		private readonly Dictionary<IntVector2D, WallCell> _walls = new Dictionary<IntVector2D, WallCell>();
		public ExternalWallsManager(Ship ship)
			: base(false)
		{
			ship.Parts.PartBuilt += OnPartBuilt;
			ship.Parts.PartUnbuilt += OnPartUnbuilt;
			ship.Parts.PartRemoved += OnPartRemoved;
		}
		/// <summary>
		/// Adds the other manager's codes to the walls already held here without clearing them, and
		/// takes the sprites from this ship's rules.
		/// </summary>
		public void CopyFrom(ExternalWallsManager other)
		{
			if(other == null) throw new ArgumentNullException("other");

			foreach(KeyValuePair<IntVector2D, WallCell> entry in other._walls)
			{
				IntVector2D cell = entry.Key;
				WallCell wall = entry.Value;
				byte code = wall.SitCode;
				UpdateCell(cell, code);
			}
		}
		public void ReduceAll()
		{
			// The keys are copied first because ReduceCell can remove entries, and changing a
			// dictionary while enumerating it throws.
			foreach(IntVector2D cell in new List<IntVector2D>(_walls.Keys))
				ReduceCell(cell);
		}
		#region Serialization
		public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
		{
			base.WriteTo(writer, pt);
			List<KeyValuePair<IntVector2D, byte>> entries = new List<KeyValuePair<IntVector2D, byte>>();
			foreach(KeyValuePair<IntVector2D, WallCell> wall in _walls)
			{
				IntVector2D cell = wall.Key;
				byte sitCode = wall.Value.SitCode;
				entries.Add(new KeyValuePair<IntVector2D, byte>(cell, sitCode));
			}
			writer.Write("WallCells", entries);
		}
		public override void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
		{
			base.ReadFrom(reader, pt);
			List<KeyValuePair<IntVector2D, byte>> entries = reader.Read<List<KeyValuePair<IntVector2D, byte>>>("WallCells");
			foreach(KeyValuePair<IntVector2D, byte> entry in entries)
			{
				IntVector2D cell = entry.Key;
				byte sitCode = entry.Value;
				UpdateCell(cell, sitCode);
			}
		}
		#endregion
		#region Part events
		private void OnPartBuilt(Part part)
		{
			UpdateCells(part);
		}
		private void OnPartUnbuilt(Part part)
		{
			UpdateCells(part);
		}
		private void OnPartRemoved(Part part)
		{
			ReduceCells(part);
		}
		#endregion
		#region Updating
		private void UpdateCells(Part part)
		{
			foreach(IntVector2D cell in part.GetCells())
				UpdateCell(cell);

			// The part's external wall flags are turned by its rotation, so only the neighbours on
			// its walled sides are updated.
			AdjacencyFlags flags = part.Rules.ExternalWalls.Rotate(part.Rotation);
			foreach(IntVector2D adjacentCell in part.GetAdjacentCells(flags))
				UpdateCell(adjacentCell);
		}
		/// <summary>
		/// Unlike UpdateCells, this skips the part's own cells and never clears bits from an
		/// existing code.
		/// </summary>
		private void ReduceCells(Part part)
		{
			AdjacencyFlags flags = part.Rules.ExternalWalls.Rotate(part.Rotation);
			foreach(IntVector2D cell in part.GetAdjacentCells(flags))
				ReduceCell(cell);
		}
		#endregion
		#region SitCode updating
		private void UpdateCell(IntVector2D cell)
		{
			byte sitCode = CalculateSitCode(cell);
			UpdateCell(cell, sitCode);
		}
		/// <summary>
		/// For an existing wall, a null sprite clears the quad and removes the entry. A new wall is
		/// created only when there is a sprite, with its quad placed at the centre of the cell.
		/// </summary>
		private void UpdateCell(IntVector2D cell, byte sitCode)
		{
			float damage = CalculateDamageFraction(cell);

			AtlasSprite newSprite = Rules.GetUnambiguousSprite(sitCode).GetAtlasSpriteForDamage(damage);

			WallCell wall;
			if(_walls.TryGetValue(cell, out wall))
			{
				if(newSprite != null)
				{
					wall.SitCode = sitCode;
					wall.Quad.Sprite = newSprite;
				}
				else
				{
					wall.Quad.Sprite = null;
					_walls.Remove(cell);
				}
			}
			else if(newSprite != null)
			{
				ManagedShipQuad quad = new ManagedShipQuad(
					Ship.Renderer.GetLayerQuads(Rules.Layer),
					newSprite,
					false,
					(Vector2D)cell + Vector2D.Half,
					Vector2D.Zero,
					Direction.Zero,
					Time.Zero);

				wall = new WallCell(sitCode, quad);
				_walls.Add(cell, wall);
			}
		}
		private void ReduceCell(IntVector2D cell)
		{
			WallCell wall;
			if(_walls.TryGetValue(cell, out wall))
			{
				// ORing with the stored code means bits can only be added. If the result is
				// unchanged, nothing is done.
				byte code = (byte)(CalculateSitCode(cell) | wall.SitCode);

				if(code != wall.SitCode)
				{
					float damage = CalculateDamageFraction(cell);

					AtlasSprite newSprite = Rules.GetUnambiguousSprite(code).GetAtlasSpriteForDamage(damage);

					if(newSprite != null)
					{
						wall.SitCode = code;
						wall.Quad.Sprite = newSprite;
					}
					else
					{
						wall.Quad.Sprite = null;
						_walls.Remove(cell);
					}
				}
			}
		}
		/// <summary>
		/// A cell under a non-external part gets 0xFF. Otherwise each neighbour that can blend sets
		/// one bit, going around the ring from (-1,-1) at bit 7 to (-1,0) at bit 0. For example, if
		/// every neighbour is empty except a part at (0,-1) whose walled side covers this cell, bit
		/// 6 stays clear and the code is 191.
		/// </summary>
		private byte CalculateSitCode(IntVector2D cell)
		{
			if(!CanBlendWith(cell, cell, AdjacencyFlags.All)) return 0xFF;

			byte sitCode = 0;

			if(CanBlendWith(cell + new IntVector2D(-1, -1), cell, AdjacencyFlags.BottomRight)) sitCode |= (byte)(1 << 7);
			if(CanBlendWith(cell + new IntVector2D( 0, -1), cell, AdjacencyFlags.Bottom     )) sitCode |= (byte)(1 << 6);
			if(CanBlendWith(cell + new IntVector2D( 1, -1), cell, AdjacencyFlags.BottomLeft  )) sitCode |= (byte)(1 << 5);
			if(CanBlendWith(cell + new IntVector2D( 1,  0), cell, AdjacencyFlags.Left        )) sitCode |= (byte)(1 << 4);
			if(CanBlendWith(cell + new IntVector2D( 1,  1), cell, AdjacencyFlags.TopLeft     )) sitCode |= (byte)(1 << 3);
			if(CanBlendWith(cell + new IntVector2D( 0,  1), cell, AdjacencyFlags.Top         )) sitCode |= (byte)(1 << 2);
			if(CanBlendWith(cell + new IntVector2D(-1,  1), cell, AdjacencyFlags.TopRight    )) sitCode |= (byte)(1 << 1);
			if(CanBlendWith(cell + new IntVector2D(-1,  0), cell, AdjacencyFlags.Right       )) sitCode |= (byte)(1 << 0);

			return sitCode;
		}
		/// <summary>
		/// An empty cell or an external part always blends. A non-external part never blends with
		/// itself. Otherwise it blends unless its rotated flags, limited to the direction pointing
		/// back to the source cell, reach the source cell.
		/// </summary>
		private bool CanBlendWith(IntVector2D cell, IntVector2D sourceCell, AdjacencyFlags adjacency)
		{
			Part part = Ship.Parts[cell];

			if(part == null || part.Rules.IsExternal) return true;

			if(cell == sourceCell) return false;

			AdjacencyFlags flags = part.Rules.ExternalWalls.Rotate(part.Rotation);
			return part.GetAdjacentCells(adjacency & flags).All(c => c != sourceCell);
		}
		#endregion
		#region Damage
		private float CalculateDamageFraction(IntVector2D cell)
		{
			return 0f;
		}
		#endregion
		/// <summary>
		/// Only SitCode changes in place, while the quad is kept until the wall is removed.
		/// </summary>
		private class WallCell {
			public byte SitCode;
			public readonly ManagedShipQuad Quad;
			public WallCell(byte sitCode, ManagedShipQuad quad)
			{
				SitCode = sitCode;
				Quad = quad;
			}
		}
	}
}
