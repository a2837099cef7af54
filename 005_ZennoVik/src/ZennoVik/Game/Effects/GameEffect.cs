/*
 * Abstract scene component that plays one effect from shared rules and per-instance parameters.
 * Subclasses implement one-shot and continuous playback. They can call ConfigureOneShotDelay,
 * which waits on the root clock and then calls PlayOneShot again with the delay suppressed. The
 * class also measures how far the effect sits from the camera in half-screen units, and reads the
 * camera zoom, then passes either value through a lookup table.
 */
using System;
using System.Runtime.CompilerServices;
using Halfling.Geometry;
using Halfling.Performance;
using Halfling.Scene.Dim2;
using Time = Halfling.Timing.Time;

namespace ZennoVik.Game.Effects
{
    internal abstract class GameEffect : Component
    {
        public GameEffectRules Rules { get; }
        public EffectParameters Parameters { get; }

        public GameRoot Game => RootNode as GameRoot;

        public event EventHandler<EventArgs> Finished;

        protected GameEffect(GameEffectRules rules, EffectParameters parameters)
        {
            // Rules are required, but parameters may be null.
            Rules = rules ?? throw new ArgumentNullException(nameof(rules));
            Parameters = parameters;
        }

        public abstract bool PlayOneShot(bool suppressDelay = false);
        public abstract void PlayContinuous();
        public abstract void EndContinuous();

        public override string ToString()
            => GetType().Name;

        /// <summary>
        /// Returns true when a delay was scheduled, which tells the caller to stop and let the
        /// delayed call do the playing; a zero delay or suppressDelay returns false.
        /// </summary>
        protected bool ConfigureOneShotDelay(Time delay, bool suppressDelay)
        {
            if (!suppressDelay && delay > 0f)
            {
                DelayOneShot(delay);
                return true;
            }
            else
            {
                return false;
            }
        }
        private async void DelayOneShot(Time delay)
        {
            await RootNode.Clock.UntilElapsed(delay);
            // A false result from the replay means nothing started, so Finished is raised here.
            if (!PlayOneShot(suppressDelay: true))
            {
                OnFinished();
            }
        }

        protected virtual void OnFinished()
            => Finished?.Invoke(this, EventArgs.Empty);

        protected float GetViewScaledDistanceFactor(
            FloatLookupTable distToFactor,
            bool useBeamSegment = false
        ) 
        {
            Vector2D cameraLoc = this.Game.Camera.Location;
            Vector2D entityLoc = this.Node.Location;

            // For beams, the nearest point on the segment from the node along its rotation for
            // BeamLength stands in for the node position.
            if (useBeamSegment)
            {
                entityLoc = new Segment(
                        entityLoc,
                        entityLoc + (Vector2D.FromAngle((float)Node.Rotation) * Parameters.BeamLength)
                    )
                    .FindClosestPoint(cameraLoc);
            }
                        
            Vector2D dist = cameraLoc - entityLoc;
            Vector2D worldHalfScreen = Game.WorldViewRect.Size / 2f;
            Vector2D distRel = new Vector2D(
                dist.X / worldHalfScreen.X,
                dist.Y / worldHalfScreen.Y
            );

            // The larger axis ratio is used; for example, an offset of (-300, -100) with an
            // 800×600 view gives (0.75, 0.33), which becomes 0.75.
            float distRelF = Math.Max(Math.Abs(distRel.X), Math.Abs(distRel.Y));
            return distToFactor.Lookup(distRelF);
        }
        protected float GetZoomFactor(
            FloatLookupTable distToFactor
        )
        {
            // Looks up the camera's uniform scale directly, with no normalization.
            var zoom = Game.Camera.UniformScale;
            return distToFactor.Lookup(zoom);
        }
    }
}
