/*
 * Places weapon parts through the score-based loop, optionally with one weighted random rotation
 * per part, and pushes them outward. Candidate spots are ranked by how far they sit toward the
 * side the weapon faces. A spot is rejected unless the strip between the part and the ship's
 * bounding edge in that direction is empty.
 */
using Halfling.Developer.Editing;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Geometry;
using Halfling.Developer;
using System.Linq;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Generators.Stages
{
	internal class PlaceWeaponsByScoreStage : PlacePartsByScoreStage
	{
		[Editable, Serial(Optional=true)]
		public bool UseWeightedRotations;

		[Editable, Serial(Optional=true)]
		public RotationWeightValues RotationWeights = new RotationWeightValues();

		#region Implementation

		protected override int[] GetAllowedRotations(Ship ship, IRand rand)
		{
			if (UseWeightedRotations)
			{
				return new[] { RotationWeights.PickRotation(rand) };
			}
			else
			{
				return null;
			}
		}

		protected override LocationComparison GetLocationComparison(Ship ship, IRand rand)
		{
			return WeaponComparison;
		}

		/// <summary>
		/// Locations with different rotations compare equal. For equal rotations, Up and Left
		/// invert the comparison, so a smaller Top or Left ranks the way a larger Right or Bottom
		/// does; e.g. facing up with a.Top 2 and b.Top 5 gives 5.CompareTo(2) = 1.
		/// </summary>
		protected static int WeaponComparison(Ship ship, IntRect aLoc, int aRot, IntRect bLoc, int bRot)
		{
			if (aRot != bRot)
				return 0;

			switch (aRot)
			{
				case (int)Direction.Up:
					return bLoc.Top.CompareTo(aLoc.Top);
				case (int)Direction.Right:
					return aLoc.Right.CompareTo(bLoc.Right);
				case (int)Direction.Down:
					return aLoc.Bottom.CompareTo(bLoc.Bottom);
				case (int)Direction.Left:
					return bLoc.Left.CompareTo(aLoc.Left);
			}
			return 0;
		}

		protected override bool IsNewPartLocationValid(Ship ship, PartRules part, IntVector2D loc, int rot)
		{
			if (!base.IsNewPartLocationValid(ship, part, loc, rot))
				return false;

			IntRect shipRect = ship.Parts.BoundingRect.Value;
			IntRect partRect = new IntRect(loc, part.GetSize(rot));

			// Strip of cells between the part and the bounding edge it faces, spanning the part's
			// width or height; for Up it runs from the ship's top to the part's top. Rotations
			// other than the four directions are rejected.
			IntRect cells;
			switch (rot)
			{
				case (int)Direction.Up: cells = IntRect.FromEdges(partRect.Left,shipRect.Top,partRect.Right,partRect.Top);
					break;
				case (int)Direction.Right: cells = IntRect.FromEdges(partRect.Right,partRect.Top,shipRect.Right,partRect.Bottom);
					break;
				case (int)Direction.Down: cells = IntRect.FromEdges(partRect.Left,partRect.Bottom,partRect.Right,shipRect.Bottom);
					break;
				case (int)Direction.Left: cells = IntRect.FromEdges(shipRect.Left,partRect.Top,partRect.Left,partRect.Bottom);
					break;
				
				default: return false;
			}

			// Any existing part in that strip rejects the location.
			return !cells.Any(cell => ship.Parts.HasPartAt(cell));
		}

		#endregion
	}
}
