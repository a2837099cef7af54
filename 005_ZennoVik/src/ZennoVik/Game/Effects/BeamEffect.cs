/*
 * Draws a beam sprite from the node's position along its rotation, fading it in and out over time.
 * Playing records when the beam started and when its fade-out begins. For a one-shot, fade-out
 * begins at start plus FadeInTime plus HoldTime; for continuous play it is Time.MaxValue until
 * EndContinuous sets it to the current time. Update finishes the effect once fade-out has run for
 * FadeOutTime, and otherwise requests fresh bounds each frame. Draw and GetRenderBounds both scale
 * length and thickness through the same fade helpers, and Draw also tints by the fade colour.
 */
using System;
using System.Drawing;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Scene.Dim2;
using Halfling.Timing;
using Color = Halfling.Graphics.Color;

namespace ZennoVik.Game.Effects
{
    internal class BeamEffect : GameEffect
    {
        /// <summary>
        /// Null means the beam is not playing. Both timestamps are set together by the play calls
        /// and cleared together when the effect finishes.
        /// </summary>
        private Time? _playingSince = null;
        /// <summary>
        /// Holds Time.MaxValue while a continuous beam is held.
        /// </summary>
        private Time? _fadingOutSince = null;

        public BeamEffectRules Rules { get; }

        public BeamEffect(BeamEffectRules rules, EffectParameters parameters)
            : base(rules, parameters)
        {
            Rules = rules ?? throw new ArgumentNullException(nameof(rules));
            RenderBucket = rules.Bucket.ToRenderBucket();
            UpdateBucket = UpdateBuckets.Effects;
            // The beam stays hidden until a play call sets the timestamps that drawing reads.
            RenderingEnabled = false;
        }

        public override bool PlayOneShot(bool suppressDelay = false)
        {
            if (ConfigureOneShotDelay(Rules.Delay, suppressDelay))
            {
                return true;
            }

            // For example, at time 10 with FadeInTime 0.2 and HoldTime 1, fade-out starts at 11.2,
            // and Update finishes the effect at 11.2 plus FadeOutTime.
            _playingSince = RootNode.Clock.Time;
            _fadingOutSince =
                RootNode.Clock.Time
                + Rules.FadeInTime
                + Rules.HoldTime;
            RenderingEnabled = true;
            return true;
        }
        public override void PlayContinuous()
        {
            _playingSince = RootNode.Clock.Time;
            // While this is Time.MaxValue, the fade helpers never take their fade-out branch.
            _fadingOutSince = Time.MaxValue;
            RenderingEnabled = true;
        }
        /// <summary>
        /// Starts the fade-out now, so Update finishes the effect FadeOutTime later.
        /// </summary>
        public override void EndContinuous() 
            => _fadingOutSince = RootNode.Clock.Time;

        protected override void Update(SceneRoot root)
        {
            if (_playingSince is not null)
            {
                var endTime = _fadingOutSince.Value + Rules.FadeOutTime;
                // Once the fade-out has fully elapsed, both timestamps are cleared and the effect
                // reports finished.
                if (root.Clock.Time >= endTime)
                {
                    _playingSince = null;
                    _fadingOutSince = null;
                    OnFinished();
                }
                else
                {
                    // The beam's length and thickness change while fading, so its bounds are
                    // recomputed every frame it plays.
                    SetNeedsReBound();
                }
            }
        }
        protected override void Draw(Viewport viewport, Camera camera, SceneRoot root, Rect viewRect)
        {
            var start = Node.WorldLocation;
            // The beam length is Parameters.BeamLength scaled by the current fade.
            var length = Parameters.BeamLength * GetFadeLengthScale();

            var rot = Node.WorldRotation;
            var end = start + (Vector2D.FromAngle(rot) * (length));
            // The sprite's X size serves as the beam's full thickness before fade scaling.
            var thickness = Rules.BeamSprite.Size.X * GetFadeThicknessScale();

            // The rectangle is centred on the beam's midpoint, with length along its axis and
            // thickness across it; the quad then rotates it by rot.
            Rect rect = Rect.CenteredOn(
                (start + end) / 2f,
                new Vector2D(length, thickness)
            );
            var quad = new Quad(rect, rot, Rules.BeamSprite);

            App.Graphics.SetToMaterial(Rules.BeamSprite);
            // The current tint is multiplied by the fade colour, so white leaves it unchanged.
            App.Graphics.Color *= GetFadeColor();
            // The shader receives the drawn length after fade scaling.
            App.Graphics.SetFloat(ShaderConstantIDs.Length, length);
            App.Graphics.Draw(ref quad);
        }

        /// <summary>
        /// During fade-in, the colour goes from FadeFromColor at the start to white at the end of
        /// the fade-in. After fade-out begins, the reversed InverseLerp bounds give 1 at the
        /// fade-out start and 0 at its end, so the colour moves from white to FadeToColor. For
        /// example, with fade-out at 11.2 and FadeOutTime 0.4, time 11.3 gives
        /// (11.3−11.6)/(11.2−11.6) = 0.75.
        /// </summary>
        private Color GetFadeColor()
        {
            float time = (float)RootNode.Clock.Time;
            if (time > _fadingOutSince.Value)
            {
                return Color.Lerp(
                    Rules.FadeToColor,
                    Color.White,
                    Mathx.InverseLerp(
                        (float)(_fadingOutSince.Value + Rules.FadeOutTime),
                        (float)_fadingOutSince.Value,
                        time
                    )
                );
            }
            else
            {
                return Color.Lerp(
                    Rules.FadeFromColor,
                    Color.White,
                    Mathx.InverseLerp(
                        (float)_playingSince.Value,
                        (float)(_playingSince.Value + Rules.FadeInTime),
                        time
                    )
                );
            }
        }
        /// <summary>
        /// Uses the same timing as GetFadeColor, scaling thickness between FadeFromThicknessScale
        /// or FadeToThicknessScale and 1.
        /// </summary>
        private float GetFadeThicknessScale()
        {
            float time = (float)RootNode.Clock.Time;
            if (time > _fadingOutSince.Value)
            {
                return Mathx.Lerp(
                    Rules.FadeToThicknessScale,
                    1f,
                    Mathx.InverseLerp(
                        (float)(_fadingOutSince.Value + Rules.FadeOutTime),
                        (float)_fadingOutSince.Value,
                        time
                    )
                );
            }
            else
            {
                return Mathx.Lerp(
                    Rules.FadeFromThicknessScale,
                    1f,
                    Mathx.InverseLerp(
                        (float)_playingSince.Value,
                        (float)(_playingSince.Value + Rules.FadeInTime),
                        time
                    )
                );
            }
        }
        /// <summary>
        /// Uses the same timing as GetFadeColor, scaling length between FadeFromLengthScale or
        /// FadeToLengthScale and 1.
        /// </summary>
        private float GetFadeLengthScale()
        {
            float time = (float)RootNode.Clock.Time;
            if (time > _fadingOutSince.Value)
            {
                return Mathx.Lerp(
                    Rules.FadeToLengthScale,
                    1f,
                    Mathx.InverseLerp(
                        (float)(_fadingOutSince.Value + Rules.FadeOutTime),
                        (float)_fadingOutSince.Value,
                        time
                    )
                );
            }
            else
            {
                return Mathx.Lerp(
                    Rules.FadeFromLengthScale,
                    1f,
                    Mathx.InverseLerp(
                        (float)_playingSince.Value,
                        (float)(_playingSince.Value + Rules.FadeInTime),
                        time
                    )
                );
            }
        }
        /// <summary>
        /// The bounds are the box around both beam ends, inflated by the fade-scaled thickness.
        /// They use the same length and thickness as Draw, so the two stay in step.
        /// </summary>
        protected override Rect? GetRenderBounds(
            Viewport viewport,
            Camera camera,
            SceneRoot root,
            Rect viewRect
        )
        {
            var start = Node.WorldLocation;
            var length = Parameters.BeamLength * GetFadeLengthScale();
            var end = start + Vector2D.FromAngle((float)Node.WorldRotation) * length;
            var thickness = Rules.BeamSprite.Size.X * GetFadeThicknessScale();
            return Rect.BoundPoints(start, end)
                .Inflate(thickness, thickness);
        }
    }
}
