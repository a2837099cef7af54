/*
 * Plays configured effect sets when a Part's operational state changes. The constructor hooks only
 * the Part events whose effect sets are present, and each handler passes the shared Anchored flag
 * to PlayOneShotEffects.
 */
using System;
using System.Collections.Generic;
using Halfling.Serialization;
using ZennoVik.Game.Effects;
using ZennoVik.Ships;

namespace ZennoVik.Ships.Parts.Effects {
	/// <summary>
	/// A Ship <see cref="Part"/> component which plays multiple <see cref="Effect"/>s when the Part becomes operational
	/// and/or becomes non-operational.
	/// </summary>
	internal class PartOperationMultiEffects : ChainablePartComponent {
		#region Properties

		public PartOperationMultiEffectsRules Rules { get; }

		#endregion
		#region Constructors

		public PartOperationMultiEffects(Part part, PartOperationMultiEffectsRules rules)
			: base(part, rules) {

			Rules = rules;

			// Both effect sets are optional, so a missing set leaves its event unsubscribed and
			// its handler never runs.
			if(rules.BecameOperationalEffects != null) {
				part.BecameOperational += OnPartBecameOperational;
			}
			if(rules.BecameNonOperationalEffects != null) {
				part.BecameNonOperational += OnPartBecameNonOperational;
			}
		}

		#endregion
		#region Event Handlers

		private void OnPartBecameOperational(object sender, EventArgs e) {
			PlayOneShotEffects(Rules.BecameOperationalEffects, Rules.Anchored);
		}
		private void OnPartBecameNonOperational(object sender, EventArgs e) {
			// Skips the effects when health is zero or below or the part is inactive, so only a
			// part that still has health and is active plays them.
			if(Part.Health > 0 && Part.IsActive) {
				PlayOneShotEffects(Rules.BecameNonOperationalEffects, Rules.Anchored);
			}
		}

		#endregion
	}

	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "OperationMultiEffects")]
	internal class PartOperationMultiEffectsRules : ChainablePartComponentRules {

		[Serial(Optional = true)]
		public MultiEffectRules BecameOperationalEffects;
		[Serial(Optional = true)]
		public MultiEffectRules BecameNonOperationalEffects;
		[Serial(Optional=true)]
		public bool Anchored;

		public override IEnumerable<Type> ComponentTypes {
			get {
				yield return typeof(PartOperationMultiEffects);
			}
		}

		/// <summary>
		/// Every component built from these rules shares this one rules instance through its Rules
		/// property.
		/// </summary>
		public override PartComponent CreateComponent(Part part) {
			return new PartOperationMultiEffects(part, this);
		}

	}

}
