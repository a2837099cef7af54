/*
 * Serializable rules that attach a PartThresholdTrigger component to a part and pass these rules
 * to it.
 */
namespace ZennoVik.Ships.Parts {
	using System;
	using System.Collections.Generic;
	using Halfling.Serialization;

	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(
		TypeName = "ThresholdTrigger"
	)]
	internal class PartThresholdTriggerRules : ChainablePartComponentRules {
		public override IEnumerable<Type> ComponentTypes {
			get {
				yield return typeof(PartThresholdTrigger);
			}
		}

		/// <summary>
		/// Both bounds are optional, and when they are absent they default to the whole float
		/// range.
		/// </summary>
		[Serial(Optional = true)]
		public float MinEffectFactor = float.MinValue;
		[Serial(Optional = true)]
		public float MaxEffectFactor = float.MaxValue;

		public override PartComponent CreateComponent(Part part) {
			return new PartThresholdTrigger(part, this);
		}
	}
}
