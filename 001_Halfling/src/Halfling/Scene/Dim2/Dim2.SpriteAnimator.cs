using System;
using Halfling.Graphics;
using Halfling.Timing;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Scene.Dim2
{
    /// <summary>
    /// A component that animates a <see cref="SpriteRenderer"/> component with an 
    /// <see cref="IAnimatedSprite"/> instance. For this to work, the animator must
    /// either be a child of, or contain, a sprite renderer component created by the 
    /// <see cref="GameEngine"/>.
    /// </summary>
    public class SpriteAnimator : Component, IAnimatedSprite
    {
        #region Events
        /// <summary>
        /// The event raised when the animator has run to completion. This event will
        /// only be raised for animators which have a <see cref="WrapMode"/> of 
        /// <see cref="AnimationWrapMode.Clamp"/> and will not be raised again until 
        /// it has been reset by setting its <see cref="FrameTime"/> property.
        /// </summary>
        public event EventHandler<EventArgs> Finished;
        #endregion

        #region Public Members
        /// <summary>
        /// Gets or sets the collection of frames to use for the animation.
        /// </summary>
        public ISprite[] Frames
        {
            get { return p_frames; }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }

                if (value.Length == 0)
                {
                    throw new ArgumentException("There must be at least one sprite frame.", nameof(value));
                }

                p_frames = value;
            }
        }

        /// <summary>
        /// Gets or sets the interval of each frame of the animation.
        /// </summary>
        public Time Interval { get; set; }

        /// <summary>
        /// Gets the total time length of the animation. This value is calculated by multiplying
        /// <see cref="Frames"/> by <see cref="Interval"/>.
        /// </summary>
        public Time TimeLength
        {
            get { return Frames.Length * Interval; }
            set { Interval = value / Frames.Length; }
        }

        /// <summary>
        /// Gets the wrap mode of the animation.
        /// </summary>
        public AnimationWrapMode WrapMode { get; set; }

        /// <summary>
        /// The <see cref="SpriteRenderer"/> being animated.
        /// </summary>
        public SpriteRenderer Target
        {
            get { return p_target; }
            set
            {
                if (value != p_target)
                {
                    if (p_target != null)
                    {
                        if (IsActive)
                        {
                            p_target.BeforeDraw -= OnBeforeDraw;
                        }
                    }

                    p_target = value;

                    if (p_target != null)
                    {
                        if (IsActive)
                        {
                            p_target.BeforeDraw += OnBeforeDraw;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets or sets the current time accumulated in the animation.
        /// </summary>
        public Time FrameTime { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether time will accumulate in the animation on
        /// every subsequent scene update. When this value is false, the time in the animation
        /// will remain static.
        /// </summary>
        public bool Running { get; set; }

        /// <summary>
        /// Gets a value indicating whether the animation has reached its conclusion.
        /// </summary>
        public bool IsFinished
        {
            get { return WrapMode == AnimationWrapMode.Clamp && FrameTime > TimeLength; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the <see cref="Target"/> sprite renderer's
        /// node will automatically be removed from its parent when the animation has come to 
        /// a <see cref="IsFinished"/> state.
        /// </summary>
        public bool UnparentWhenFinished { get; set; }
        #endregion

        #region Constructors
        public SpriteAnimator(IAnimatedSprite animatedSprite, SpriteRenderer target = null)
        {
            Target = target;
            Running = true;
            SetTo(animatedSprite);
        }

        /// <summary>
        /// Creates a new <see cref="SpriteAnimator"/> instance.
        /// </summary>
        public SpriteAnimator(ISprite[] frames, Time interval, AnimationWrapMode wrapMode = 
            AnimationWrapMode.Loop, SpriteRenderer target = null)
        {
            Target = target;
            Running = true;
            Frames = frames;
            Interval = interval;
            WrapMode = wrapMode;
        }
        #endregion

        public int GetFrame(Time time)
        {
            // short circuit the rest of the work if we have a zero time interval
            if (Interval == Time.Zero)
            {
                return 0;
            }

            int wrappedFrame;
            switch (WrapMode)
            {
                case AnimationWrapMode.Loop:
                    wrappedFrame = (int)((Time)Mathx.Loop((float)time, 0f, (float)TimeLength) / Interval);
                    break;

                case AnimationWrapMode.Clamp:
                    wrappedFrame = (int)((Time)Mathx.Clamp((float)time, 0f, (float)TimeLength) / Interval);
                    break;

                case AnimationWrapMode.PingPong:
                    wrappedFrame = (int)((Time)Mathx.PingPong((float)time, 0f, (float)TimeLength) / Interval);
                    break;

                default:
                    throw new NotSupportedException(String.Format("AnimationWrapMode '{0}' is not supported.", 
                        WrapMode));
            }

            return Math.Min(wrappedFrame, Frames.Length - 1);
        }

        public ISprite GetSprite(Time time)
        {
            return Frames[GetFrame(time)];
        }

        /// <summary>
        /// Sets the current animation to another <see cref="IAnimatedSprite"/> instance.
        /// </summary>
        public void SetTo(IAnimatedSprite animatedSprite)
        {
            if (animatedSprite == null)
            {
                throw new ArgumentNullException(nameof(animatedSprite));
            }

            Frames = animatedSprite.Frames;
            Interval = animatedSprite.Interval;
            WrapMode = animatedSprite.WrapMode;
        }

        /// <summary>
        /// <see cref="Component.Update(SceneRoot)"/>
        /// </summary>
        protected override void Update(SceneRoot root)
        {
            if (Running)
            {
                Time prevTime = FrameTime;

                FrameTime += root.Clock.DeltaTime;

                if (WrapMode == AnimationWrapMode.Clamp && prevTime <= TimeLength && FrameTime > TimeLength)
                {
                    if (UnparentWhenFinished)
                    {
                        this.Target.Node.Parent = null;
                    }

                    Finished?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// <see cref="Component.OnComponentActivated()"/>
        /// </summary>
        protected override void OnComponentActivated()
        {
            if (Target != null)
            {
                this.Target.BeforeDraw += OnBeforeDraw;
            }
        }

        /// <summary>
        /// <see cref="Component.OnComponentDeactivated()"/>
        /// </summary>
        protected override void OnComponentDeactivated()
        {
            if (Target != null)
            {
                this.Target.BeforeDraw -= OnBeforeDraw;
            }
        }

        #region Private Members
        /// <summary>
        /// Sets the frame of the target before it gets drawn.
        /// </summary>
        private void OnBeforeDraw(object sender, DrawEventArgs e)
        {
            ISprite sprite = GetSprite(FrameTime);
            Target.CopyFrom(sprite);
        }

        /// <summary>
        /// <see cref="Component.GetClone(IDictionary{object, object})"/>
        /// </summary>
        protected override Component GetClone(IDictionary<object, object> clones)
        {
            return new SpriteAnimator(this, (SpriteRenderer)Target?.Clone(clones))
            {
                // current state
                FrameTime = FrameTime,
                Running = Running,
                UnparentWhenFinished = UnparentWhenFinished
            };
        }
        #endregion

        #region Private Members
        /// <summary>
        /// Backing value the <see cref="Frames"/> property.
        /// </summary>
        private ISprite[] p_frames;

        /// <summary>
        /// Backing value for the <see cref="Target"/> property.
        /// </summary>
        private SpriteRenderer p_target;
        #endregion
    }
}
