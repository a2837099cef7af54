/*
 * Customizes the score-based placement loop through its two hooks: each part's rotation is either
 * one weighted random pick or left null as in the base, and candidate locations are ranked by the
 * configured placement strategy.
 */
using Halfling.Developer.Editing;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Geometry;

namespace ZennoVik.Ships.Generators.Stages
{
	internal class PlacePartsByScoreWithStrategyStage : PlacePartsByScoreStage
	{
		[Editable, Serial(Optional=true)]
		public PartPlacementStrategy PlacementStrategy;
		[Editable, Serial(Optional=true)]
		public bool UseWeightedRotations;

		[Editable, Serial(Optional=true)]
		public RotationWeightValues RotationWeights = new RotationWeightValues();

		#region Implementation

		protected override int[] GetAllowedRotations(Ship ship, IRand rand)
		{
			// The placement loop calls this once per part, so the weighted rotation is re-rolled
			// for every part placed.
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
			return GetComparisonForStrategy(PlacementStrategy);
		}

		#endregion
	}
}
