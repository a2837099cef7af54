/*
 * Defines the rules and component for a part that holds a count of one ammo type. The constructor
 * resolves the rules' ammo ID to an index in the ship's ammo list and throws if it is unknown. It
 * then seeds the networked count with StartingAmmo and subscribes to its changes. Writes go
 * through the Ammo setter, which clamps them and requests the change. Each resulting Changed
 * notification calls the virtual OnAmmoChanged hook and then raises AmmoChanged. GiveAmmo moves
 * ammo from storage to a crewman, capped by how much that crewman can carry.
 */
#region Using Directives

using System;
using Halfling;
using ZennoVik.Ships.Crew;
using Halfling.Network.Rpc;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;


#endregion

namespace ZennoVik.Ships.Parts.Ammo
{
    [ReflectiveSerializable(Explicit = true), ReflectivePortableHashable]
    internal class AmmoStorageRules : PartComponentRules
    {
        #region Variables

        [PortableHash, Serial]
        public int MaxAmmo;

        [PortableHash, Serial]
        public string AmmoType;

        [PortableHash, Serial(Optional = true, DefaultValue = 0)]
        public int StartingAmmo;

        /// <summary>
        /// If true, crewmen will take ammo out of the storage unit when they want to refill.
        /// </summary>
        [PortableHash, Serial(Optional = true)]
        public bool SuppliesAmmo;

        #endregion

        #region Properties

        public override System.Collections.Generic.IEnumerable<System.Type> ComponentTypes
        {
            get
            {
                yield return typeof(AmmoStorage);
            }
        }

        #endregion

        #region Methods

        public override PartComponent CreateComponent(Part part)
        {
            return new AmmoStorage(part, this);
        }

        #endregion
    }

    internal class AmmoStorage : PartComponent
    {
        #region Constructors

        public AmmoStorage(Part part, AmmoStorageRules rules)
            : base(part, rules, true)
        {
            Rules = rules;

            // IndexOf gives -1 when the ID lookup yields nothing found in the ammo array, which
            // the next check turns into an exception.
            AmmoTypeIndex = Array.IndexOf(part.Rules.ShipRules.Ammo, part.Rules.ShipRules.GetAmmoByID(rules.AmmoType));
            if (AmmoTypeIndex < 0)
                throw new InvalidOperationException("Unknown ammo type '" + rules.AmmoType + "'.");

            // Seeded before the Changed subscription, so the starting value triggers none of this
            // component's handlers.
            _ammo.SetLocalValue(rules.StartingAmmo);
            _ammo.Changed += OnAmmoChanged;

            part.OperationDestroyed += OnPartOperationDestroyed;
        }

        #endregion

        #region Events

        public event EventHandler<EventArgs> AmmoChanged;

        #endregion

        #region Variables

        [RpcObject, Serial(Alias = "Ammo", ForceReflective = true)]
        private readonly RpcValue<int> _ammo = new RpcValue<int>(RpcAccessibility.ServerWritable, false);

        #endregion

        #region Properties

        public AmmoStorageRules Rules { get; private set; }

        public int Ammo
        {
            get { return _ammo; }
            set
            {
                // Example: with MaxAmmo 10, setting 15 requests 10 and setting -3 requests 0.
                value = Mathx.Clamp(value, 0, Rules.MaxAmmo);
                _ammo.RequestChange(value);
            }
        }

        public int AmmoTypeIndex { get; private set; }

        public AmmoRules AmmoType
        {
            get { return Part.Rules.ShipRules.Ammo[AmmoTypeIndex]; }
        }

        public bool CanGiveAmmo
        {
            // Only storage whose rules enable SuppliesAmmo, that holds ammo and whose part has
            // operational integrity hands out rounds.
            get { return Rules.SuppliesAmmo && Ammo > 0 && Part.HasOperationalIntegrity; }
        }

        #endregion

        #region Methods

        public bool GiveAmmo(Crewman crewman, int maxToGive = int.MaxValue)
        {
            if (crewman == null)
                throw new ArgumentNullException("crewman");

            if (CanGiveAmmo)
            {
                // Example: MaxCarried 5, crewman already holding 2 of this type, Ammo 10 gives
                // min(3, min(10, MaxValue)) = 3.
                int maxPossibleToGive = AmmoType.MaxCarried - crewman.CarriedAmmo.QuantityOfType(AmmoTypeIndex);
                int toGive = Math.Min(maxPossibleToGive, Math.Min(Ammo, maxToGive));
                Ammo -= toGive;
                crewman.CarriedAmmo = crewman.CarriedAmmo.AddOrReplace(toGive, AmmoTypeIndex);
                return toGive > 0;
            }
            return false;
        }

        private void OnAmmoChanged(object sender, ValueChangedEventArgs<int> e)
        {
            // The subclass hook runs before external AmmoChanged listeners are told.
            OnAmmoChanged(e.OldValue, e.NewValue);
            InvokeAmmoChanged();
        }

        /// <summary>
        /// Receives the old and new counts from each networked change; AmmoConsumer uses it to
        /// detect prerequisite transitions.
        /// </summary>
        protected virtual void OnAmmoChanged(int oldAmmo, int newAmmo) { }

        private void OnPartOperationDestroyed(object sender, EventArgs e)
        {
            // Only the owning side empties the storage; other peers see the change through the
            // networked value.
            if (Part.IsOwned)
            {
                Ammo = 0;
            }
        }

        private void InvokeAmmoChanged()
        {
            if (AmmoChanged != null) AmmoChanged(this, EventArgs.Empty);
        }

        #endregion
    }
}
