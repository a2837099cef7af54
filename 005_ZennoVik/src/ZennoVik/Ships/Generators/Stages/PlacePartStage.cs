/*
 * Places between MinParts and MaxParts copies of one part type. Each round asks the overridable
 * hooks for allowed rotations and a location comparison, then searches for the best location. It
 * stops early when none is found, and otherwise calls OnPlacingPart and yields an add-part
 * command. Subclasses change placement only through these hooks.
 */
using System.Collections.Generic;

using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Random;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Generators.Stages
{
	internal class PlacePartStage : BasePlacePartsStage
	{
		[Editable, Serial(Optional = true)]
		public PartRules Part = ShipRules.Player.DefaultPart;

		[Editable, Serial(Optional = true), Ranged(0, 100, 1)]
		public int MinParts = 1;

		[Editable, Serial(Optional = true), Ranged(1, 100, 1)]
		public int MaxParts = 1;

		public override IEnumerable<GeneratorCommand> Generate(Ship currentShip, IRand rand)
		{
			// find how many of this part we should generate
			int partCount = rand.SafeRange(this.MinParts, this.MaxParts);

			for (int i = 0; i < partCount; i++)
			{
				// pick allowed rotations
				int[] rotations = GetAllowedRotations(currentShip, rand);

				// pick a location check function
				LocationComparison locComparison = GetLocationComparison(currentShip, rand);

				// place this part
				IntRect location;
				int rotation;

				// Ending the loop here means fewer than partCount parts may be placed once the
				// ship runs out of valid spots.
				if (!TryFindBestPartLocation(currentShip, Part, rotations, locComparison, rand, out location, out rotation))
					break;

				OnPlacingPart(currentShip, Part, location, rotation);
				// OnPartPlaced runs after the consumer resumes the iterator and reads the part at
				// the chosen location, so it expects the yielded command to have been applied by
				// then.
				yield return AddPart(Part, location.Location, rotation, false, true, true);

				// notify of end
				OnPartPlaced(currentShip.Parts[location.Location]);
			}
		}

		protected virtual void OnPlacingPart(Ship ship, PartRules part, IntRect loc, int rot)
		{
		}

		protected virtual void OnPartPlaced(Part part)
		{
		}

		protected virtual int[] GetAllowedRotations(Ship ship, IRand rand)
		{
			// By default, null is what gets passed to TryFindBestPartLocation as the rotation set.
			return null;
		}

		protected virtual LocationComparison GetLocationComparison(Ship ship, IRand rand)
		{
			return new LocationComparison(DefaultComparison);
		}
	}
}
