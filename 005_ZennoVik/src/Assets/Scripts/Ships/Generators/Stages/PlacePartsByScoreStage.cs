using System.Collections.Generic;
using System.Linq;
using Halfling.Developer;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Generators.Stages
{
	internal class PlacePartsByScoreStage : BasePlacePartsStage
	{
		[Editable, Serial(Optional=true)]
		public ScoredPart[] Parts = new ScoredPart[0];

		[Editable, Ranged(0f, 1000f, 1f), Serial(Optional=true)]
		public int MinScore = 1;
		[Editable, Serial(Optional=true), Ranged(0f, 1000f, 1f)]
		public int MaxScore = 1;

		#region Implementation

		public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, IRand rand)
		{
			// Determine the total score for this generation
			int totalScore = rand.SafeRange(MinScore, MaxScore);

			while (totalScore > 0 && Parts.Any(p => p.Score <= totalScore))
			{
				// Pick a random part of suitable score to place
				ScoredPart part = PickPart(totalScore, rand);

				int[] rotations = GetAllowedRotations(currentShip, rand);

				LocationComparison comparison = GetLocationComparison(currentShip, rand);

				IntRect rect;
				int rotation;
				if (TryFindBestPartLocation(currentShip, part.Part, rotations, comparison, rand, out rect, out rotation))
				{
					OnPlacingPart(currentShip, part.Part, new IntRect(rect.Location, part.Part.GetSize(rotation)), rotation);

					yield return AddPart(part.Part, rect.Location, rotation);

					OnPartPlaced(currentShip.Parts[rect.Location]);
				}

				// Reduce the available score even if a part could not be placed
				totalScore -= part.Score;
			}

		}

		protected virtual void OnPlacingPart(Ship ship, PartRules part, IntRect loc, int rot)
		{
		}

		protected virtual void OnPartPlaced(Part part)
		{
		}

		ScoredPart PickPart(int remainingScore, IRand rand)
		{
			// Build a roulette wheel of all parts with a score lower than the remaining total
			RouletteWheel<ScoredPart> lootWheel = new RouletteWheel<ScoredPart>();
			foreach (ScoredPart p in Parts.Where(p => p.Score <= remainingScore))
			{
				lootWheel.Add(p, p.Weight);
			}

			// And pick a part at random (this should never be null, Generate checks that a part of suitable score exists)
			return lootWheel.PickRandom(rand).Object;
		}

		protected virtual int[] GetAllowedRotations(Ship ship, IRand rand)
		{
			return null;
		}

		protected virtual LocationComparison GetLocationComparison(Ship ship, IRand rand)
		{
			return BasePlacePartsStage.DefaultComparison;
		}

		#endregion

		#region ScoredPart

		[ReflectiveSerializable(Explicit=true)]
		[ExplicitEditable]
		public class ScoredPart
		{
			[Editable, Serial(Optional=true)]
			public PartRules Part = ShipRules.Player.DefaultPart;

			[Editable, Serial(Optional=true), Ranged(1f, 10f, 1f)]
			public int Score = 1;
			[Editable, Serial(Optional=true), Ranged(0f, 100f, 1f)]
			public float Weight = 1f;
		}

		#endregion
	}
}
