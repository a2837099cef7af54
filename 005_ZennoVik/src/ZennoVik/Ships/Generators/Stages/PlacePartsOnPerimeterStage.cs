/*
 * Places copies of one part, unrotated, on every cell that is next to the exterior and still valid
 * for it, repeating the scan Iterations times.
 */
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Random;
using ZennoVik.Ships.Parts;
using System.Linq;
using Halfling.Developer.Editing;

namespace ZennoVik.Ships.Generators.Stages
{

    internal class PlacePartsOnPerimeterStage : BasePlacePartsStage
    {
        [Serial(Optional = true)]
        [Editable]
        public PartRules Part = ShipRules.Player.DefaultPart;
        [Serial(Optional = true)]
        [Editable]
        [Ranged(1, 10)]
        public int       Iterations = 2;

        public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, Rand rand)
        {
            // Each pass takes the bounding rect and exterior test afresh, so cells that earlier
            // passes brought to the edge are tried next time.
            for (int i = 0; i < Iterations; i++)
            {
                foreach (IntVector2D c in ((IntRect)currentShip.Parts.BoundingRect)
                    .Where(c => IsCellAdjacentToExterior(currentShip, c, true)))
                {
                    if (IsNewPartLocationValid(currentShip, Part, c, 0))
                    {
                        yield return AddPart(Part, c, 0, true, true, true);
                    }
                }
            }
        }
    }
}
