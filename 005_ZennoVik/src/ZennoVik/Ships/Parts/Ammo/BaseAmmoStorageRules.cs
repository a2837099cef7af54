using System;
using System.Collections.Generic;
using Halfling.Serialization;
using Halfling.Timing;

namespace ZennoVik.Ships.Parts.Ammo
{
	[ReflectiveSerializable(Explicit = true)]
	abstract class BaseAmmoStorageRules : PartComponentRules
	{
		public override IEnumerable<Type> ComponentTypes
		{
			get { yield return typeof(BaseAmmoStorage); }
		}

		/// <summary>
		/// Maximum amount of ammo that this unit can hold.
		/// </summary>
		[SerialAttribute]
		public int MaxAmmo;

		/// <summary>
		/// ID of the the type of this unit's ammo.
		/// </summary>
		[SerialAttribute]
		public string AmmoType;

		/// <summary>
		/// Starting amount of ammo. Default is ``0``.
		/// </summary>
		[SerialAttribute(Optional = true)]
		public int StartingAmmo;

		/// <summary>
		/// True if this unit can give ammo to crew for reloading. Defaults to ``false``.
		/// If false, crew will never remove ammo from this unit.
		/// </summary>
		[SerialAttribute(Optional = true)]
		public bool SuppliesAmmo;

		/// <summary>
		/// Delay after ammo increases before the ammo storage reports that it is ready to use.
		/// </summary>
		[SerialAttribute(Optional = true)]
		public Time DelayBeforeReadyToUse;
	}
}
