/*
 * Plays a set of effects continuously while a part is active, or operational if the rules say so,
 * and aims and scales them from the chained component and the other part components the rules
 * list. The constructor hooks the part's events and each listed component's change events.
 * Activation builds an effect node on the main thread and deactivation ends it. Rotation and
 * effect factor are recomputed from the influences whenever one of them reports a change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Halfling.Geometry;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using ZennoVik.Game.Effects;
using ZennoVik.Ships;

namespace ZennoVik.Ships.Parts.Effects {
	/// <summary>
	/// A Ship <see cref="Part"/> component which plays multiple <see cref="Effect"/>s continuously.
	/// </summary>
	internal class PartContinuousMultiEffect : ChainablePartComponent {
		#region Fields

		/// <summary>
		/// Holds the playing node, or null when nothing plays.
		/// </summary>
		private MultiEffectNode _effectNode;

		#endregion

		#region Properties

		public PartContinuousMultiEffectRules Rules { get; }
		public ReadOnlyCollection<ChainablePartComponent> AdditionalInfluencesFrom { get; }

		#endregion

		#region Constructors

		public PartContinuousMultiEffect(Part part, PartContinuousMultiEffectRules rules)
			: base(part, rules) {

			Rules = rules;

			// This flag picks which pair of part events starts and stops the effect, and
			// OnPartActivated checks the same state again.
			if(rules.OnlyWhenOperational) {

				part.BecameOperational += OnPartActivated;
				part.BecameNonOperational += OnPartDeactivated;

			} else {

				part.Activated += OnPartActivated;
				part.Deactivated += OnPartDeactivated;

			}

			var additionalInfluencesFrom = new List<ChainablePartComponent>();

			if(Rules.AdditionalInfluencesFrom != null) {
				foreach(string key in Rules.AdditionalInfluencesFrom) {
					// Each key must name a component of this part, and the cast throws if that
					// component is not a ChainablePartComponent.
					var c = (ChainablePartComponent) part.Components[key];
					c.RotationChanged += OnAdditionalInfluenceRotationChanged;
					c.EffectFactorChanged += OnAdditionInfluenceEffectFactorChanged;
					additionalInfluencesFrom.Add(c);
				}
			}

			AdditionalInfluencesFrom = additionalInfluencesFrom.AsReadOnly();

		}

		#endregion

		#region Event Handlers

		private void OnPartActivated(object sender, EventArgs e) {
			// The state is checked again when the queued action runs, so a part switched off
			// before then gets no effect.
			Game.ExecuteOnMainThread(() => {
				if(Rules.OnlyWhenOperational ? Part.IsOperational : Part.IsActive) {
				_effectNode = new MultiEffectNode(Rules.Effects);
				_effectNode.Parent = Game;
				_effectNode.Components.Add(new EffectAnchor(this));
				_effectNode.PlayContinuous();
				}

			});
		}
		private void OnPartDeactivated(object sender, EventArgs e) {
			if(_effectNode != null) {
				_effectNode.EndContinuous();
				_effectNode = null;
			}
		}

		#endregion

		#region IComplexPartComponent Members


		protected override Direction GetRotation() {
			if(ChainedComponent != null || AdditionalInfluencesFrom.Count > 0) {
				// Each influence adds a unit vector at its rotation scaled by its factor: chained
				// at one angle with factor 1 plus an influence at a right angle with factor 1
				// yields a vector halfway between them.
				var v = ChainedComponent != null ? Vector2D.FromAngle(ChainedComponent.Rotation) * ChainedComponent.EffectFactor : Vector2D.Zero;
				foreach(var c in AdditionalInfluencesFrom) {
					v += Vector2D.FromAngle(c.Rotation) * c.EffectFactor;
				}
				if(v != Vector2D.Zero) {
					return (v.Direction + Rules.Rotation);
				}
				// If the weighted vectors cancel to zero, fall back to the chained rotation or the
				// part's rule rotation.
				return ChainedComponent != null ? ChainedComponent.Rotation + Rules.Rotation : Part.TransformRotationFromRules(Rules.Rotation);
			}
			return Part.TransformRotationFromRules(Rules.Rotation);
		}

		protected override float GetEffectFactor() {
			if(ChainedComponent != null || AdditionalInfluencesFrom.Count > 0) {
				// Additional factors are summed before taking the absolute value: chained 0.5 with
				// influences 1 and -1 gives 0.5 + 0 = 0.5.
				return (ChainedComponent != null ? Math.Abs(ChainedComponent.EffectFactor) : 0) + Math.Abs(AdditionalInfluencesFrom.Sum(c => c.EffectFactor));
			}
			return 1;
		}

		private void OnAdditionalInfluenceRotationChanged(object sender, EventArgs e) {
			InvalidateRotation();
		}

		/// <summary>
		/// A factor change reweights the vectors in GetRotation, so both values are invalidated.
		/// </summary>
		private void OnAdditionInfluenceEffectFactorChanged(object sender, EventArgs e) {
			InvalidateRotation();
			InvalidateEffectFactor();
		}

		#endregion
	}

	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "ContinuousMultiEffect")]
	internal class PartContinuousMultiEffectRules : ChainablePartComponentRules {

		[Serial]
		public MultiEffectRules Effects;
		[Serial(Optional=true)]
		public string[] AdditionalInfluencesFrom;
		[Serial(Optional=true)]
		public bool OnlyWhenOperational;

		public override IEnumerable<Type> ComponentTypes {
			get {
				yield return typeof(PartContinuousMultiEffect);
			}
		}

		public override PartComponent CreateComponent(Part part) {
			return new PartContinuousMultiEffect(part, this);
		}

	}

}
