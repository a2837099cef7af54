/*
 * Tracks a ship's weapons in insertion order and keeps a list of the operational ones, synced
 * through each weapon's operational events. Each frame, Update spreads target acquisition
 * round-robin at a per-weapon rate, then adjusts every operational weapon's aim. Each fixed step,
 * FixedUpdate calls TryFire on them. The manager records when any weapon last fired.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ZennoVik.Game;
using ZennoVik.Ships.Parts.Ammo;
using ZennoVik.Ships.Parts.Graphics;

namespace ZennoVik.Ships.Parts.Weapons
{
    class WeaponManager : ShipComponent, IEnumerable<Weapon>
    {
        private readonly Halfling.Collections.OrderedSet<Weapon> _weapons = new Halfling.Collections.OrderedSet<Weapon>();
        /// <summary>
        /// Subset of _weapons; membership changes only through add, remove and the two operational
        /// handlers.
        /// </summary>
        private readonly List<Weapon> _operationalWeapons = new List<Weapon>();
        /// <summary>
        /// Fractional acquisitions carried between frames.
        /// </summary>
        private float _accumulatedAcquisitions;
        /// <summary>
        /// Round-robin position; it can exceed the list after weapons are removed and is wrapped
        /// before use.
        /// </summary>
        private int _nextTargetAcquisitionIndex;

        public WeaponManager()
        {
            this.UpdateBucket = UpdateBuckets.Weapons;
            this.FixedUpdateBucket = FixedUpdateBuckets.Weapons;
            this.OperationalWeapons = this._operationalWeapons.AsReadOnly();
        }

        public int Count => this._weapons.Count;

        public bool AutoFire { get; set; }
        public bool AutoRotate { get; set; }

        public System.Collections.ObjectModel.ReadOnlyCollection<Weapon> OperationalWeapons { get; private set; }

        [Halfling.Serialization.Serial(Optional = true)]
        public Halfling.Timing.Time LastWeaponFireTime { get; private set; }

        public void OnWeaponAdded(Weapon weapon)
        {
            if (weapon == null) throw new ArgumentNullException("weapon");
            // A weapon is accepted only if it is non-null, belongs to this manager's ship, and is
            // not already present.
            if (!ReferenceEquals(weapon.Ship, this.Ship)) throw new InvalidOperationException("The specified weapon does not belong to this manager's ship.");
            if (this._weapons.Contains(weapon))
            {
                throw new InvalidOperationException("The specified weapon is already managed by this manager.");
            }

            this._weapons.Add(weapon);
            if (weapon.IsOperational)
            {
                this._operationalWeapons.Add(weapon);
            }
            weapon.BecameOperational += this.OnWeaponBecameOperational;
            weapon.BecameNonOperational += this.OnWeaponBecameNonOperational;
            weapon.Fired += this.OnWeaponFired;
        }

        public void OnWeaponRemoved(Weapon weapon)
        {
            if (weapon == null) throw new ArgumentNullException("weapon");
            if (!this._weapons.Contains(weapon))
            {
                throw new InvalidOperationException("The specified weapon is not managed by this manager.");
            }

            weapon.BecameNonOperational -= this.OnWeaponBecameNonOperational;
            weapon.BecameOperational -= this.OnWeaponBecameOperational;
            weapon.Fired -= this.OnWeaponFired;
            // Removes the weapon from the operational list only if it is still operational, since
            // the non-operational handler already removed it otherwise.
            if (weapon.IsOperational)
            {
                this._operationalWeapons.Remove(weapon);
            }
            this._weapons.Remove(weapon);
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<Weapon> GetEnumerator()
        {
            return this._weapons.GetEnumerator();
        }

        protected override void Update(Halfling.Scene.Dim2.SceneRoot root)
        {
            if (this.Game.Clock.Paused || this._operationalWeapons.Count == 0)
            {
                return;
            }

            // With 4 weapons, a rate of 2 and a delta time of 0.1, 0.8 is added. The next frame
            // reaches 1.6, which runs one acquisition and leaves 0.6.
            this._accumulatedAcquisitions += this._operationalWeapons.Count * this.Ship.Rules.TargetAcquisitionRate * (float)root.Clock.DeltaTime;
            while (this._accumulatedAcquisitions >= 1.0f)
            {
                // Wraps the index, which also covers a list that has shrunk.
                if (this._nextTargetAcquisitionIndex >= this._operationalWeapons.Count)
                {
                    this._nextTargetAcquisitionIndex = 0;
                }
                this._operationalWeapons[this._nextTargetAcquisitionIndex++].AcquireTarget();
                this._accumulatedAcquisitions--;
            }

            // Aim is adjusted after acquisition so it uses any target picked this frame.
            for (int i = 0; i < this._operationalWeapons.Count; i++)
            {
                this._operationalWeapons[i].AdjustAim();
            }
        }

        protected override void FixedUpdate(Halfling.Timing.FixedUpdater fixedUpdater, Halfling.Scene.Dim2.SceneRoot root)
        {
            for (int i = 0; i < this._operationalWeapons.Count; i++)
            {
                int oldCount = this._operationalWeapons.Count;
                this._operationalWeapons[i].TryFire(fixedUpdater);
                // If TryFire removes weapons, i steps back by the shrink. When the current weapon
                // drops out, the loop revisits index i, which now holds the next weapon.
                i -= oldCount - this._operationalWeapons.Count;
            }
        }

        private void OnWeaponBecameOperational(object sender, EventArgs e)
        {
            // Assumes the sender is a Weapon; the handlers are subscribed only in OnWeaponAdded.
            this._operationalWeapons.Add((Weapon)sender);
        }

        private void OnWeaponBecameNonOperational(object sender, EventArgs e)
        {
            this._operationalWeapons.Remove((Weapon)sender);
        }

        private void OnWeaponFired(object sender, EventArgs e)
        {
            // Fed by each weapon's Fired event, so it marks the actual shot, not the trigger.
            this.LastWeaponFireTime = this.Game.Clock.Time;
        }
    }
}
