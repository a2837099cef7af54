using System;
using static System.Math;
using System.Linq;
// Halfling.Geometry causes collisions:
using Vector2D = Halfling.Geometry.Vector2D;
using Vector3D = Halfling.Geometry.Vector3D;
using Vector4D = Halfling.Geometry.Vector4D;
using static Halfling.Mathx;
using Halfling.Serialization;
using Halfling.Timing;

namespace Halfling.Graphics
{
    [ReflectiveSerializable(Explicit = true)]
    [DeserializeOnceAndSave]
    public class AnimatedSprite : IAnimatedSprite
    {
        private ISprite[] p_frames;

        /// <summary>
        /// The frames of the animation. Cannot be <c>null</c> or empty.
        /// </summary>
        [Serial]
        public ISprite[] Frames
        {
            get
            {
                return p_frames;
            }
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                if (value.Length == 0)
                    throw new ArgumentException("There must be at least one sprite frame.", nameof(value));
                p_frames = value;
            }
        }

        /// <summary>
        /// The interval at which frames appear.
        /// </summary>
        [Serial]
        public Time Interval { get; set; }

        public Time TimeLength
        {
            get
            {
                return Frames.Length * Interval;
            }
            set
            {
                Interval = value / Frames.Length;
            }
        }

        /// <summary>
        /// The <see cref="Timing.AnimationWrapMode"/> for this animation.
        /// </summary>
        [Serial]
        public AnimationWrapMode WrapMode { get; set; }

        public AnimatedSprite(ISprite[] frames, Time interval, AnimationWrapMode wrapMode = AnimationWrapMode.Loop)
        {
            if (frames == null)
                throw new ArgumentNullException(nameof(frames));
            if (frames.Length == 0)
                throw new ArgumentException("There must be at least one sprite frame.", nameof(frames));
            Frames = frames;
            Interval = interval;
            WrapMode = wrapMode;
        }

        /// <summary>
        /// Gets the index of the frame visible at the specified <paramref name="time"/> according to the <see cref="Interval"/>, <see cref="WrapMode"/> and <see cref="Frames"/>.
        /// </summary>
        public int GetFrame(Time time)
        {
            if (Interval == Time.Zero)
            {
                return 0;
            }
            int rawResult;
            switch (WrapMode)
            {
                case AnimationWrapMode.Loop:
                    rawResult = (int)((Time)Mathx.Loop((float)time, 0f, (float)TimeLength) / Interval);
                    break;
                case AnimationWrapMode.Clamp:
                    rawResult = (int)((Time)Mathx.Clamp((float)time, 0f, (float)TimeLength) / Interval);
                    break;
                case AnimationWrapMode.PingPong:
                    rawResult = (int)((Time)Mathx.PingPong((float)time, 0f, (float)TimeLength) / Interval);
                    break;
                default:
                    throw new NotSupportedException(String.Format("AnimationWrapMode '{0}' is not supported.", WrapMode));
            }
            return Math.Min(rawResult, Frames.Length - 1);
        }

        /// <summary>
        /// Gets the <see cref="ISprite"/> visible at the specified <paramref name="time"/> according to the <see cref="Interval"/>, <see cref="WrapMode"/> and <see cref="Frames"/>.
        /// </summary>
        public ISprite GetSprite(Time time)
        {
            return Frames[GetFrame(time)];
        }
    }
}
