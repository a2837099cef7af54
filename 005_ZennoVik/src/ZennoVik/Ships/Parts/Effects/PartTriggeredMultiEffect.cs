/*
 * Plays a configured effect set each time another component of the same Part fires its Triggered
 * event. The rules name that component, and this component subscribes to it once in its
 * constructor.
 */
using System;
using System.Collections.Generic;
using Halfling.Serialization;
using ZennoVik.Game.Effects;
using ZennoVik.Ships;

namespace ZennoVik.Ships.Parts.Effects {
	/// <summary>
	/// A Ship <see cref="Part"/> component which plays multiple <see cref="Effect"/>s when triggered.
	/// </summary>
	internal class PartTriggeredMultiEffect : ChainablePartComponent {
		#region Properties

		public PartTriggeredMultiEffectRules Rules { get; }

		#endregion
		#region Constructors

		public PartTriggeredMultiEffect(Part part, PartTriggeredMultiEffectRules rules)
			: base(part, rules) {

			Rules = rules;
			// Trigger names the source component; when it is null the chained-to component is
			// used, and the cast throws if that component is not an IPartComponentTrigger.
			var t = ((IPartComponentTrigger) part.Components[rules.Trigger ?? rules.ChainedTo]);
			t.Triggered += OnTriggered;
		}

		#endregion
		#region Event Handlers

		private void OnTriggered(object sender, EventArgs e) {
			PlayOneShotEffects(Rules.Effects, Rules.Anchored);
		}

		#endregion
	}

	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "TriggeredMultiEffect")]
	internal class PartTriggeredMultiEffectRules : ChainablePartComponentRules {

		/// <summary>
		/// This field is required, unlike the optional Trigger and Anchored fields.
		/// </summary>
		[Serial]
		public MultiEffectRules Effects;
		[Serial(Optional=true)]
		public string Trigger;
		[Serial(Optional=true)]
		public bool Anchored;

		public override IEnumerable<Type> ComponentTypes {
			get {
				yield return typeof(PartTriggeredMultiEffect);
			}
		}

		public override PartComponent CreateComponent(Part part) {
			return new PartTriggeredMultiEffect(part, this);
		}

	}

}
