/*
 * Settings for plain ammo storage. They add an indicator cap to the base storage settings and
 * create an AmmoStorage component.
 */
using System;
using System.Collections.Generic;
using Halfling.Serialization;

namespace ZennoVik.Ships.Parts.Ammo
{
	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "AmmoStorage")]
	class AmmoStorageRules : BaseAmmoStorageRules
	{
		/// <summary>
		/// Yields the base component types first, then AmmoStorage.
		/// </summary>
		public override IEnumerable<Type> ComponentTypes
		{
			get
			{
				foreach (var type in base.ComponentTypes)
					yield return type;

				yield return typeof(AmmoStorage);
			}
		}

		/// <summary>
		/// Max ammo displayed on indicator.
		/// </summary>
		[SerialAttribute(Optional = true)]
		public int MaxIndicatorAmmo;

		public override PartComponent CreateComponent(Part part)
		{
			return new AmmoStorage(part, this);
		}
	}
}
