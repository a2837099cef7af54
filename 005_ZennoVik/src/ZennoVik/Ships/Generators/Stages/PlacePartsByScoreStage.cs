using System.Collections.Generic;
using Halfling.Geometry;
using ZennoVik.Ships.Parts;
using Halfling.Serialization;
using Halfling.Random;
using System.Linq;
using Halfling.Collections;
using Halfling.Developer.Editing;

namespace ZennoVik.Ships.Generators.Stages
{

    internal class PlacePartsByScoreStage : BasePlacePartsStage
    {
        [Serial(Optional = true)]
        [Editable]
        public ScoredPart[] Parts = new ScoredPart[0];

        [Serial(Optional = true)]
        [Editable]
        [Ranged(0, 1000, HasSlider = true, SliderInterval = 1)]
        public int MinScore = 1;

        [Serial(Optional = true)]
        [Editable]
        [Ranged(0, 1000, HasSlider = true, SliderInterval = 1)]
        public int MaxScore = 1;

        [ReflectiveSerializable(Explicit = true)]
        [ReflectiveEditable(Explicit = true)]
        public class ScoredPart
        {
            [Serial(Optional = true)]
            [Editable]
            public PartRules Part = ShipRules.Player.DefaultPart;
            [Serial(Optional = true)]
            [Editable]
            [Ranged(1, 10, HasSlider = true, SliderInterval = 1)]
            public int Score = 1;
            [Serial(Optional = true)]
            [Editable]
            [Ranged(0, 100, HasSlider = true, SliderInterval = 1)]
            public float Weight = 1;
        }

        public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, Rand rand)
        {

            // We want to put stuff until we've covered Min to Max score. (Roughly)
            // Though, such that the exact number is chosen randomly.

            List<ScoredPart> availableParts = new List<ScoredPart>(Parts);
            int totalScore = rand.SafeRange(MinScore, MaxScore);

            while(totalScore > 0 && availableParts.Any(p => p.Score <= totalScore && p.Weight > 0))
            {
                // Pick a part based on its weight, but ensuring that the score
                // is readily obtained
                ScoredPart sp = PickPart(availableParts, totalScore, rand);

                // Try to pick some possible rotations
                int rot;
                int[] rotations = GetAllowedRotationsInPreferenceOrder(currentShip, rand);
                LocationComparison comparison = GetLocationComparison(currentShip, rand);
                // assuming we've found a valid spot for the part to be placed...
                IntRect loc;
                if(TryFindBestPartLocation(currentShip, sp.Part,
                    rotations, comparison, rand, out loc, out rot))
                {
                    OnPlacingPart(currentShip, sp.Part, sp.Part.GetRect(loc.Location, rot), rot);

                    // place it
                    yield return AddPart(sp.Part, loc.Location, rot, false, true, true);
                    OnPartPlaced(currentShip.Parts[loc.Location, PartRectType.Normal]);

                    // Update the total score
                    totalScore -= sp.Score;
                }
                else
                {
                    // The part can no longer be placed, so let's remove it from the list of available parts.
                    availableParts.Remove(sp);
                }

                // Continue until done
            }
        }

        protected virtual void OnPlacingPart(Ship ship, PartRules part, IntRect loc, int rot)
        {
        }

        protected virtual void OnPartPlaced(ZennoVik.Ships.Parts.Part part)
        {
        }

        private ScoredPart PickPart(List<ScoredPart> availableParts, int remainingScore, Rand rand)
        {
            // Find all the ones we can fit first
            RouletteWheel<ScoredPart> wheel = new RouletteWheel<ScoredPart>();
            foreach (ScoredPart part in availableParts.Where(p => p.Score <= remainingScore))
                wheel.Add(part, part.Weight);

            return wheel.PickRandom(rand).Object;
        }

        protected virtual int[] GetAllowedRotationsInPreferenceOrder(Ship ship, Rand rand)
        {
            return null;
        }

        /// <summary>
        /// Returns a comparison delegate expected to be used to decide which
        /// part should be placed in a certain location. This is the best
        /// comparison for the entire part placement process.
        /// </summary>
        protected virtual LocationComparison GetLocationComparison(Ship ship, Rand rand)
        {
            return BasePlacePartsStage.DefaultComparison;
        }
    }
}
