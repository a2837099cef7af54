/*
 * Surrounds the ship with copies of one part: for Iterations passes it scans every cell of the
 * ship's bounding rect that touches the exterior and adds the part facing up wherever the location
 * is valid.
 */
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Developer;
using Halfling.Developer.Editing;
using Halfling.Random;
using Halfling.Serialization;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Generators.Stages
{
	internal class PlacePartsOnPerimeterStage : BasePlacePartsStage
	{
		[Editable, Serial(Optional=true)]
		public PartRules Part = ShipRules.Player.DefaultPart;

		[Editable, Serial(Optional=true), Ranged(1f, 10f)]
		public int Iterations = 2;

		public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, IRand rand)
		{
			// Each pass re-reads the bounding rect, so if commands are applied as they are
			// yielded, a later pass can build on parts added earlier.
			for (int i = 0; i < Iterations; i++)
			{
				foreach (IntVector2D c in currentShip.Parts.BoundingRect.Value.Where(c => IsCellAdjacentToExterior(currentShip, c, true)))
				{
					if (!IsCellAdjacentToExterior(currentShip, c, true)) continue;

					if (IsNewPartLocationValid(currentShip, Part, c, (int)Direction.Up))
					{
						yield return AddPart(Part, c, (int)Direction.Up, true);
					}
				}
			}
		}
	}
}
