/*
 * Periodically turns ammo in one storage component of a part into ammo in another, and adds up
 * elapsed time in a saved accumulator. The rules name sibling components by key. The constructor
 * resolves those keys and subscribes to the part's operational events, or to its activation
 * events, which add and remove a handler on the ship's per-frame parts update. Each update adds
 * the frame time, runs as many conversions as whole intervals allow, plays the effects once if any
 * ran, and reports activity through the toggle. An optional trigger component pushes the
 * accumulator negative to impose a delay.
 */
using Halfling.Graphics;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Timing;
using ZennoVik.Game.Effects;
using System;
using System.Collections.Generic;

#pragma warning disable SA1600 // Elements should be documented

namespace ZennoVik.Ships.Parts.Ammo
{
    [ReflectiveSerializable(Explicit = true), SerialDerivedType(TypeName = "AmmoConverter")]
    internal partial class AmmoConverterRules : PartComponentRules
    {
        [Serial(Optional = true)]
        public string FromStorage;

        [Serial(Optional = true)]
        public string ToStorage;

        [Serial(Optional = true, DefaultValue = 1)]
        public int FromQuantity;

        [Serial(Optional = true, DefaultValue = 1)]
        public int ToQuantity;

        /// <summary>
        /// Picks which part events start and stop conversion: operational and non-operational
        /// events when true, activated and deactivated events when false.
        /// </summary>
        [Serial(Optional = true)]
        public bool OnlyWhenOperational = true;

        [Serial(Optional = true)]
        public Time Interval;

        /// <summary>
        /// When set, this replaces Interval as the threshold on every loop pass, while each
        /// conversion still subtracts only Interval. With InitialDelay 3 and Interval 1, the first
        /// conversion needs 3 accumulated; after it the accumulator sits at 2, so each later
        /// conversion comes after 1 more.
        /// </summary>
        [Serial(Optional = true)]
        public Time? InitialDelay;

        [Serial(Optional = true)]
        public string DelayTrigger;

        /// <summary>
        /// On a trigger the accumulator is set to minus this value, so this much time passes before
        /// the usual threshold starts counting.
        /// </summary>
        [Serial(Optional = true)]
        public Time DelayAfterTrigger;

        [Serial(Optional = true)]
        public MultiEffectRules ConvertAmmoEffects;
    }

    internal partial class AmmoConverterRules
    {
        public override IEnumerable<System.Type> ComponentTypes
        {
            get
            {
                yield return typeof(AmmoConverter);
            }
        }

        public override PartComponent CreateComponent(Part part)
        {
            return new AmmoConverter(part, this);
        }
    }

    internal class AmmoConverter : PartComponent, IPartComponentToggle
    {
        private readonly BaseAmmoStorage _fromStorage;
        private readonly BaseAmmoStorage _toStorage;

        /// <summary>
        /// Persisted under the alias; it goes negative after a trigger and carries leftover time
        /// between frames.
        /// </summary>
        [Serial(Alias = "CumulativeTime", Optional = true)]
        private Time _cumulativeTime;

        public AmmoConverter(Part part, AmmoConverterRules rules)
            : base(part, rules)
        {
            Rules = rules;

            // A null key leaves that side null, and the conversion then skips both the check and
            // the change for that side; a named component must be a BaseAmmoStorage or the cast
            // throws.
            if (rules.FromStorage != null)
            {
                _fromStorage = (BaseAmmoStorage) part.Components[rules.FromStorage];
            }

            if (rules.ToStorage != null)
            {
                _toStorage = (BaseAmmoStorage) part.Components[rules.ToStorage];
            }

            // The named component must implement IPartComponentTrigger.
            if (rules.DelayTrigger != null)
            {
                ((IPartComponentTrigger) part.Components[rules.DelayTrigger]).Triggered += OnDelayTriggered;
            }

            if (rules.OnlyWhenOperational)
            {
                part.BecameOperational += OnBecameOperational;
                part.BecameNonOperational += OnBecameNonOperational;
            }
            else
            {
                part.Activated += OnBecameOperational;
                part.Deactivated += OnBecameNonOperational;
            }
        }

        public AmmoConverterRules Rules { get; }

        public override bool HasSaveState => true;

        public bool IsToggleOn
        {
            get => p_isToggledOn;
            set
            {
                if (value != p_isToggledOn)
                {
                    p_isToggledOn = value;
                    ToggleChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        private bool p_isToggledOn;

        public event EventHandler<EventArgs> ToggleChanged;

        private void OnBecameOperational(object sender, EventArgs e)
        {
            // Paired with the removal in OnBecameNonOperational, so the update runs only between
            // the two events.
            Ship.Parts.BeforeUpdate += OnOperationalUpdate;
        }

        private void OnBecameNonOperational(object sender, EventArgs e)
        {
            Ship.Parts.BeforeUpdate -= OnOperationalUpdate;

            IsToggleOn = false;
        }

        private void OnOperationalUpdate(object sender, UpdateEventArgs e)
        {
            if (WantsAmmoConversion())
            {
                bool didConvertAmmo = false;
                // The frame delta is added once, in the initializer; each pass then subtracts one
                // Interval. With Interval 1, no InitialDelay, an accumulator of 0.4 and a delta of
                // 2.0, the total of 2.4 gives two conversions and leaves 0.4. The conversion check
                // is repeated on each pass, so an emptied source or a full target stops the loop
                // and keeps the leftover time.
                for (_cumulativeTime += e.Root.Clock.DeltaTime;
                     _cumulativeTime >= (Rules.InitialDelay ?? Rules.Interval) &&
                     WantsAmmoConversion();
                     _cumulativeTime -= Rules.Interval)
                {
                    if (_fromStorage != null)
                    {
                        _fromStorage.Ammo -= Rules.FromQuantity;
                    }
                    if (_toStorage != null)
                    {
                        _toStorage.Ammo += Rules.ToQuantity;
                    }

                    didConvertAmmo = true;
                }

                if (didConvertAmmo)
                {
                    PlayOneShotEffects(Rules.ConvertAmmoEffects);
                }
                // Stays on while conversion is wanted, even on frames where no whole interval
                // passed.
                IsToggleOn = true;
            }
            else
            {
                // Positive progress is dropped when nothing can convert, but a trigger delay keeps
                // counting up toward zero: -2 plus 0.5 gives -1.5, while 0.3 plus 0.5 gives 0.
                _cumulativeTime = Math.Min(0, _cumulativeTime + e.Root.Clock.DeltaTime);
                IsToggleOn = false;
            }
        }

        /// <summary>
        /// The &amp;&amp; binds tighter than ||. The source must hold at least FromQuantity and be
        /// ready to use, and the target must be below its MaxAmmo; a null storage satisfies its
        /// side.
        /// </summary>
        private bool WantsAmmoConversion()
        {
            return
                (_fromStorage == null
                 || _fromStorage.Ammo >= Rules.FromQuantity
                 && _fromStorage.IsReadyToUse)
                && (_toStorage == null
                    || _toStorage.Ammo < _toStorage.Rules.MaxAmmo);
        }

        private void OnDelayTriggered(object sender, EventArgs e)
        {
            // Overwrites any accumulated progress, including time carried from earlier frames.
            _cumulativeTime = -Rules.DelayAfterTrigger;
        }
    }
}
