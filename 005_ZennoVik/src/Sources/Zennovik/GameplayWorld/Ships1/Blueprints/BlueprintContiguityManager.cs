/*
 * Tracks which of a ship's blueprint parts are joined together, using the shared contiguity
 * manager fed with the ship's blueprint parts collection. Its updates run in the
 * before-body-update bucket, and it builds plain contiguous part sets.
 */
using ZennoVik.Ships.Blueprints;

namespace ZennoVik.Ships.Parts
{
    internal class BlueprintContiguityManager : CommonBaseContiguityManager<BlueprintPart, ContiguousPartsSet<BlueprintPart>>
    {
        #region Implementation

        public BlueprintContiguityManager(Ship ship) : base(ship.BlueprintParts)
        {
            UpdateBucket = (int)UpdateBuckets.BeforeBodyUpdate;
        }

        #region Contiguous Part Sets

        protected override ContiguousPartsSet<BlueprintPart> CreateSet(int contiguityNum, BlueprintPart firstPart)
        {
            return new ContiguousPartsSet<BlueprintPart>(contiguityNum, firstPart);
        }

        #endregion

        #endregion
    }
}
