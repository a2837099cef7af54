/*
 * Advances an animation clock on each update and, just before its target renderer draws, copies
 * the sprite for that time into the renderer. Update only moves FrameTime forward and raises
 * Finished once when a clamped animation passes its end. The frame is chosen lazily in
 * OnBeforeDraw through GetFrame. The Target setter and the activation handlers keep the BeforeDraw
 * subscription in step, so it exists only while the component is active and has a target.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Resources;
using Halfling.Serialization;
using Halfling.Timing;

namespace Halfling.Scene.Dim2.Sprites
{
    public partial class SceneSpriteAnimator : SceneComponent
    {
        /// <summary>
        /// Raised from Update only in Clamp mode, on the single update where FrameTime crosses
        /// Duration.
        /// </summary>
        public event EventHandler<EventArgs> Finished;

        /// <summary>
        /// Rejecting null and empty arrays lets Duration, GetFrame and GetSprite index Frames
        /// without further checks.
        /// </summary>
        public ISprite[] Frames
        {
            get => p_frames;
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");

                if (value.Length == 0)
                    throw new ArgumentException("There must be at least one sprite frame.", "value");

                p_frames = value;
            }
        }

        /// <summary>
        /// Total length is the frame count times Interval, so 8 frames at 0.1 give 0.8. The setter
        /// reverses this (0.8 over 8 frames gives 0.1), so it reads Frames and needs them assigned
        /// first.
        /// </summary>
        public Time Duration
        {
            get => (Time)(Frames.Length * (float)Interval);
            set => Interval = (Time)((float)value / Frames.Length);
        }

        /// <summary>
        /// Reciprocal of Interval: an interval of 0.1 reads as 10 frames per second, and setting 10
        /// stores 0.1.
        /// </summary>
        public Single FramesPerSecond
        {
            get => (Time)1.0f / Interval;
            set => Interval = (Time)(1.0f / value);
        }

        public SceneSpriteRenderer Target
        {
            get => p_target;
            set
            {
                // The handler moves only while the component is active, so there is never more
                // than one BeforeDraw subscription. While inactive, OnComponentActivated attaches
                // it later.
                if (value != p_target)
                {
                    if (p_target != null && IsActive)
                        p_target.BeforeDraw -= OnBeforeDraw;

                    p_target = value;

                    if (p_target != null && IsActive)
                        p_target.BeforeDraw += OnBeforeDraw;
                }
            }
        }

        /// <summary>
        /// Loop and PingPong animations never report finished.
        /// </summary>
        public Boolean IsFinished => (WrapMode == AnimationWrapMode.Clamp && FrameTime > Duration);

        public Int32 UpdateBucket
        {
            get => base.UpdateBucket;
            set => base.UpdateBucket = value;
        }

        public SceneSpriteAnimator(IAnimatedSprite animatedSprite, SceneSpriteRenderer target = null)
        {
            Target = target;
            Running = true;
            SetTo(animatedSprite);
        }

        public SceneSpriteAnimator(ISprite[] frames, Time interval, AnimationWrapMode wrapMode = AnimationWrapMode.Loop, SceneSpriteRenderer target = null)
        {
            Target = target;
            Running = true;
            Frames = frames;
            Interval = interval;
            WrapMode = wrapMode;
        }

        /// <summary>
        /// The index is the whole number of frames elapsed, time times FramesPerSecond truncated.
        /// At 10 fps, time 0.35 gives 3. In Clamp mode with 8 frames, time 1.25 gives 12, which is
        /// held to 7.
        /// </summary>
        public Int32 GetFrame(Time time)
        {
            // A zero interval would make FramesPerSecond infinite, so the first frame is returned
            // instead.
            if (Interval == Time.Zero)
                return 0;

            Int32 frameIndex;
            switch (WrapMode)
            {
                case AnimationWrapMode.Loop:
                    frameIndex = Mathx.Wrap((Int32)(time * FramesPerSecond), 0, Frames.Length - 1);
                    break;

                case AnimationWrapMode.Clamp:
                    frameIndex = Mathx.Clamp((Int32)(time * FramesPerSecond), 0, Frames.Length - 1);
                    break;

                case AnimationWrapMode.PingPong:
                    frameIndex = Mathx.PingPong((Int32)(time * FramesPerSecond), 0, Frames.Length - 1);
                    break;

                default:
                    throw new NotSupportedException(string.Format("AnimationWrapMode '{0}' is not supported.", WrapMode));
            }

            // Caps the result at the last frame whatever the wrap-mode helper returned.
            return Mathx.Min(frameIndex, Frames.Length - 1);
        }

        public ISprite GetSprite(Time time)
        {
            return Frames[GetFrame(time)];
        }

        /// <summary>
        /// Throws on null before touching any state, so a rejected call leaves the animator
        /// unchanged.
        /// </summary>
        public void SetTo(IAnimatedSprite animatedSprite)
        {
            if (animatedSprite == null)
                throw new ArgumentNullException("animatedSprite");

            Frames = animatedSprite.Frames;
            Interval = animatedSprite.Interval;
            WrapMode = animatedSprite.WrapMode;
        }

        protected override void Update(SceneRoot root)
        {
            if (Running)
            {
                var originalTime = FrameTime;
                FrameTime += root.Clock.DeltaTime;

                // Comparing the old and new time makes the event fire only once. With Duration
                // 0.8, a time of 0.78 plus 0.05 gives 0.83 and fires. The next update starts above
                // 0.8 and does not fire.
                if (WrapMode == AnimationWrapMode.Clamp && originalTime <= Duration && FrameTime > Duration)
                {
                    // The target's node is detached before listeners run, so handlers see it
                    // already removed.
                    if (UnparentWhenFinished)
                        Target.Node.Parent = null;

                    Finished?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        protected override void OnComponentActivated()
        {
            if (Target != null)
                Target.BeforeDraw += OnBeforeDraw;
        }

        protected override void OnComponentDeactivated()
        {
            if (Target != null)
                Target.BeforeDraw -= OnBeforeDraw;
        }

        /// <summary>
        /// Pulling the sprite at draw time means the renderer shows the frame for the latest
        /// FrameTime, however many updates ran since the last draw.
        /// </summary>
        private void OnBeforeDraw(Object sender, DrawEventArgs e)
        {
            var sprite = GetSprite(FrameTime);
            Target.CopyFrom(sprite);
        }

        /// <summary>
        /// Builds the copy through the animated-sprite constructor, which reads this animator's
        /// frames, interval and wrap mode. The target is cloned through the shared clones map, so
        /// the copy drives the cloned renderer. Time, running state and the unparenting flag are
        /// copied afterwards.
        /// </summary>
        protected override SceneComponent GetClone(IDictionary<Object, Object> clones)
        {
            return new SceneSpriteAnimator((IAnimatedSprite)this, (SceneSpriteRenderer)Target?.Clone(clones))
            {
                FrameTime = this.FrameTime,
                Running = this.Running,
                UnparentWhenFinished = this.UnparentWhenFinished,
            };
        }
    }
}
