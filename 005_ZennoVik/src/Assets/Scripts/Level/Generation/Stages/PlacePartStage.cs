using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Serialization;
using ZennoVik.Ships.Parts;
using Halfling.Random;
using Halfling.Collections;
using Halfling.Developer.Editing;

namespace ZennoVik.Ships.Generators.Stages
{

    /// <summary>
    /// Will place a part in the ship.
    /// </summary>
    internal class PlacePartStage : BasePlacePartsStage
    {
        [Serial(Optional = true)]
        [Editable]
        public PartRules Part = ShipRules.Player.DefaultPart;
        [Serial(Optional = true)]
        [Editable]
        [Ranged(0, 100, HasSlider = true, SliderInterval = 1)]
        public int       MinParts = 1;
        [Serial(Optional = true)]
        [Editable]
        [Ranged(1, 100, HasSlider = true, SliderInterval = 1)]
        public int       MaxParts = 1;

        public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, Rand rand)
        {
            int numParts = rand.SafeRange(MinParts, MaxParts);

            for (int i = 0; i < numParts; i++)
            {
                // Try to pick some possible rotations
                int rot;
                int[] rotations = GetAllowedRotationsInPreferenceOrder(currentShip, rand);
                LocationComparison comparison = GetLocationComparison(currentShip, rand);
                // assuming we've found a valid spot for the part to be placed...
                IntRect loc;
                if(TryFindBestPartLocation(currentShip, Part,
                    rotations, comparison, rand, out loc, out rot))
                {
                    OnPlacingPart(currentShip, Part, loc, rot);
                    // place it
                    yield return AddPart(Part, loc.Location, rot, false, true, true);

                    // After the part is placed, tell anything that wants to know.
                    OnPartPlaced(currentShip.Parts[loc.Location, PartRectType.Normal]);
                }
                else
                {
                    // Failed to place the part, stop.
                    yield break;
                }
            }
        }

        protected virtual void OnPlacingPart(Ship ship, PartRules part, IntRect loc, int rot)
        {
        }

        protected virtual void OnPartPlaced(ZennoVik.Ships.Parts.Part part)
        {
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
