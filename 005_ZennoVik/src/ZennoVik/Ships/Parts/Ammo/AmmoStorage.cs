/*
 * Ammo storage that also serves as an indicator source, showing its indicator while ammo is at or
 * below the rule threshold.
 */
using Halfling.Serialization;
using System;
using ZennoVik.Ships.Parts.Graphics;

#pragma warning disable SA1600 // Elements should be documented

namespace ZennoVik.Ships.Parts.Ammo
{
    internal class AmmoStorage : BaseAmmoStorage, IIndicatorSource
    {
        public AmmoStorage(Part part, AmmoStorageRules rules)
            : base(part, rules)
        {
            Rules = rules;
        }

        public AmmoStorageRules Rules { get; }

        public bool ShowIndicator => Ammo <= Rules.MaxIndicatorAmmo;

        public event EventHandler<EventArgs> ShowIndicatorChanged;

        /// <summary>
        /// Compares the threshold state before and after the change, so the event fires only on a
        /// crossing. With a threshold of 2, going from 3 to 2 fires it and going from 2 to 1 does
        /// not.
        /// </summary>
        protected override void OnAmmoChanged(int oldAmmo, int newAmmo)
        {
            var showedIndicator = oldAmmo <= Rules.MaxIndicatorAmmo;
            var nowShowIndicator = newAmmo <= Rules.MaxIndicatorAmmo;
            if (showedIndicator != nowShowIndicator)
            {
                ShowIndicatorChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
