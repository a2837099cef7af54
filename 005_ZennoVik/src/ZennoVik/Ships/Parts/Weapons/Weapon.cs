/*
 * Base class for weapon parts. It keeps an optional link to ammo storage, the reload and
 * fire-delay timers, and the indicator state. TryFire runs once per fixed step: it counts down the
 * reload, and when the weapon is ready it starts the fire delay and the reload and raises
 * Triggered. When the delay runs out it deducts ammo, calls Fire and raises Fired. Attaching and
 * detaching the part registers and unregisters the weapon with the ship's weapon manager.
 */
using System;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Timing;
using ZennoVik.Game;
using ZennoVik.Ships.Parts.Ammo;
using ZennoVik.Ships.Parts.Graphics;

namespace ZennoVik.Ships.Parts.Weapons
{
    abstract class Weapon : ChainablePartComponent, IIndicatorSource, IPartComponentTrigger
    {
        /// <summary>
        /// Null when the rules name no storage. IsReadyToFire then treats available ammo as 0.
        /// </summary>
        private readonly BaseAmmoStorage _ammoStorage;
        private bool _showIndicator;
        [Halfling.Serialization.Serial(Optional = true)] private Halfling.Timing.Time _reloadTimeRemaining;

        /// <summary>
        /// Null means no shot is pending; a value is the delay left before Fire runs.
        /// </summary>
        [Halfling.Serialization.Serial(Optional = true)] private Halfling.Timing.Time? _fireDelayRemaining;

        protected Weapon(Part part, WeaponRules rules) : base(part, rules)
        {
            this.Rules = rules;
            if (rules.AmmoStorage == null)
            {
                return;
            }

            // Looks up the storage among the part's components by the key in the rules. The early
            // return above skips the event subscription when there is none.
            this._ammoStorage = (BaseAmmoStorage)part.Components[rules.AmmoStorage];
            this._ammoStorage.AmmoChanged += this.OnAmmoChanged;
            this.RefreshIndicator();
        }

        event EventHandler<EventArgs> IIndicatorSource.ShowIndicatorChanged
        {
            add => this.e_showIndicatorChanged += value;
            remove => this.e_showIndicatorChanged -= value;
        }

        private event EventHandler<EventArgs> e_showIndicatorChanged;
        event EventHandler<EventArgs> IPartComponentTrigger.Triggered
        {
            add
            {
                e_triggered += value;
            }
            remove
            {
                e_triggered -= value;
            }
        }
        private event EventHandler<EventArgs> e_triggered;

        public event EventHandler<EventArgs> Fired;
        public WeaponRules Rules { get; }

        bool IIndicatorSource.ShowIndicator => this._showIndicator;

        public override bool HasSaveState => true;

        public abstract bool IsInCoverage(Vector2D localPoint, bool checkLOS, bool useIdealRange);
        public abstract bool IsInCoverage(Circle localCircle, bool checkLOS, bool useIdealRange);
        public abstract bool IsTargetting(ITarget target);
        public abstract void DrawCoverageArea(Vector2D shipLoc, Direction shipRot, Color colorFactor);

        public virtual void AcquireTarget()
        {
        }

        public virtual void AdjustAim()
        {
        }

        /// <summary>
        /// With FireDelay 0.2 and an interval of 0.1: step 1 triggers and counts down to 0.1, step
        /// 2 counts down to 0, and step 3 fires. With a FireDelay of 0, the weapon fires in the
        /// same step it triggers.
        /// </summary>
        public void TryFire(Halfling.Timing.FixedUpdater fixedUpdater)
        {
            this.IncrementalReload(fixedUpdater.Interval);
            if (this.IsReadyToFire())
            {
                this._fireDelayRemaining = this.Rules.FireDelay;
                // The reload restarts at trigger time, so the next trigger needs FireInterval to
                // pass first.
                this._reloadTimeRemaining = this.Rules.FireInterval;
                this.e_triggered?.Invoke(this, EventArgs.Empty);
            }

            if (this._fireDelayRemaining != null)
            {
                if (this._fireDelayRemaining > (Halfling.Timing.Time)0f)
                {
                    this._fireDelayRemaining -= fixedUpdater.Interval;
                }
                else
                {
                    if (this.Rules.AmmoUsed > 0)
                    {
                        // Ammo is deducted when the shot fires, not when it triggers.
                        this._ammoStorage.Ammo -= this.Rules.AmmoUsed;
                    }

                    this.Fire();
                    this.Fired?.Invoke(this, EventArgs.Empty);
                    this._fireDelayRemaining = null;
                }
            }
            this.RefreshIndicator();
        }

        public override void OnPartAttached()
        {
            this.Ship.Weapons.OnWeaponAdded(this);
        }

        public override void OnPartDetaching()
        {
            this.Ship.Weapons.OnWeaponRemoved(this);
        }

        protected abstract void Fire();

        protected virtual void IncrementalReload(Halfling.Timing.Time deltaTime)
        {
            // Clamped at zero so the reload never goes negative.
            this._reloadTimeRemaining = (Halfling.Timing.Time)Math.Max(this._reloadTimeRemaining - deltaTime, 0.0f);
        }

        protected virtual bool IsReadyToFire()
        {
            if (this._ammoStorage != null && !this._ammoStorage.IsReadyToUse)
            {
                return false;
            }

            float availAmmo = this._ammoStorage?.Ammo ?? 0;
            // Needs MinAmmoUsed, or AmmoUsed when that is unset. With no storage, available ammo
            // is 0, so only a required amount ≤ 0 passes.
            return this._reloadTimeRemaining <= 0.0f && availAmmo >= (this.Rules.MinAmmoUsed ?? this.Rules.AmmoUsed);
        }

        private void OnAmmoChanged(object sender, EventArgs e)
        {
            this.RefreshIndicator();
        }

        private void RefreshIndicator()
        {
            // The indicator shows when the reload is done but there is less ammo than one shot
            // uses; it is never shown without storage.
            bool setting = this._ammoStorage != null &&
                (this._ammoStorage.Ammo < this.Rules.AmmoUsed && this._reloadTimeRemaining <= 0);
            // Raises the change event only on an actual change.
            if (setting != this._showIndicator)
            {
                this._showIndicator = setting;
                this.e_showIndicatorChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
