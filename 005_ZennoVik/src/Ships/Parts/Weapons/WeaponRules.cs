/*
 * Defines the serialized, hash-tracked settings every weapon's rules share, and rejects a loaded
 * definition that consumes ammo without naming a storage component.
 */
using System;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Timing;

namespace ZennoVik.Ships.Parts.Weapons
{
	/// <summary>
	/// Rules for weapons used by <see cref="Part"/>s.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	internal abstract class WeaponRules : ChainablePartComponentRules, IAfterReflectiveDeserialize
	{
		[Serial]
		[PortableHash]
		public Time FireInterval;
		/// <summary>
		/// Optional, so it may stay null, which the check after deserialization accepts only when
		/// AmmoUsed is 0 or less.
		/// </summary>
		[Serial(Optional = true)]
		[PortableHash]
		public string AmmoStorage;
		[Serial]
		[PortableHash]
		public int AmmoUsed;
		[Serial]
		[PortableHash]
		public float AIFirepowerRating;


		public abstract float Range
		{
			get;
		}


		public void AfterReflectiveDeserialize()
		{
			// Runs after loading, so a definition with AmmoUsed 2 and no AmmoStorage fails at load
			// time.
			if (AmmoUsed > 0 && AmmoStorage == null)
				throw new SerializeException("AmmoUsed is greater than 0, but no AmmoStorage component was specified.");
		}
	}
}
