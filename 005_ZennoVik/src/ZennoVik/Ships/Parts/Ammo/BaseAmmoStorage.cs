/*
 * Holds a part's ammo count and hands ammo to crew. Every change goes through the Ammo setter,
 * which clamps the count and restarts a readiness delay when ammo rises. It then calls the
 * OnAmmoChanged hook for subclasses before raising AmmoChanged. GiveAmmo can only draw from
 * storage once that delay has passed.
 */
using System;
using System.Linq;
using Halfling;
using Halfling.Collections;
using Halfling.Serialization;
using ZennoVik.Game;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Parts.Graphics;

namespace ZennoVik.Ships.Parts.Ammo
{
	abstract class BaseAmmoStorage : PartComponent
	{
		int p_ammo;

		/// <summary>
		/// Clock time of the last ammo increase. It starts at the minimum time until the first
		/// increase.
		/// </summary>
		Halfling.Timing.Time _readyDelayedSince = Halfling.Timing.Time.MinValue;

		public event EventHandler<EventArgs> AmmoChanged;

		public BaseAmmoStorageRules Rules { get; }

		public AmmoRules AmmoRules
		{
			get { return Ship.Rules.GetAmmoByID(Rules.AmmoType); }
		}

		[SerialAttribute]
		public int Ammo
		{
			get { return p_ammo; }
			set
			{
				// Values are clamped to the range 0 to MaxAmmo before being compared, so
				// out-of-range writes still land on a valid count.
				value = Mathx.Clamp(value, 0, Rules.MaxAmmo);
				if (value == p_ammo)
					return;

				var oldValue = p_ammo;
				p_ammo = value;
				// Only increases restart the delay. If the part has no root node, the minimum
				// value is used instead.
				if (p_ammo > oldValue) _readyDelayedSince = Part.RootNode?.Clock.Time ?? float.MinValue;
				// The subclass hook runs before outside listeners hear of the change.
				OnAmmoChanged(oldValue, p_ammo);

				if (AmmoChanged != null)
					AmmoChanged(this, EventArgs.Empty);
			}
		}

		public int AmmoTypeIndex { get; }

		public AmmoRules AmmoType { get { return Part.Rules.ShipRules.Ammo[AmmoTypeIndex]; } }

		public bool CanGiveAmmo
		{
			get { return Rules.SuppliesAmmo && Ammo > 0 && IsReadyToUse; }
		}

		public override bool HasSaveState
		{
			get { return true; }
		}

		public bool IsReadyToUse => Part.RootNode.Clock.Time >= _readyDelayedSince + Rules.DelayBeforeReadyToUse;


		public BaseAmmoStorage(Part part, BaseAmmoStorageRules rules)
			: base(part, rules)
		{
			Rules = rules;

			// Resolves the ammo ID to its index in the ship's ammo array. An unknown ID gives -1
			// and throws.
			AmmoTypeIndex = Array.IndexOf(part.Rules.ShipRules.Ammo, part.Rules.ShipRules.GetAmmoByID(rules.AmmoType));
			if (AmmoTypeIndex < 0)
				throw new InvalidOperationException(string.Format("Unknown ammo type '{0}'.", rules.AmmoType));

			// Set directly, bypassing the setter, so it is not clamped and no hook or event fires.
			p_ammo = rules.StartingAmmo;
		}

		protected virtual void OnAmmoChanged(int oldAmmo, int newAmmo)
		{
		} 

		public bool GiveAmmo(Crewman crewman, int maxToGive = int.MaxValue)
		{
			if (crewman == null)
				throw new ArgumentNullException("crewman");

			if (!CanGiveAmmo)
				return false;

			// Gives what tops the crewman up to MaxCarried for this type, capped by the stock and
			// maxToGive. For example, MaxCarried 10 with 4 held and 3 stored gives 3.
			int AmountWanted = AmmoType.MaxCarried - crewman.CarriedAmmo.QuantityOfType(AmmoTypeIndex);

			AmountWanted = Math.Min(AmountWanted, Math.Min(Ammo, maxToGive));

			Ammo = Ammo - AmountWanted;
			crewman.CarriedAmmo = crewman.CarriedAmmo.AddOrReplace(AmountWanted, AmmoTypeIndex);
			return AmountWanted > 0;
		}

		public override void InitializeToMax()
		{
			// Goes through the setter, so listeners are told and the readiness delay restarts.
			Ammo = Rules.MaxAmmo;
		}
	}
}
