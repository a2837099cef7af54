/*
 * Base rules shared by weapon components: firing timing, ammo consumption and an AI firepower
 * rating, with subclasses supplying Range. After deserialization, the ammo settings are checked
 * for consistency.
 */
using System;
using System.Collections.Generic;
using Halfling.Serialization;
using Halfling.Timing;

namespace ZennoVik.Ships.Parts.Weapons
{
	[ReflectiveSerializable(Explicit = true)]
	abstract class WeaponRules : ChainablePartComponentRules, IAfterReflectiveDeserialize
	{
		[Serial] public Time FireInterval;

		[Serial(Optional = true)] public Time FireDelay;

		[Serial(Optional = true)] public string AmmoStorage;
		[Serial] public int AmmoUsed;
		[Serial(Optional = true)] public int? MinAmmoUsed;
		[Serial] public float AIFirepowerRating;

		public abstract float Range { get; }

		public virtual void AfterReflectiveDeserialize()
		{
			// A weapon that uses ammo must name a storage to draw it from; AmmoUsed of zero or
			// less needs none.
			if (AmmoUsed > 0 && AmmoStorage == null)
			{
				throw new SerializeException("AmmoUsed is greater than 0, but no ammo storage component was specified.");
			}
		}

		public override IEnumerable<Type> ComponentTypes { get { yield return typeof(Weapon); } }
	}
}
