/*
 * Raises Triggered each time the part's effect factor moves from outside into the inclusive range
 * set by the rules; leaving the range only clears the flag, so re-entering raises it again.
 */
namespace ZennoVik.Ships.Parts {
	using System;

	// Part component trigger which becomes active when its containing part's effect factor
	// lies within a specified range.

	internal class PartThresholdTrigger : ChainablePartComponent, IPartComponentTrigger {
		#region Properties

		public event EventHandler<EventArgs> Triggered;
		public PartThresholdTriggerRules Rules { get; }

		public bool IsThresholdMet {
			get { return p_isThresholdMet; }
			private set {
				// Only a change of state counts, so repeated updates while inside the range do not
				// raise the event again.
				if(value != p_isThresholdMet) {
					p_isThresholdMet = value;
					if(value) {
						Triggered?.Invoke(this, EventArgs.Empty);
					}
				}
			}
		}

		#endregion // Properties
		#region Fields

		private bool p_isThresholdMet;

		#endregion // Fields
		#region Methods
		#region Construction

		public PartThresholdTrigger(Part part, PartThresholdTriggerRules rules)
			: base(part, rules)
		{
			this.Rules = rules;

			// Sets the starting state from the current effect factor, so later changes are
			// compared against it.
			OnEffectFactorChanged();
		}

		#endregion // Construction

		protected override void OnEffectFactorChanged() {
			float effectFactor = this.EffectFactor;
			// Both bounds are inclusive: with a range of 0.5 to 1, a factor of exactly 0.5 meets
			// the threshold.
			IsThresholdMet =
				effectFactor >= Rules.MinEffectFactor &&
				effectFactor <= Rules.MaxEffectFactor;
		}

		#endregion // Methods
	}
}
