using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Serialization;
using ZennoVik.Game.Effects;

namespace ZennoVik.Ships.Parts.Ammo
{
	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "AmmoConsumer")]
	class AmmoConsumerRules : BaseAmmoStorageRules
	{
		public override IEnumerable<Type> ComponentTypes
		{
			get
			{
				foreach (var type in base.ComponentTypes)
					yield return type;

				yield return typeof(AmmoConsumer);
			}
		}

		/// <summary>
		/// How much job priority "Low" consumption gets. Defaults to ``1``.
		/// </summary>
		[SerialAttribute(Optional = true)]
		public float LowConsumeJobPriority = 1;

		/// <summary>
		/// How much job priority "High" consumption gets. Defaults to ``1``.
		/// </summary>
		[SerialAttribute(Optional = true)]
		public float HighConsumeJobPriority = 1;

		/// <summary>
		/// How much job priority "Empty" consumption gets. Defaults to ``1``.
		/// </summary>
		[SerialAttribute(Optional = true)]
		public float EmptyConsumeJobPriority = 1;

		/// <summary>
		/// Job priority for unassigning crew from this consumer.
		/// </summary>
		[SerialAttribute(Optional = true)]
		public float JobUnassignThreshold;

		/// <summary>
		/// Amount of ammo needed in the unit for PrerequisiteMet to turn on
		/// and the indicator to be hidden. Defaults to ``1``.
		/// </summary>
		[SerialAttribute(Optional = true)]
		public int PrerequisiteMetAmmo = 1;

		/// <summary>
		/// Amount of ammo in the unit at or below which PrerequisiteMet turns off
		/// and the indicator is displayed. Defaults to ``0``.
		/// </summary>
		[SerialAttribute(Optional = true)]
		public int PrerequisiteUnmetAmmo;

		/// <summary>
		/// ID of additional storage whose ammo will be accounted for when deciding
		/// whether the prerequisite is anticipated to be met.
		/// </summary>
		[SerialAttribute(Optional = true)]
		public string AdditionalStorageForJobPriority = null;

		/// <summary>
		/// The amount of ammo the AI should assume the unit uses. Defaults to ``0``.
		/// </summary>
		[SerialAttribute(Optional = true)]
		public int AnticipatedAmmoUsage;

		/// <summary>
		/// The maximum amount in storage that should be eligible to be resupplied. Defaults to ``0``.
		/// </summary>
		[SerialAttribute(Optional = true)]
		public int ResupplyThreshold;

		/// <summary>
		/// Whether this unit's ammo is required for the whole part to operate. Defaults to ``false``.
		/// </summary>
		[SerialAttribute(Optional = true)]
		public bool RequiredForWholePartOperation;

		/// <summary>
		/// Effects to play when this unit receives ammo.
		/// </summary>
		[SerialAttribute(Optional = true)]
		public MultiEffectRules ReceiveAmmoEffects;


		public override PartComponent CreateComponent(Part part)
		{
			return new AmmoConsumer(part, this);
		}
	}
}
