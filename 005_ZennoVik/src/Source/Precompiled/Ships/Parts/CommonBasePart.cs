/*
 * Models a placed ship part: its rules, grid location and quarter-turn rotation, plus geometry
 * derived from them. That geometry covers the occupied rectangle, neighbouring cells, centre
 * points, and conversion of points and angles from the rules' unrotated frame into ship space.
 * Wall checks against a neighbouring cell pick the side that cell lies on, then ask the subclass
 * through ShipHasDoorAt whether a door on that shared edge opens the wall. All state is set once
 * in the constructor, and every derived value is recomputed from Rules, Location and Rotation on
 * each access.
 */
using System;
using System.Collections.Generic;
using Halfling.Geometry;
using ZennoVik.Ships.Crew;

namespace ZennoVik.Ships.Parts
{
	internal abstract class CommonBasePart : ShipComponent
	{
		#region Initialization

		public PartRules Rules { get; private set; }
		public IntVector2D Location { get; private set; }

		private int p_rotation;
		/// <summary>
		/// Counts quarter turns, normalized into 0 to 3; for example, -1 is stored as 3 and 6 as 2.
		/// </summary>
		public int Rotation
		{
			get { return p_rotation; }
			private set
			{
				while (value < 0) value += 4;
				while (value >= 4) value -= 4;
				p_rotation = value;
			}
		}


		protected CommonBasePart(PartRules rules, IntVector2D loc, int rot, bool enableNetworking)
			: base(enableNetworking)
		{
			if (rules == null) throw new ArgumentNullException("rules");
			// The check uses the raw value before normalization, so a non-rotateable part given 4
			// throws even though 4 would normalize to 0.
			if (!rules.IsRotateable && rot != 0)
				throw new InvalidOperationException("Part is not rotateable but it was given a rotation of " + rot + ".");

			Rules = rules;
			Location = loc;
			Rotation = rot;
		}

		#endregion


		/// <summary>
		/// Each quarter turn adds π/2 radians; rotation 3 gives 3π/2.
		/// </summary>
		public Direction Direction { get { return new Direction(Rotation * (float)Math.PI / 2); } }
		public IntVector2D Size { get { return Rules.GetSize(Rotation); } }
		/// <summary>
		/// Mass uses the area of the unrotated rules size, so a 2×3 part has mass 6 at any
		/// rotation.
		/// </summary>
		public float Mass { get { return Rules.Size.X * Rules.Size.Y; } }

		/// <summary>
		/// Right and Bottom act as exclusive bounds, as the loops in GetAdjacentCells treat them.
		/// </summary>
		public IntRect Rect { get { return new IntRect(Location, Size); } }
		public Vector2D LocalCenter { get { return ((Rect)Rect).Center; } }
		public Vector2D WorldCenter { get { return Ship.TransformPointToWorld(LocalCenter); } }


		public IEnumerable<IntVector2D> GetCells()
		{
			return Rect;
		}

		/// <summary>
		/// Yields cells just outside the rectangle on the chosen sides; for example, a 2×1 rect at
		/// (0,0) with Up gives (0,-1) and (1,-1). Corner cells come only from the diagonal flags,
		/// so Up with Left does not yield (-1,-1).
		/// </summary>
		public IEnumerable<IntVector2D> GetAdjacentCells(AdjacencyFlags adjacency)
		{
			IntRect rect = Rect;

			for (int x = rect.Left; x < rect.Right; ++x)
			{
				if ((adjacency & AdjacencyFlags.Up) != 0)
					yield return new IntVector2D(x, rect.Top - 1);
				if ((adjacency & AdjacencyFlags.Down) != 0)
					yield return new IntVector2D(x, rect.Bottom);
			}

			for (int y = rect.Top; y < rect.Bottom; ++y)
			{
				if ((adjacency & AdjacencyFlags.Left) != 0)
					yield return new IntVector2D(rect.Left - 1, y);
				if ((adjacency & AdjacencyFlags.Right) != 0)
					yield return new IntVector2D(rect.Right, y);
			}

			if ((adjacency & AdjacencyFlags.UpLeft) != 0)
				yield return new IntVector2D(rect.Left - 1, rect.Top - 1);
			if ((adjacency & AdjacencyFlags.UpRight) != 0)
				yield return new IntVector2D(rect.Right, rect.Top - 1);
			if ((adjacency & AdjacencyFlags.DownLeft) != 0)
				yield return new IntVector2D(rect.Left - 1, rect.Bottom);
			if ((adjacency & AdjacencyFlags.DownRight) != 0)
				yield return new IntVector2D(rect.Right, rect.Bottom);
		}

		public IEnumerable<IntVector2D> GetProhibitedCells()
		{
			return Rules.GetProhibitedCells(Location, Rotation);
		}


		public bool IsWalledAgainst(CommonBasePart adjPart, IntVector2D cell)
		{
			if (adjPart == null) throw new ArgumentNullException("adjPart");
			// There is no wall between a part and itself, or between two unwalled parts that are
			// both external or both internal. This is the same rule that CanAddDoorAt applies.
			if (adjPart == this || (!Rules.IsWalled && !adjPart.Rules.IsWalled && Rules.IsExternal == adjPart.Rules.IsExternal))
				return false;

			// The side the cell lies on picks which edge door to look for. X tests come first, so
			// a diagonal cell is handled as left or right, and a cell inside the rect reaches the
			// throw.
			if (cell.X < Rect.Left)
				return !ShipHasDoorAt(cell, TravelDirection.Right);
			if (cell.X >= Rect.Right)
				return !ShipHasDoorAt(cell, TravelDirection.Left);
			if (cell.Y < Rect.Top)
				return !ShipHasDoorAt(cell, TravelDirection.Down);
			if (cell.Y >= Rect.Bottom)
				return !ShipHasDoorAt(cell, TravelDirection.Up);

			throw new Exception("Internal error: Specified cell was not expected.");
		}

		/// <summary>
		/// This overload is for a candidate part known only by its rules. A cell inside this part
		/// returns false instead of throwing.
		/// </summary>
		public bool IsWalledAgainst(PartRules adjPart, IntVector2D cell)
		{
			if (adjPart == null) throw new ArgumentNullException("adjPart");

			if (Rect.Contains(cell))
				return false;
			if (!Rules.IsWalled && !adjPart.IsWalled && Rules.IsExternal == adjPart.IsExternal)
				return false;

			if (cell.X < Rect.Left)
				return !ShipHasDoorAt(cell, TravelDirection.Right);
			if (cell.X >= Rect.Right)
				return !ShipHasDoorAt(cell, TravelDirection.Left);
			if (cell.Y < Rect.Top)
				return !ShipHasDoorAt(cell, TravelDirection.Down);
			if (cell.Y >= Rect.Bottom)
				return !ShipHasDoorAt(cell, TravelDirection.Up);

			throw new Exception("Internal error: Specified cell was not expected.");
		}

		protected abstract bool ShipHasDoorAt(IntVector2D cell, TravelDirection dir);


		public bool AllowsDoorAt(IntVector2D cell)
		{
			return Rules.AllowsDoorAt(cell, Location, Rotation);
		}


		public Vector2D TransformPointFromRules(Vector2D rulesPoint)
		{
			// Rules points are measured from the top-left of the unrotated rules rectangle,
			// centred on this part's real centre. For example, a 2×4 rules part at rotation 1
			// fills a 4×2 rect at (0,0), so the rules origin shifts to (1,-1), then turns a
			// quarter around (2,1).
			Vector2D halfRulesSize = (Vector2D)Rules.Size / 2;
			Vector2D ruleCenter = ((Rect)Rect).Center;

			Vector2D upLeftPoint = ruleCenter - halfRulesSize;
			rulesPoint += upLeftPoint;

			return rulesPoint.RotateAround(ruleCenter, (float)Direction);
		}

		public Direction TransformRotationFromRules(Direction rulesRot)
		{
			// Adds one quarter turn per rotation step; TransformRotationToRules subtracts the same
			// amount, so the two calls invert each other.
			return rulesRot + Rotation * (float)(Math.PI / 2);
		}

		public Direction TransformRotationToRules(Direction shipRot)
		{
			return shipRot - Rotation * (float)(Math.PI / 2);
		}
	}
}
