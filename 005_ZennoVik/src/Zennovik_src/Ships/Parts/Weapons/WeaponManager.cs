using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Scene.Dim2;
using Halfling.Serialization.Generic;
using Halfling.Timing;

namespace ZennoVik.Ships.Parts.Weapons
{
	/// <summary>
	/// Encapsulates weapons for a <see cref="Ship"/>, overseeing target acquisition, aiming and firing of the
	/// operational weapon components of its parts.
	/// </summary>
	internal class WeaponManager : ShipComponent, IEnumerable<WeaponBase>
	{
		private readonly OrderedSet<WeaponBase> _weapons = new OrderedSet<WeaponBase>();
		// And we keep a cached list of our weapons that are operational. This is much quicker than
		// looping through all the weapons and checking their IsOperational flag.
		private readonly List<WeaponBase> _operationalWeapons = new List<WeaponBase>();


		/// <summary>
		/// The number of weapons in this manager.
		/// </summary>
		public int Count
		{
			get { return _weapons.Count; }
		}

		public bool AutoFire { get; set; }

		public ReadOnlyCollection<WeaponBase> OperationalWeapons { get; private set; }


		public WeaponManager()
			: base(true)
		{
			UpdateBucket = -2;
			FixedUpdateBucket = -2;
			OperationalWeapons = _operationalWeapons.AsReadOnly();
		}


		public void OnWeaponAdded(WeaponBase weapon)
		{
			if (weapon == null)
				throw new ArgumentNullException("weapon");

			if (weapon.Ship != Ship)
				throw new InvalidOperationException("The specified weapon does not belong to this manager's ship.");

			if (_weapons.Contains(weapon))
				throw new InvalidOperationException("The specified weapon is already managed by this manager.");

			_weapons.Add(weapon);
			if (weapon.IsOperational)
				_operationalWeapons.Add(weapon);

			weapon.BecameOperational += OnWeaponBecameOperational;
			weapon.BecameNonOperational += OnWeaponBecameNonOperational;
		}

		public void OnWeaponRemoved(WeaponBase weapon)
		{
			if (weapon == null)
				throw new ArgumentNullException("weapon");

			if (!_weapons.Contains(weapon))
				throw new InvalidOperationException("The specified weapon is not managed by this manager.");

			weapon.BecameNonOperational -= OnWeaponBecameNonOperational;
			weapon.BecameOperational -= OnWeaponBecameOperational;
			if (weapon.IsOperational)
				_operationalWeapons.Remove(weapon);

			_weapons.Remove(weapon);
		}

		#region IEnumerable Members

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion


		#region IEnumerable<TWeapon> Members

		public IEnumerator<WeaponBase> GetEnumerator()
		{
			return _weapons.GetEnumerator();
		}

		#endregion


		public void DrawDebugTargetLines()
		{
			App.Renderer.SetToMaterial(null);
			foreach (var weapon in _operationalWeapons)
				weapon.DrawDebugTargetLine();
		}

		public void DrawDebugFiringRanges()
		{
			App.Renderer.SetToMaterial(null);
			foreach (var weapon in _operationalWeapons)
				weapon.DrawDebugFiringRange();
		}


		protected override void Update(SceneRoot root)
		{
			if (GameRoot.Clock.Paused)
				return;

			if (IsOwned)
			{
				// On owner clients, only search for a maximum number of targets to acquire in a single frame.
				// Prevents lag for clients with tons of bullets and parts on-screen in combat.
				int maxIters = Math.Min(Ship.Rules.MaxTargetAcquisitionsPerFrame, _operationalWeapons.Count);
				for (int i = 0; i < maxIters; ++i)
				{
					int index;
					lock (App.Rand)
						index = App.Rand.Int32(0, _operationalWeapons.Count - 1 - i);
					_operationalWeapons[index].AcquireTarget();
					WeaponBase weap = _operationalWeapons[index];
					_operationalWeapons[index] = _operationalWeapons[_operationalWeapons.Count - 1 - i];
					_operationalWeapons[_operationalWeapons.Count - 1 - i] = weap;
				}
			}

			// Adjust the aim of our weapons.
			for (int i = 0; i < _operationalWeapons.Count; ++i)
				_operationalWeapons[i].AdjustAim();
		}

		protected override void FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root)
		{
			if (!IsOwned)
				return;

			// Fire off eligible weapons.
			for (int i = 0; i < _operationalWeapons.Count; ++i)
				_operationalWeapons[i].Fire(fixedUpdater);
		}

		#region ISynchronizable Members

		protected override void WriteState(BinaryWriter writer)
		{
			foreach (var weapon in _weapons)
				weapon.WriteState(writer);
		}

		protected override void ReadState(BinaryReader reader)
		{
			foreach (var weapon in _weapons)
				weapon.ReadState(reader);
		}

		#endregion


		private void OnWeaponBecameOperational(object sender, EventArgs e)
		{
			_operationalWeapons.Add((WeaponBase)sender);
		}

		private void OnWeaponBecameNonOperational(object sender, EventArgs e)
		{
			_operationalWeapons.Remove((WeaponBase)sender);
		}
	}
}
