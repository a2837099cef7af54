/*
 * Defines the serializable rules for a part that consumes ammo and the component built from them.
 * AmmoConsumer extends AmmoStorage with an AmmoFetchJob, which it registers for RPC and adds to or
 * removes from the ship's job list as the part is attached, detached, revived or destroyed. As an
 * operational prerequisite, it counts as met when its loaded ammo is positive and at least
 * MinUsefulAmmo. It raises PrerequisiteMetChanged only when an ammo change crosses that line.
 * ReceiveAmmo moves ammo from a crewman's carried supply into the part, clamped by capacity.
 */
#region Using Directives

using System;
using Halfling;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Crew.Jobs;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

#endregion

namespace ZennoVik.Ships.Parts.Ammo
{
    [ReflectiveSerializable(Explicit = true), ReflectivePortableHashable]
    internal class AmmoConsumerRules : AmmoStorageRules
    {
        #region Variables

        [PortableHash, Serial(Optional = true, DefaultValue = 1f)]
        public float LowConsumeJobPriority;

        [PortableHash, Serial(Optional = true, DefaultValue = 1f)]
        public float HighConsumeJobPriority;

        [PortableHash, Serial(Optional = true, DefaultValue = 1f)]
        public float EmptyConsumeJobPriority;

        /// <summary>
        /// If a crewman is assigned to this consumer's [AmmoConsumeJob] but currently has less
        /// than this quantity of ammo of the correct ammo type, he will go fetch more.
        /// </summary>
        [PortableHash, Serial(Optional = true, DefaultValue = 0f)]
        public float JobUnassignThreshold;
        
        /// <summary>
        /// If the amount of ammo loaded is at least this number, this part will be considered
        /// operational.
        /// </summary>
        [PortableHash, Serial(Optional = true, DefaultValue = 1)]
        public int MinUsefulAmmo;
        
        [PortableHash, Serial(Optional = true, DefaultValue = 0)]
        public int AnticipatedAmmoUsage;

        /// <summary>
        /// The AI will automatically assign this part for refilling if the ammo level drops below
        /// this threshold.
        /// </summary>
        [PortableHash, Serial(Optional = true, DefaultValue = 0)]
        public int ResupplyThreshold;
        
        /// <summary>
        /// If false, other crewmen will use this consumer when it has ammo but doesn't have
        /// enough to satisfy the minimum. If true, crewmen will wait for the ammo to be refilled
        /// before using it.
        /// </summary>
        [Serial(Optional = true, DefaultValue = false)]
        public bool RequiredForWholePartOperation;

        #endregion

        #region Properties

        /// <summary>
        /// Yields the base storage types first and then AmmoConsumer, so the part lists both
        /// component types.
        /// </summary>
        public override System.Collections.Generic.IEnumerable<System.Type> ComponentTypes
        {
            get
            {
                foreach (var type in base.ComponentTypes)
                {
                    yield return type;
                }
                yield return typeof(AmmoConsumer);
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Overrides the base factory, so parts with these rules get an AmmoConsumer rather than a
        /// plain AmmoStorage.
        /// </summary>
        public override PartComponent CreateComponent(Part part)
        {
            return new AmmoConsumer(part, this);
        }

        #endregion
    }

    internal class AmmoConsumer : AmmoStorage, IOperationalPrerequisite
    {
        #region Constructors

        public AmmoConsumer(Part part, AmmoConsumerRules rules)
            : base(part, rules)
        {
            // The same rules object the base stores, exposed here as the more derived type so the
            // consumer fields are reachable.
            Rules = rules;
            _ammoFetchJob = new AmmoFetchJob(this);

            // The per-component prefix keeps this job's RPC names distinct from those of other
            // components on the same part.
            part.RegisterRpcsFor(_ammoFetchJob, GetRpcPrefix() + "AmmoFetchJob.");

            part.Attached += OnPartAttached;
            part.Detaching += OnPartDetaching;
            part.OperationRevived += OnOperationRevived;
            part.OperationDestroyed += OnOperationDestroyed;
        }

        #endregion

        #region Events

        public event EventHandler<EventArgs> PrerequisiteMetChanged;

        #endregion

        #region Variables

        private readonly AmmoFetchJob _ammoFetchJob;

        #endregion

        #region Properties

        public AmmoConsumerRules Rules { get; private set; }

        public bool IsPrerequisiteMet
        {
            // The Ammo > 0 test means a MinUsefulAmmo of 0 still needs at least one round; for
            // example, Ammo 0 with MinUsefulAmmo 0 is not met.
            get { return Ammo > 0 && Ammo >= Rules.MinUsefulAmmo; }
        }

        public bool IsPrerequisiteAnticipated
        {
            get
            {
                // Counts every assigned fetcher as bringing a full load. Example: Ammo 2, two
                // assigned crew, MaxCarried 5 gives 12, which is compared against MinUsefulAmmo.
                float ammoAnticipated = Ammo + _ammoFetchJob.AssignedCrew.Count * AmmoType.MaxCarried;
                return ammoAnticipated > 0 && ammoAnticipated >= Rules.MinUsefulAmmo;
            }
        }

        public bool IsRequiredForWholePartOperation
        {
            get { return Rules.RequiredForWholePartOperation; }
        }

        public bool CanReceiveAmmo
        {
            // Full parts and parts without operational integrity refuse deliveries.
            get { return Ammo < Rules.MaxAmmo && Part.HasOperationalIntegrity; }
        }

        #endregion

        #region Methods

        public bool ReceiveAmmo(Crewman crewman, int maxToReceive = int.MaxValue)
        {
            if (crewman == null)
                throw new ArgumentNullException("crewman");

            if (CanReceiveAmmo)
            {
                CarriedAmmo carried = crewman.CarriedAmmo;
                // Nothing moves unless the crewman carries some ammo of this part's type.
                if (carried.QuantityOfType(AmmoTypeIndex) > 0)
                {
                    int maxPossibleToReceive = Rules.MaxAmmo - Ammo;
                    // Example: MaxAmmo 10, Ammo 7, carried 5, default limit gives min(3, min(5,
                    // MaxValue)) = 3.
                    int toReceive = Math.Min(maxPossibleToReceive, Math.Min(crewman.CarriedAmmo.Quantity, maxToReceive));
                    // A negative amount takes the delivered rounds out of the crewman's carried
                    // ammo before they are added to the part.
                    crewman.CarriedAmmo = crewman.CarriedAmmo.AddOrReplace(-toReceive, AmmoTypeIndex);
                    Ammo += toReceive;
                    // True only when at least one round actually moved.
                    return toReceive > 0;
                }
            }
            return false;
        }

        public override void WriteTo(GenericSerialWriter writer)
        {
            base.WriteTo(writer);
            // The fetch job's state is nested under its own path, and ReadFrom must use the same
            // path to restore it.
            _ammoFetchJob.WriteTo(writer.GetWriterAtPath("AmmoFetchJob"));
        }

        public override void ReadFrom(GenericSerialReader reader)
        {
            base.ReadFrom(reader);
            _ammoFetchJob.ReadFrom(reader.GetReaderAtPath("AmmoFetchJob"));
        }

        protected override void OnAmmoChanged(int oldAmmo, int newAmmo)
        {
            // Applies the same rule as IsPrerequisiteMet to both values. Example: with
            // MinUsefulAmmo 3, going 2 to 3 raises the event, while 3 to 5 does not.
            bool prevMet = oldAmmo > 0 && oldAmmo >= Rules.MinUsefulAmmo;
            bool met = newAmmo > 0 && newAmmo >= Rules.MinUsefulAmmo;
            if (prevMet != met)
            {
                InvokePrerequisiteMetChanged();
            }
        }

        private void OnPartAttached(object sender, Halfling.Scene.Dim2.NodeEventArgs e)
        {
            // Only parts with operational integrity join the job list here; integrity changes are
            // handled by the Revived and Destroyed handlers.
            if (Part.HasOperationalIntegrity)
                Ship.Jobs.AddJob(_ammoFetchJob);
        }
        
        private void OnPartDetaching(object sender, Halfling.Scene.Dim2.NodeEventArgs e)
        {
            if (Part.HasOperationalIntegrity)
                Ship.Jobs.RemoveJob(_ammoFetchJob);
        }

        private void OnOperationRevived(object sender, EventArgs e)
        {
            // Ship can be null when the part is not on a ship, so the job list is skipped then.
            if (Ship != null)
                Ship.Jobs.AddJob(_ammoFetchJob);
        }

        private void OnOperationDestroyed(object sender, EventArgs e)
        {
            if (Ship != null)
                Ship.Jobs.RemoveJob(_ammoFetchJob);
        }

        private void InvokePrerequisiteMetChanged()
        {
            if (PrerequisiteMetChanged != null) PrerequisiteMetChanged(this, EventArgs.Empty);
        }

        #endregion
    }
}
