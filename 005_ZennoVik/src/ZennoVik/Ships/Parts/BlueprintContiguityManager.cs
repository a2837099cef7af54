using ZennoVik.Ships.Blueprints;

namespace ZennoVik.Ships.Parts
{
	/// <summary>
	/// Contiguity algorithm is used to make sure that the player is building the ships out of connected parts that make sense.
	/// </summary>
	class BlueprintContiguityManager : CommonBaseContiguityManager<BlueprintPart, ContiguousPartsSet<BlueprintPart>>
	{
		public BlueprintContiguityManager(Ship ship)
			: base(ship.BlueprintParts)
		{
			UpdateBucket = UpdateBuckets.BlueprintContiguity;
		}

		protected override ContiguousPartsSet<BlueprintPart> CreateSet(int contiguityNum, BlueprintPart firstPart)
		{
			return new ContiguousPartsSet<BlueprintPart>(contiguityNum, firstPart);
		}
	}
}
