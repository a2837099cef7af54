/*
 * Forms the base for generator stages that place a part into a ship. Every cell of a replaceable
 * part is tried as the location of the new part's rect, under each allowed rotation, in shuffled
 * order. A strategy comparison picks among candidates, and validity checks gate them: every
 * covered cell must be replaceable, the blueprint must accept the part, a door must fit when the
 * part adds one automatically, and neighbouring cells must stay connected. Serialized, editable
 * fields configure which parts may be replaced and how far the connectivity search runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Collections;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using ZennoVik.Game.SelectionStates;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Ships.Generators.Stages
{
	[Serializable]
	internal abstract class BasePlacePartsStage
		: GeneratorStage
	{
		#region Protected Members

		/// <summary>
		/// Wraps rot in a one-element array, so the discarded found rotation can only be rot.
		/// </summary>
		protected bool TryFindBestPartLocation(Ship ship, PartRules part, int rot, LocationComparison locationComparison, IRand rand,
			out IntRect foundLoc)
		{
			int foundRot;
			return TryFindBestPartLocation(ship, part, new [] { rot }, locationComparison, rand, out foundLoc, out foundRot);
		}

		/// <summary>
		/// Passing null rotations makes the main overload try all four.
		/// </summary>
		protected bool TryFindBestPartLocation(Ship ship, PartRules part, LocationComparison locationComparison, IRand rand,
			out IntRect foundLoc, out int foundRot)
		{
			return TryFindBestPartLocation(ship, part, null, locationComparison, rand, out foundLoc, out foundRot);
		}

		/// <summary>
		/// Keeps a candidate when it is valid and is either the first valid one or ranked strictly
		/// above the current best. Ties keep the earlier candidate, so the order is decided by the
		/// shuffles. When nothing is valid it returns false with IntRect.Zero and rotation 0. The
		/// cost is up to cells × rotations comparisons, and each may be followed by the full
		/// validity checks.
		/// </summary>
		protected bool TryFindBestPartLocation(
			Ship ship,
			PartRules part,
			int[] rots,
			LocationComparison locationComparison,
			IRand rand,
			out IntRect foundLoc,
			out int foundRot)
		{
			if (ship == null) throw new ArgumentNullException("ship");
			if (part == null) throw new ArgumentNullException("part");
			if (locationComparison == null) throw new ArgumentNullException("locationComparison");
			if (rand == null) throw new ArgumentNullException("rand");

			// The caller's array is copied because it is shuffled in place below, so the caller's
			// order is left untouched.
			if (rots == null)
				rots = new[] { 0, 1, 2, 3 };
			else
			{
				var tmp = new int[rots.Length];
				Array.Copy(rots, tmp, rots.Length);
				rots = tmp;
			}

			var cells = new List<IntVector2D>(
				ship.Parts
				.Where(IsPartReplaceable)
				.SelectMany(p => p.GetCells())
				);

			// shuffle the order to ensure a pseudo-random outcome, rather
			// than being influenced by iteration order
			rand.RandomizeOrder(cells);

			IntRect? bestRect = null;
			int bestRot = 0;

			for (int i = 0; i < cells.Count; i++)
			{
				// shuffle the order to ensure a pseudo-random outcome, rather
				// than being influenced by iteration order
				rand.RandomizeOrder(rots);

				foreach (int rot in rots)
				{
					var size = part.GetSize(rot);
					// The candidate cell becomes the rect's location, and the part's size for this
					// rotation gives its extent.
					var rect = new IntRect(cells[i], size);

					// if this is the first rect, or if it's better than the previous rect
					if (!bestRect.HasValue || locationComparison(ship, rect, rot, bestRect.Value, bestRot) > 0)
					{
						if (IsNewPartLocationValid(ship, part, rect.Location, rot))
						{
							bestRect = rect;
							bestRot = rot;
						}
					}
				}
			}

			if (bestRect.HasValue)
			{
				foundLoc = bestRect.Value;
				foundRot = bestRot;
				return true;
			}
			else
			{
				foundLoc = IntRect.Zero;
				foundRot = 0;
				return false;
			}
		}

		/// <summary>
		/// The &amp;&amp; chain stops at the first failure, so the door check and the path search
		/// run only for rects the earlier checks accept.
		/// </summary>
		protected virtual bool IsNewPartLocationValid(Ship ship, PartRules part, IntVector2D loc, int rot)
		{
			var rect = new IntRect(loc, part.GetSize(rot));
			return IsRectReplaceable(ship, rect)
				  && ship.BlueprintParts.IsNewPartValid(part, loc, rot, true, false)
				  && NewPartHasAtLeastOneDoor(ship, part, loc, rot)
				  && CheckPathSurroundingRemainsContiguous(ship, rect);
		}

		/// <summary>
		/// Returns false if covering rect could cut off cells that currently connect through it. It
		/// gathers the outside neighbours that are unwalled toward the rect, then searches around
		/// the rect from one of them, bounded by ContiguousPathSearchLength. It succeeds once every
		/// gathered cell has been reached.
		/// </summary>
		protected bool CheckPathSurroundingRemainsContiguous(Ship ship, IntRect rect)
		{
			// collect any cells that might become disconnected
			// (the cells immediately outside the rect, that are unwalled
			//  w.r.t. the cell immediately inside the edge of the rect)
			var disconnectedCells = new HashSet<IntVector2D>();

			foreach (IntVector2D c in rect.GetAdjacentCells(false))
			{
				var cPart = ship.Parts[c];
				if (cPart != null)
				{
					// figure out which one of the up-to-4 cells on the inside of the rect is adjacent to this cell
					IntVector2D inside;
					// Each adjacent cell lies on one side of the rect, so a single step inward
					// gives the matching inside cell. For example, with rect.Left = 2, a neighbour
					// at x = 1 maps to x = 2.
					if (c.X < rect.Left)
						inside = new IntVector2D(c.X + 1, c.Y);
					else if (c.X >= rect.Right)
						inside = new IntVector2D(c.X - 1, c.Y);
					else if (c.Y < rect.Top)
						inside = new IntVector2D(c.X, c.Y + 1);
					else
						inside = new IntVector2D(c.X, c.Y - 1);

					var insidePart = ship.Parts[inside];
					if (insidePart != null && !cPart.IsWalledAgainst(insidePart, inside))
					{
						disconnectedCells.Add(c);
					}
				}
			}

			// No open neighbours means nothing can be cut off.
			if (disconnectedCells.Count == 0)
				return true;

			var start = disconnectedCells.First();
			// Cells inside rect are excluded, so the search must route around the new part. If it
			// ends before every gathered cell is found, the location is rejected.
			foreach (var cp in ship.Paths.BreadthFirstPassabilitySearch(start, ContiguousPathSearchLength, c => !rect.Contains(c), null))
			{
				disconnectedCells.Remove(cp.First);
				if (disconnectedCells.Count == 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Every cell must hold a part; one empty cell, or one cell of a non-replaceable part,
		/// rejects the whole rect.
		/// </summary>
		protected virtual bool IsRectReplaceable(Ship ship, IntRect rect)
		{
			if (ship == null) throw new ArgumentNullException("ship");

			foreach (var c in rect)
			{
				var part = ship.Parts[c];
				if (part == null || !IsPartReplaceable(part))
					return false;
			}
			return true;
		}

		protected virtual bool IsPartReplaceable(Part part)
		{
			if (part == null) throw new ArgumentNullException("part");

			return IsPartReplaceable(part.Rules);
		}

		protected virtual bool IsPartReplaceable(PartRules part)
		{
			if (part == null) throw new ArgumentNullException("part");

			return ReplaceableParts.IndexOf(part) >= 0;
		}

		/// <summary>
		/// Parts without AutoAddDoor pass; any other part needs at least one automatic door
		/// location at this spot and rotation.
		/// </summary>
		protected static bool NewPartHasAtLeastOneDoor(Ship ship, PartRules part, IntVector2D loc, int rot)
		{
			if (!part.AutoAddDoor)
				return true;

			return AddPartState.GetAutomaticBlueprintDoorLocations(ship, part, loc, rot, 0).Any();
		}

		/// <summary>
		/// Returns true when the cell holds a part and a neighbour holds none. The four side
		/// neighbours are always checked, and the four diagonals are checked too when
		/// includeDiagonals is set. A cell without a part returns false.
		/// </summary>
		protected static bool IsCellAdjacentToExterior(Ship ship, IntVector2D cell, bool includeDiagonals)
		{
			if (!ship.Parts.HasPartAt(cell))
				return false;

			if (includeDiagonals)
			{
				var upLeft = new IntVector2D(cell.X - 1, cell.Y - 1);
				var upRight = new IntVector2D(cell.X + 1, cell.Y - 1);
				var downLeft = new IntVector2D(cell.X - 1, cell.Y + 1);
				var downRight = new IntVector2D(cell.X + 1, cell.Y + 1);
				if (!ship.Parts.HasPartAt(upLeft) || !ship.Parts.HasPartAt(upRight) || !ship.Parts.HasPartAt(downLeft) || !ship.Parts.HasPartAt(downRight))
					return true;
			}

			var left = new IntVector2D(cell.X - 1, cell.Y);
			var right = new IntVector2D(cell.X + 1, cell.Y);
			var up = new IntVector2D(cell.X, cell.Y - 1);
			var down = new IntVector2D(cell.X, cell.Y + 1);
			return !ship.Parts.HasPartAt(left) || !ship.Parts.HasPartAt(right) || !ship.Parts.HasPartAt(up) || !ship.Parts.HasPartAt(down);
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Defaults to just the player's default part. Candidate locations and all covered cells
		/// must belong to parts listed here.
		/// </summary>
		[Serial(Optional = true)]
		[Editable]
		public PartRules[] ReplaceableParts
			= new[]
		        {
					ShipRules.Player.DefaultPart,
		        };

		/// <summary>
		/// Sets the limit for the path search in CheckPathSurroundingRemainsContiguous. A small
		/// value rejects locations whose neighbours reconnect only by a longer detour.
		/// </summary>
		[Serial(Optional = true)]
		[Editable]
		public Int32 ContiguousPathSearchLength = 16;

		[Serializable]
		[ReflectiveSerializable(Explicit = true)]
		[ExplicitEditable]
		public class RotationWeightValues
		{
			/// <summary>
			/// Rotations with a weight of zero or below are left out. For example, weights 1, 0, 2,
			/// 0 choose rotation 0 or 2, with 2 twice as likely. It throws if no weight is
			/// positive.
			/// </summary>
			public int PickRotation(IRand rand)
			{
				var rot = new RouletteWheel<int>();
				if (RotZeroWeight > 0)
					rot.Add(0, RotZeroWeight);
				if (RotOneWeight > 0)
					rot.Add(1, RotOneWeight);
				if (RotTwoWeight > 0)
					rot.Add(2, RotTwoWeight);
				if (RotThreeWeight > 0)
					rot.Add(3, RotThreeWeight);

				if (rot.Count == 0)
					throw new InvalidOperationException("Tried to pick a random weighted rotation, but no rotations had positive weights.");

				return rot.PickRandom(rand).Object;
			}

			[Serial(Optional = true)]
			[Editable]
			[Ranged(0, 10, 1f)]
			public float RotZeroWeight = 1;

			[Serial(Optional = true)]
			[Editable]
			[Ranged(0, 10, 1f)]
			public float RotOneWeight = 1;

			[Serial(Optional = true)]
			[Editable]
			[Ranged(0, 10, 1f)]
			public float RotTwoWeight = 1;

			[Serial(Optional = true)]
			[Editable]
			[Ranged(0, 10, 1f)]
			public float RotThreeWeight = 1;
		}

		public enum PartPlacementStrategy
		{
			None,
			Centralized,
			Protected,
			AlignWithSimilar,
		}

		protected delegate int LocationComparison(Ship ship, IntRect aLoc, int aRot, IntRect bLoc, int bRot);

		/// <summary>
		/// The returned comparisons give a positive result when the first location is better.
		/// </summary>
		protected static LocationComparison GetComparisonForStrategy(PartPlacementStrategy strategy)
		{
			switch (strategy)
			{
				case PartPlacementStrategy.None:
					return DefaultComparison;
				case PartPlacementStrategy.Centralized:
					return CentralizedComparison;
				case PartPlacementStrategy.Protected:
					return ProtectedComparison;
				case PartPlacementStrategy.AlignWithSimilar:
					return AlignWithSimilarComparison;
				default:
					throw new NotSupportedException("Unknown PartPlacementStrategy '" + strategy + "'.");
			}
		}

		/// <summary>
		/// Always returns 0, so no later candidate replaces the first valid one.
		/// </summary>
		protected static int DefaultComparison(Ship ship, IntRect aLoc, int aRot, IntRect bLoc, int bRot)
		{
			return 0;
		}

		/// <summary>
		/// A location closer to the ship's local centre wins. If a's squared distance is 4 and b's
		/// is 9, then 9.CompareTo(4) is positive and a is chosen.
		/// </summary>
		protected static int CentralizedComparison(Ship ship, IntRect aLoc, int aRot, IntRect bLoc, int bRot)
		{
			var center = ship.Parts.LocalCenter;

			// we want to compare absolute distances, so use ** squared ** euclidean distances

			var distA = center.DistanceSquaredTo(aLoc.Center);
			return center.DistanceSquaredTo(bLoc.Center).CompareTo(distA);
		}

		/// <summary>
		/// The location buried deeper inside the hull ranks higher.
		/// </summary>
		protected static int ProtectedComparison(Ship ship, IntRect aLoc, int aRot, IntRect bLoc, int bRot)
		{
			return GetProtectionDepth(ship, aLoc, aRot) - GetProtectionDepth(ship, bLoc, bRot);
		}

		/// <summary>
		/// Grows rings of cells outward from the rect's border cells and returns the number of
		/// rings completed before a ring touches a cell with no part. For example, a border cell
		/// next to an empty cell gives 0. If no new cells are found, the rings stop and the depth
		/// reached so far is returned.
		/// </summary>
		protected static int GetProtectionDepth(Ship ship, IntRect loc, int rot)
		{
			int depth = 0;
			var accountedFor = new HashSet<IntVector2D>(loc);
			var newCells = new HashSet<IntVector2D>(loc.GetBorderCells());
			var foundCells = new HashSet<IntVector2D>();

			// each ring of cells is newCells - step until ship exterior found, or cannot progress
			while (newCells.Count > 0)
			{
				foreach (var c in newCells)
				{
					var cRect = new IntRect(c, IntVector2D.One);
					foreach (var outer in cRect.GetAdjacentCells(false))
					{
						if (!ship.Parts.HasPartAt(outer))
							return depth; // found exterior, return current depth
						if (!accountedFor.Contains(outer))
						{
							accountedFor.Add(c);
							foundCells.Add(outer);
						}
					}
				}

				// step to next ring
				var swap = newCells;
				newCells = foundCells;
				foundCells = swap;
				foundCells.Clear();

				depth++;
			}

			return depth;
		}

		/// <summary>
		/// The location with more aligned neighbouring parts ranks higher.
		/// </summary>
		protected static int AlignWithSimilarComparison(Ship ship, IntRect aLoc, int aRot, IntRect bLoc, int bRot)
		{
			return CountAlignedParts(ship, aLoc) - CountAlignedParts(ship, bLoc);
		}

		/// <summary>
		/// Counts the distinct multi-cell parts in the cells from GetAdjacentCells(true) whose rect
		/// shares X and width, or Y and height, with loc. The HashSet counts a part that touches
		/// several of these cells only once.
		/// </summary>
		protected static int CountAlignedParts(Ship ship, IntRect loc)
		{
			var neighborParts = new HashSet<Part>();

			foreach (var cell in loc.GetAdjacentCells(true))
			{
				var part = ship.Parts[cell];
				if (part != null)
				{
					// neighbor parts are only counted if they're larger than a single cell
					if (part.Rect.Area > 1)
					{
						var nRect = part.Rect;

						// neighbor part is counted if its rect's X lines up with this rect's X,
						// or its rect's Y lines up with this rect's Y
						if ((nRect.X == loc.X && nRect.Width == loc.Width) ||
							(nRect.Y == loc.Y && nRect.Height == loc.Height))
						{
							neighborParts.Add(part);
						}
					}
				}
			}

			return neighborParts.Count;
		}

		#endregion
	}
}
