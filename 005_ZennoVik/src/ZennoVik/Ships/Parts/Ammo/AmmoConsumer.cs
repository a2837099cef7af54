/*
 * Tracks whether a part has enough ammo to operate and asks crew to bring more. IsPrerequisiteMet
 * is flipped by OnAmmoChanged, which the base Ammo setter calls on every change. It uses two
 * thresholds, so small changes do not toggle it back and forth. A single event carries that change
 * for the prerequisite, indicator and toggle interfaces. The owned fetch job is added to the
 * ship's jobs on attach, removed on detach, and saved under AmmoFetchJob.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Crew.Jobs;
using ZennoVik.Ships.Parts.Graphics;

namespace ZennoVik.Ships.Parts.Ammo
{
	class AmmoConsumer : BaseAmmoStorage, IOperationalPrerequisite, IIndicatorSource, IPartComponentToggle
	{
		readonly AmmoFetchJob _ammoFetchJob;

		/// <summary>
		/// Backing field for IsPrerequisiteMet. The setter raises PrerequisiteMetChanged only when
		/// the value actually changes.
		/// </summary>
		bool p_isPrerequisiteMet;

		public event EventHandler<EventArgs> PrerequisiteMetChanged;

		event EventHandler<EventArgs> IIndicatorSource.ShowIndicatorChanged
		{
			add { PrerequisiteMetChanged += value; }
			remove { PrerequisiteMetChanged -= value; }
		}

		event EventHandler<EventArgs> IPartComponentToggle.ToggleChanged
		{
			add { PrerequisiteMetChanged += value; }
			remove { PrerequisiteMetChanged -= value; }
		}

		public AmmoConsumerRules Rules { get; }

		[SerialAttribute(Optional = true)]
		public bool IsPrerequisiteMet
		{
			get { return p_isPrerequisiteMet; }
			private set
			{
				if (value == p_isPrerequisiteMet)
					return;

				p_isPrerequisiteMet = value;
				if (PrerequisiteMetChanged != null)
					PrerequisiteMetChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// The indicator shows exactly when the prerequisite is unmet.
		/// </summary>
		bool IIndicatorSource.ShowIndicator
		{
			get { return !IsPrerequisiteMet; }
		}

		bool IPartComponentToggle.IsToggleOn
		{
			get { return IsPrerequisiteMet; }
		}

		/// <summary>
		/// True if there's enough ammo (stored + additional storage + incoming)
		/// to satisfy the prerequisite.
		/// </summary>
		public bool IsPrerequisiteAnticipated
		{
			get
			{
				// Counts ammo held here, ammo in the optional extra storage, and what each
				// assigned fetcher can carry. For example, 1 stored, 2 extra, 2 crew and
				// MaxCarried 4 give 3 + 8 = 11.
				int my = Ammo + (AdditionalStorageForJobPriority?.Ammo ?? 0);
				int inc = my + _ammoFetchJob.AssignedCrew.Count * AmmoType.MaxCarried;
				// The inc > 0 check keeps a total of zero from counting as anticipated when
				// MinUsefulAmmo is zero or less.
				return inc > 0 && inc >= MinUsefulAmmo;
			}
		}

		public bool IsRequiredForWholePartOperation
		{
			get { return Rules.RequiredForWholePartOperation; }
		}

		public bool CanReceiveAmmo
		{
			get { return Ammo < Rules.MaxAmmo; }
		}

		public int MinUsefulAmmo
		{
			// The amount depends on the current state. Once met, ammo must stay above
			// PrerequisiteUnmetAmmo; while unmet, it must reach PrerequisiteMetAmmo. With Met 3
			// and Unmet 0, the results are 1 and 3.
			get { return IsPrerequisiteMet ? Rules.PrerequisiteUnmetAmmo + 1 : Rules.PrerequisiteMetAmmo; }
		}

		public BaseAmmoStorage AdditionalStorageForJobPriority { get; }

		public AmmoConsumer(Part part, AmmoConsumerRules rules)
			: base(part, rules)
		{
			Rules = rules;
			_ammoFetchJob = new AmmoFetchJob(this);

			if (rules.AdditionalStorageForJobPriority != null)
				AdditionalStorageForJobPriority = (BaseAmmoStorage)part.Components[rules.AdditionalStorageForJobPriority];
		}

		public bool ReceiveAmmo(Crewman crewman, int maxToReceive = int.MaxValue)
		{
			if (crewman == null)
				throw new ArgumentNullException("crewman");

			if (!CanReceiveAmmo)
				return false;

			if (crewman.CarriedAmmo.QuantityOfType(AmmoTypeIndex) <= 0)
				return false;

			int totalSpaceForAmmo = Rules.MaxAmmo - Ammo;
			// Takes the least of the free space, the crewman's total carried quantity and
			// maxToReceive.
			int amount = Math.Min(totalSpaceForAmmo, Math.Min(crewman.CarriedAmmo.Quantity, maxToReceive));

			// What the crewman keeps is rounded down to a multiple of CarriesMultiple. For
			// example, carrying 7 and giving 3 with multiple 5 leaves 4, which rounds to 0.
			int remainingAmmo = (((crewman.CarriedAmmo.Quantity - amount)) / AmmoRules.CarriesMultiple) * AmmoRules.CarriesMultiple;
			crewman.CarriedAmmo = crewman.CarriedAmmo.UpdateQuantity(remainingAmmo);

			Ammo += amount;

			// Effects play only when some ammo was actually taken, and the same value is returned.
			var heardSomething = amount > 0;
			if (heardSomething)
				PlayOneShotEffects(Rules.ReceiveAmmoEffects);

			return heardSomething;
		}

		public override void WriteTo(GenericSerialWriter writer)
		{
			base.WriteTo(writer);
			_ammoFetchJob.WriteTo(writer.GetWriterAtPath("AmmoFetchJob"));
		}

		public override void ReadFrom(GenericSerialReader reader)
		{
			base.ReadFrom(reader);
			_ammoFetchJob.ReadFrom(reader.GetReaderAtPath("AmmoFetchJob"));
		}

		public override void OnPartAttached()
		{
			Ship.Jobs.AddJob(_ammoFetchJob);
		}

		public override void OnPartDetaching()
		{
			Ship.Jobs.RemoveJob(_ammoFetchJob);
		}

		public override IEnumerable<Job> GetJobs()
		{
			yield return _ammoFetchJob;
		}

		protected override void OnAmmoChanged(int oldAmmo, int newAmmo)
		{
			// With Met 3 and Unmet 0, the flag turns on at 3. It then stays on at 2 or 1 and turns
			// off only at 0.
			if (IsPrerequisiteMet && newAmmo <= Rules.PrerequisiteUnmetAmmo)
				IsPrerequisiteMet = false;

			else if (!IsPrerequisiteMet && newAmmo >= Rules.PrerequisiteMetAmmo)
				IsPrerequisiteMet = true;
		}
	}
}
