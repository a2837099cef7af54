/*
 * Plays an arc-shaped effect that scales and tints in, can hold, then fades out, drawing quads
 * prebuilt by its rules. PlayOneShot or PlayContinuous record a start time and a fade-out start
 * time and turn rendering on; EndContinuous moves the fade-out start to now. Update clears both
 * times and calls OnFinished once the fade-out has run its length. Draw, GetFadeColor and
 * GetFadeScale read both times, so they expect a play call to have set them first.
 */
using System;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Timing;

namespace ZennoVik.Game.Effects
{
	internal class ArcShieldEffect : GameEffect
	{
		public ArcShieldEffectRules Rules { get; }

		/// <summary>
		/// A null _playingSince means the effect is idle; Update does nothing until one of the play
		/// methods sets it.
		/// </summary>
		private Time? _playingSince;
		private Time? _fadingOutSince;

		/// <summary>
		/// Fixed for the life of each instance and sent to the shader on every draw.
		/// </summary>
		private readonly float _randomWaveTimeOffset = App.Rand.Single();
		private readonly float _randomWaveUOffset = App.Rand.Single();

		public ArcShieldEffect(ArcShieldEffectRules rules, EffectParameters parameters) : base(rules, parameters)
		{
			if (rules == null)
				throw new ArgumentNullException(nameof(rules));
			Rules = rules;
			RenderBucket = rules.Bucket.ToRenderBucket();
			UpdateBucket = UpdateBuckets.Effects;
			// Nothing is drawn until a play method turns rendering on.
			RenderingEnabled = false;
		}

		public override bool PlayOneShot(bool suppressDelay = false)
		{
			// When ConfigureOneShotDelay returns true the play is deferred, and no times are
			// recorded here.
			if (ConfigureOneShotDelay(Rules.Delay, suppressDelay))
				return true;

			_playingSince = RootNode.Clock.Time;
			// Started at 10 with FadeInTime 0.2 and HoldTime 0.5, the fade-out begins at 10.7 and
			// the effect finishes at 10.7 plus FadeOutTime.
			_fadingOutSince = RootNode.Clock.Time + Rules.FadeInTime + Rules.HoldTime;
			RenderingEnabled = true;
			return true;
		}

		public override void PlayContinuous()
		{
			_playingSince = RootNode.Clock.Time;
			// Time.MaxValue keeps the fade-out from starting until EndContinuous sets a real time.
			_fadingOutSince = Time.MaxValue;
			RenderingEnabled = true;
		}

		public override void EndContinuous()
		{
			_fadingOutSince = RootNode.Clock.Time;
		}

		protected override void Update(SceneRoot root)
		{
			if (_playingSince != null)
			{
				var endTime = _fadingOutSince.Value + Rules.FadeOutTime;
				if (root.Clock.Time >= endTime)
				{
					_playingSince = null;
					_fadingOutSince = null;
					OnFinished();
				}
				else
				{
					SetNeedsReBound();
				}
			}
		}

		protected override void Draw(
			Viewport viewport,
			Camera camera,
			SceneRoot root,
			Rect viewRect)
		{
			float fadeScale = GetFadeScale();
			using (App.Graphics.PushTransform(
				Node.WorldTransform *
				Matrix.Translation(-Rules.Radius, 0) *
				Matrix.Scaling(fadeScale, fadeScale)))
			{
				App.Graphics.SetToMaterial(Rules.ArcSprite);
				App.Graphics.SetFloat(ShaderConstantIDs.RandomWaveTimeOffset, _randomWaveTimeOffset);
				App.Graphics.SetFloat(ShaderConstantIDs.RandomWaveUOffset, _randomWaveUOffset);
				App.Graphics.SetFloat(ShaderConstantIDs.PowerLevel, Parameters.Intensity);
				// A BlueprintOpacity of 1 multiplies the colour by 0, which hides the arc.
				App.Graphics.Color *= GetFadeColor() * (1 - this.Game.Overlays.BlueprintOpacity);
				App.Graphics.Draw(Rules.ArcQuads);
			}
		}

		/// <summary>
		/// After the fade-out start the blend runs from White at the fade-out start towards
		/// FadeToColor at its end. Before that it runs from FadeFromColor at the start towards
		/// White after FadeInTime.
		/// </summary>
		Color GetFadeColor()
		{
			float fadePos = (float)RootNode.Clock.Time;
			if (fadePos > _fadingOutSince.Value)
			{
				return Color.Lerp(
					Rules.FadeToColor,
					Color.White,
					Mathx.InverseLerp(
						(float)(_fadingOutSince.Value + Rules.FadeOutTime),
						(float)_fadingOutSince.Value,
						fadePos));
			}
			else
			{
				return Color.Lerp(
					Rules.FadeFromColor,
					Color.White,
					Mathx.InverseLerp(
						(float)_playingSince.Value,
						(float)(_playingSince.Value + Rules.FadeInTime),
						fadePos));
			}
		}

		/// <summary>
		/// Same timing as GetFadeColor, but it blends the scale between FadeFromScale or
		/// FadeToScale and 1.
		/// </summary>
		float GetFadeScale()
		{
			float fadePos = (float)RootNode.Clock.Time;
			if (fadePos > _fadingOutSince.Value)
			{
				return Mathx.Lerp(
					Rules.FadeToScale,
					1,
					Mathx.InverseLerp(
						(float)(_fadingOutSince.Value + Rules.FadeOutTime),
						(float)_fadingOutSince.Value,
						fadePos));
			}
			else
			{
				return Mathx.Lerp(
					Rules.FadeFromScale,
					1,
					Mathx.InverseLerp(
						(float)_playingSince.Value,
						(float)(_playingSince.Value + Rules.FadeInTime),
						fadePos));
			}
		}

		protected override Rect? GetRenderBounds(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
		{
			// A square of side 2 × Radius around the node, whatever the current fade scale.
			return Rect.CenteredOn(Node.WorldLocation, new Vector2D(Rules.Radius * 2, Rules.Radius * 2));
		}
	}
}
