using System;
using Halfling;
using Halfling.Geometry;
using Halfling.Timing;
using ZennoVik.Ships.Parts.Ammo;

namespace ZennoVik.Ships.Crew.Jobs
{
    class AmmoFetchJob : Job
    {
        public override int DesiredCrew
        {
            get
            {
                // First, check if it is worth doing the job at all
                if (GetAmmoSupplier() != null)
                {
                    int carriedAmmo = _consumer.AmmoType.MaxCarried * AssignedCrew.Count;
                    int totalFuture = _consumer.Ammo + carriedAmmo - _consumer.Rules.AnticipatedAmmoUsage;
                    int ammoDeficiency = _consumer.Rules.MaxAmmo - totalFuture;
                    return ammoDeficiency < _consumer.Rules.ResupplyThreshold
                        ? 0
                        : (int) Math.Ceiling(ammoDeficiency / (double) _consumer.AmmoType.MaxCarried);
                }
                return 0;
            }
        }

        public override float AssignPriority { get { return GetPriorityForAssignedCrew(AssignedCrew.Count); } }

        public int AmmoTypeIndex { get { return _consumer.AmmoTypeIndex; } }

        private readonly AmmoConsumer _consumer;
        private BaseAmmoStorage _cachedSupplier;
        private Time _lastSupplierSearchTime = Time.MinValue;

        public AmmoFetchJob(AmmoConsumer consumer)
            : base(int.MaxValue)
        {
            // Error checks
            if (consumer == null)
                throw new ArgumentNullException("consumer");

            _consumer = consumer;
        }

        public override bool IsCurrentlyValidFor(Crewman crewman)
        {
            // Crewman with non-empty ammo should go dump the ammo in the tank
            if (crewman.CarriedAmmo.QuantityOfType(AmmoTypeIndex) > 0)
                return true;

            // Otherwise - need to search for a supply point
            return GetAmmoSupplier() != null
                && crewman.CurrentPart.IsPathContiguousWith(_cachedSupplier.Part);
        }

        /// <summary>
        /// Gets where a crewman assigned to this job should go.
        /// </summary>
        /// <param name="crewman">The crewman moving.</param>
        /// <returns>The destination, or <c>null</c> if the crewman can just stay idle.</returns>
        public override Destination? GetDestination(Crewman crewman)
        {
            // Error Checks
            if (crewman == null)
                throw new ArgumentNullException("crewman");

            if (crewman.CarriedAmmo.QuantityOfType(AmmoTypeIndex) > 0)
            {
                // If we have ammo, we have to go to the consumer!
                return _consumer.Part.Rect;
            }

            // Otherwise, we got to look for a supplier
            return GetAmmoSupplier()?.Part.Rect;
        }

        public override IntRect? GetSearchOrigin()
        {
            var supplier = GetAmmoSupplier();
            if (supplier != null)
            {
                return supplier.Part.Rect;
            }

            // Fall back to the consumer if there's no supplier
            return _consumer.Part.Rect;
        }

        public override float GetUnassignPriorityFor(Crewman crewman)
        {
            // Unassign priority is equal to assign priority, plus jobUnassignThreshold if we carry ammo,
            // making it much harder to unassign crewmen with ammo
            float priority = GetPriorityForAssignedCrew(AssignedCrew.Count - 1);
            if (crewman.CarriedAmmo.QuantityOfType(AmmoTypeIndex) > 0)
            {
                priority += _consumer.Rules.JobUnassignThreshold;
            }

            return priority;
        }

        public override string GetDebugText(Crewman crewman)
        {
            return base.GetDebugText(crewman)
                + "\nPart: " + _consumer.Part.Rules.IDString
                + "\nAmmo Type: " + _consumer.Rules.AmmoType;
        }

        /// <summary>
        /// Called when a crewman assigned to this job arrives at their destination. Derived classes
        /// can perform any crewman logic here.
        /// </summary>
        /// <param name="crewman">The crewman that arrived.</param>
        protected override void OnArrived(Crewman crewman)
        {
            // Error Checks
            if (crewman == null)
                throw new ArgumentNullException("crewman");

            // Arrived at the tank with ammo? Easy!
            if (crewman.CarriedAmmo.QuantityOfType(AmmoTypeIndex) > 0)
            {
                _consumer.ReceiveAmmo(crewman, int.MaxValue);

                UnassignCrewman(crewman);
            }
            else
            {
                // Arrived at the supply point!
                foreach (var storage in crewman.CurrentPart.GetComponents<BaseAmmoStorage>())
                {
                    if (storage.AmmoTypeIndex == AmmoTypeIndex)
                        if (storage.GiveAmmo(crewman, int.MaxValue))
                            return;
                }

                // We might not actually be at the supply!
                // I.e. supply point is across a one-tile wide gap diagonal from the tile we arrive at
                // So we find a new supply point!
                _cachedSupplier = null;
                if (GetAmmoSupplier() == null)
                    UnassignCrewman(crewman);
            }
        }

        private BaseAmmoStorage GetAmmoSupplier()
        {
            // Verify the cache
            if (_cachedSupplier != null
                && (_cachedSupplier.Ship != Ship
                    || !_cachedSupplier.CanGiveAmmo
                    || !_cachedSupplier.Part.IsPathContiguousWith(_consumer.Part)))
            {
                _cachedSupplier = null;
            }

            // Perform the expensive search occasionally
            var now = Ship.Game.Clock.Time;
            if (_cachedSupplier == null || now > _lastSupplierSearchTime + Ship.Rules.SupplierSearchInterval)
            {
                _cachedSupplier = GetAmmoSupplierUncached() ?? _cachedSupplier;
                _lastSupplierSearchTime = now;
            }

            return _cachedSupplier;
        }

        private BaseAmmoStorage GetAmmoSupplierUncached()
        {
            // We search a few tiles BFS from each consumer, and unless the search reaches the
            // maximum number of iterations, we can conclude that the distance between the parts is small.
            // If the search reaches the maximum iterations, we have to search by contiguity.
            // The reason we can't just search by contiguity from the start is because contiguity search
            // is O(N) where N is tile count, so search is expensive.
            foreach (var part in Ship.Paths.SearchPartsFrom(_consumer.Part.Rect,
                Ship.Rules.MaxPartSearchIterations))
            {
                foreach (var storage in part.GetComponents<BaseAmmoStorage>())
                {
                    if (storage.Rules != _consumer.Rules
                        && storage.Rules.SuppliesAmmo
                        && storage.AmmoTypeIndex == _consumer.AmmoTypeIndex
                        && storage.CanGiveAmmo)
                    {
                        return storage;
                    }
                }
            }

            // Now for the big guns
            foreach (var storage in Ship.PathContiguity
                .SearchAmmoSuppliersFrom(_consumer.Part, int.MaxValue))
            {
                if (storage.Rules != _consumer.Rules
                    && storage.Rules.SuppliesAmmo
                    && storage.AmmoTypeIndex == _consumer.AmmoTypeIndex
                    && storage.CanGiveAmmo)
                {
                    return storage;
                }
            }
            return null;
        }

        private float GetPriorityForAssignedCrew(int assignedCrew)
        {
            // Project how much ammo we have
            int ammoProj = _consumer.Ammo + (_consumer.AdditionalStorageForJobPriority?.Ammo ?? 0);
            int newAmmo = ammoProj + assignedCrew * _consumer.AmmoType.MaxCarried;
            if (newAmmo < _consumer.MinUsefulAmmo || newAmmo == 0)
            {
                return _consumer.Rules.EmptyConsumeJobPriority;
            }
            else
            {
                int maxAmmo = _consumer.Rules.MaxAmmo + (_consumer.AdditionalStorageForJobPriority?.Rules.MaxAmmo ?? 0);
                int maxConsumes = maxAmmo / _consumer.MinUsefulAmmo;
                int consumes = newAmmo / _consumer.MinUsefulAmmo;
                float lerp = Mathx.InverseLerp(maxConsumes, 0, consumes);
                return Mathx.Lerp(
                    _consumer.Rules.LowConsumeJobPriority,
                    _consumer.Rules.HighConsumeJobPriority,
                    lerp);
            }
        }
    }
}
