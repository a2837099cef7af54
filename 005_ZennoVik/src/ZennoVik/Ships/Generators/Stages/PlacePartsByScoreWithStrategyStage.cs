/*
 * Extends PlacePartsByScoreStage with the same two editable, serialized settings as the
 * single-part stage. The strategy is mapped to a location comparison. When weighted rotations are
 * enabled, a rotation order is picked with the random source supplied by the caller.
 */
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using ZennoVik.Ships.Parts;
using Halfling.Developer.Editing;

namespace ZennoVik.Ships.Generators.Stages
{
    internal class PlacePartsByScoreWithStrategyStage : PlacePartsByScoreStage
    {
        [Serial(Optional = true)]
        [Editable]
        public PartPlacementStrategy PlacementStrategy;

        [Serial(Optional = true)]
        [Editable]
        public bool UseWeightedRotations = false;

        protected override int[] GetAllowedRotationsInPreferenceOrder(Ship ship, Rand rand)
        {
            if(!UseWeightedRotations)
            {
                return null;
            }

            // The caller's Rand is passed straight to the weights on each call, so the stage keeps
            // no random state of its own.
            return RotationWeights.PickRotationSequence(rand);
        }

        protected override LocationComparison GetLocationComparison(Ship ship, Rand rand)
        {
            return GetComparisonForStrategy(PlacementStrategy);
        }

        [Serial(Optional = true)]
        [Editable]
        public RotationWeightValues RotationWeights = new RotationWeightValues();
    }
}
