/*
 * Placement stage for weapons. It ranks candidate locations of the same rotation by how far they
 * sit toward the edge they face. A location is accepted only when no normal part lies between it
 * and the ship's bounding edge in that direction. Rotation order can come from weighted random
 * picks.
 */
namespace ZennoVik.Ships.Generators.Stages {
	using Halfling.Developer.Editing;
	using Halfling.Geometry;
	using Halfling.Serialization;
	using ZennoVik.Ships.Parts;
	using System;
	using System.Linq;
	using H = Halfling;
	using HD = Halfling.Developer;
	using HS = Halfling.Serialization;
	// PlaceWeaponsByScoreStage
	internal class PlaceWeaponsByScoreStage : PlacePartsByScoreStage {
		#region Fields
		[SerialOptional]
		[Editable]
		public bool UseWeightedRotations = false;

		[SerialOptional]
		[Editable]
		public RotationWeightValues RotationWeights = new RotationWeightValues();
		#endregion Fields

		// Fit as many weapons on the edge of the ship as possible, prefer placing them at the beginning of lists
		protected static int WeaponComparison(Ship ship, IntRect aLoc, int aRot, IntRect bLoc, int bRot) {
			// Locations with different rotations rank equal. Otherwise the one further toward its
			// facing edge compares greater: smaller Top for None, larger Right for Right, larger
			// Bottom for Down, smaller Left for Left.
			if (aRot != bRot) return 0;

			switch (aRot) {
				case Rotation.None: return bLoc.Top.CompareTo(aLoc.Top);
				case Rotation.Right: return aLoc.Right.CompareTo(bLoc.Right);
				case Rotation.Down: return aLoc.Bottom.CompareTo(bLoc.Bottom);
				case Rotation.Left: return bLoc.Left.CompareTo(aLoc.Left);
				default: return 0;
			}
		}
		#region Methods
		protected override int[] GetAllowedRotationsInPreferenceOrder(Ship ship, H.Random.Rand rand) {
			return UseWeightedRotations ? RotationWeights.PickRotationSequence(rand) : null;
		}

		protected override LocationComparison GetLocationComparison(Ship ship, H.Random.Rand rand) {
			return WeaponComparison;
		}

		protected override bool IsNewPartLocationValid(Ship ship, PartRules part, IntVector2D loc, int rot) {
			if (!base.IsNewPartLocationValid(ship, part, loc, rot)) return false;

			var globalRect = ship.Parts.BoundingRect.Value;
			var partRect = part.GetRect(loc, rot);
			IntRect testRect;

			// The strip runs from the part's facing side to the ship's bounding edge. For example,
			// rotation None with part edges Left 3, Right 5, Top 4 and ship Top 0 gives edges (3,
			// 0, 5, 4). Unknown rotations are treated as None.
			switch (rot) {
				default:
				case Rotation.None: testRect = IntRect.FromEdges(partRect.Left, globalRect.Top, partRect.Right, partRect.Top); break;
				case Rotation.Right: testRect = IntRect.FromEdges(partRect.Right, partRect.Top, globalRect.Right, partRect.Bottom); break;
				case Rotation.Down: testRect = IntRect.FromEdges(partRect.Left, partRect.Bottom, partRect.Right, globalRect.Bottom); break;
				case Rotation.Left: testRect = IntRect.FromEdges(globalRect.Left, partRect.Top, partRect.Left, partRect.Bottom); break;
			}
			return !testRect.Any(cell => ship.Parts.HasPartAt(cell, PartRectType.Normal));
		}
		#endregion Methods
	}// PlaceWeaponsByScore
} // ZennoVik.Ships.Generators.Stages
