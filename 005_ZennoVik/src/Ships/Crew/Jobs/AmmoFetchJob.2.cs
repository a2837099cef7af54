/*
 * Sends crew between an ammo supplier and an ammo consumer. A crewman already carrying the
 * consumer's ammo type is routed to the consumer, and one carrying none is routed to a supplier.
 * On arrival the crewman either hands the ammo over and is released, or loads ammo from a matching
 * storage in the part he is standing in. The supplier is found by searching outward from the
 * consumer and is cached; the cache is dropped when that storage can't give ammo or has left the
 * ship, and it is refreshed after a rules-set interval. Both crew demand and priority are worked
 * out from the ammo the consumer would hold if every assigned crewman delivered a full load.
 */
using System;
using Halfling;
using Halfling.Geometry;
using Halfling.Timing;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Ammo;

namespace ZennoVik.Ships.Crew.Jobs
{
    internal class AmmoFetchJob : Job
    {
        /// <summary>
        /// Consumer this job refills; the constructor guarantees it is not null.
        /// </summary>
        private readonly AmmoConsumer _consumer;

        public override bool DesiresCrew
        {
            get
            {
                // With no reachable supplier there is nothing to fetch, so the job asks for no
                // crew.
                if (GetAmmoSupplier() != null)
                {
                    // Example: MaxCarried 10 and 2 assigned crew give 20. With Ammo 30 and
                    // AnticipatedAmmoUsage 5, the potential is 45. With MaxAmmo 100 and
                    // ResupplyThreshold 20, 45 < 80, so one more crewman is wanted.
                    int maxCarriedPotential = _consumer.AmmoType.MaxCarried * AssignedCrew.Count;
                    int potentialAmmo = _consumer.Ammo + maxCarriedPotential - _consumer.Rules.AnticipatedAmmoUsage;
                    return potentialAmmo < (_consumer.Rules.MaxAmmo - _consumer.Rules.ResupplyThreshold);
                }
                else
                    return false;
            }
        }

        /// <summary>
        /// Priority is judged on the crew already assigned, so each extra carrier lowers the next
        /// assignment's priority.
        /// </summary>
        public override float AssignPriority => GetPriorityForAssignedCrew(AssignedCrew.Count);
        public int AmmoTypeIndex => _consumer.AmmoTypeIndex;

        private AmmoStorage _cachedSupplier;
        /// <summary>
        /// Starts at Time.MinValue so that the first GetAmmoSupplier call runs a search.
        /// </summary>
        private Time _lastSupplierSearchTime = Time.MinValue;


        public AmmoFetchJob(AmmoConsumer consumer)
            : base(int.MaxValue, false)
        {
            if (consumer == null)
                throw new ArgumentNullException("consumer");

            _consumer = consumer;
        }


        /// <summary>
        /// Valid while the crewman still has ammo of this type to deliver, or while a supplier
        /// could give him some.
        /// </summary>
        public override bool IsCurrentlyValidFor(Crewman crewman)
        {
            if (crewman.CarriedAmmo.QuantityOfType(AmmoTypeIndex) > 0)
                return true;

            AmmoStorage supplier = GetAmmoSupplier();
            return supplier != null && supplier.CanGiveAmmo;
        }

        /// <summary>
        /// A carrying crewman goes to the consumer and an empty one goes to the supplier. Null
        /// means there is nowhere to go.
        /// </summary>
        public override Destination? GetDestination(Crewman crewman)
        {
            if (crewman == null)
                throw new ArgumentNullException("crewman");
            if (!AssignedCrew.Contains(crewman))
                throw new InvalidOperationException("The specified crewman is not assigned to this job.");

            if (crewman.CarriedAmmo.QuantityOfType(AmmoTypeIndex) > 0)
                return _consumer.Part.Rect;
            else
            {
                AmmoStorage supplier = GetAmmoSupplier();
                if (supplier != null && supplier.CanGiveAmmo)
                    return supplier.Part.Rect;
                else
                    return null;
            }
        }

        public override void UpdateDestinationOf(Crewman crewman, DestinationHandler destHandler)
        {
            if (crewman == null)
                throw new ArgumentNullException("crewman");
            if (destHandler == null)
                throw new ArgumentNullException("destHandler");

            destHandler.Destination = GetDestination(crewman);
        }

        /// <summary>
        /// JobManager looks for crew outward from here, so crew near the supplier are picked when
        /// one exists.
        /// </summary>
        public override IntRect GetSearchOrigin()
        {
            AmmoStorage supplier = GetAmmoSupplier();

            if (supplier != null)
                return supplier.Part.Rect;
            else
                return _consumer.Part.Rect;
        }

        public override float GetUnassignPriorityFor(Crewman crewman)
        {
            // Priority is judged as if this crewman had already left (count minus one), so it is
            // comparable with AssignPriority.
            float basePriority = GetPriorityForAssignedCrew(AssignedCrew.Count - 1);

            if (crewman.CarriedAmmo.QuantityOfType(AmmoTypeIndex) > 0)
                return basePriority + _consumer.Rules.JobUnassignThreshold;
            else
                return basePriority;
        }

        protected override void OnArrived(Crewman crewman)
        {
            if (crewman == null)
                throw new ArgumentNullException("crewman");

            if (crewman.CarriedAmmo.QuantityOfType(AmmoTypeIndex) > 0)
            {
                // Offers up to int.MaxValue, leaving the consumer to decide how much it takes. The
                // crewman is then freed for other jobs.
                _consumer.ReceiveAmmo(crewman, int.MaxValue);
                UnassignCrewman(crewman, false);
            }
            else
            {
                // Empty-handed arrival at the supplier: takes from the first storage of the
                // matching type whose GiveAmmo succeeds. The crewman stays assigned, so his next
                // destination becomes the consumer.
                foreach (AmmoStorage storage in crewman.CurrentPart.GetComponents<AmmoStorage>())
                {
                    if (storage.AmmoTypeIndex == AmmoTypeIndex && storage.GiveAmmo(crewman, int.MaxValue))
                        break;
                }
            }
        }


        /// <summary>
        /// Cached lookup. A stale cache entry is cleared first, and a fresh search runs only once
        /// SupplierSearchInterval has passed, even if the cache is still valid.
        /// </summary>
        private AmmoStorage GetAmmoSupplier()
        {
            if (_cachedSupplier != null)
            {
                // Drops a supplier that can no longer give ammo or now belongs to another ship.
                // Until the next search, null is returned.
                if (!_cachedSupplier.CanGiveAmmo || _cachedSupplier.Ship != Ship)
                    _cachedSupplier = null;
            }

            Time now = Ship.GameRoot.Clock.Time;
            if (now > _lastSupplierSearchTime + Ship.Rules.SupplierSearchInterval)
            {
                _cachedSupplier = GetAmmoSupplierUncached();
                _lastSupplierSearchTime = now;
            }

            return _cachedSupplier;
        }

        /// <summary>
        /// Returns the first matching storage, or null. It first does a path search capped at
        /// MaxPartSearchIterations, then an uncapped contiguity search. A match must have different
        /// Rules from the consumer, SuppliesAmmo set, the same ammo type and CanGiveAmmo true.
        /// </summary>
        private AmmoStorage GetAmmoSupplierUncached()
        {
            foreach (Part part in Ship.Paths.SearchPartsFrom(_consumer.Part.Rect, Ship.Rules.MaxPartSearchIterations))
            {
                foreach (AmmoStorage storage in part.GetComponents<AmmoStorage>())
                {
                    if (storage.Rules != _consumer.Rules && storage.Rules.SuppliesAmmo &&
                        storage.AmmoTypeIndex == _consumer.AmmoTypeIndex && storage.CanGiveAmmo)
                    {
                        return storage;
                    }
                }
            }

            foreach (AmmoStorage storage in Ship.PathContiguity.SearchAmmoSuppliersFrom(_consumer.Part, int.MaxValue))
            {
                if (storage.Rules != _consumer.Rules && storage.Rules.SuppliesAmmo &&
                    storage.AmmoTypeIndex == _consumer.AmmoTypeIndex && storage.CanGiveAmmo)
                {
                    return storage;
                }
            }

            return null;
        }

        /// <summary>
        /// Maps potential ammo onto a priority between LowConsumeJobPriority and
        /// HighConsumeJobPriority. Integer division counts it in MinUsefulAmmo units. Example:
        /// MaxAmmo 100, MinUsefulAmmo 5, Ammo 20 and one carrier of 10 give potential 30. That is 6
        /// units of a maximum of 20, and the ratio is taken between 20 and 0.
        /// </summary>
        private float GetPriorityForAssignedCrew(int assignedCrew)
        {
            int potentialAmmo = _consumer.Ammo + assignedCrew * _consumer.AmmoType.MaxCarried;

            // Below one useful unit, including zero, EmptyConsumeJobPriority is returned instead
            // of the interpolated value.
            if (potentialAmmo < _consumer.Rules.MinUsefulAmmo || potentialAmmo == 0)
                return _consumer.Rules.EmptyConsumeJobPriority;

            int maxUsefulPotentialAmmo = _consumer.Rules.MaxAmmo / _consumer.Rules.MinUsefulAmmo;
            int usefulPotentialAmmo = potentialAmmo / _consumer.Rules.MinUsefulAmmo;

            float normRatio = Mathx.InverseLerp(maxUsefulPotentialAmmo, 0, usefulPotentialAmmo);
            return Mathx.Lerp(_consumer.Rules.LowConsumeJobPriority, _consumer.Rules.HighConsumeJobPriority, normRatio);
        }
    }
}
