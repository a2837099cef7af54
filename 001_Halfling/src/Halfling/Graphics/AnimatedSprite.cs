/*
 * Chooses which frame of a fixed, non-empty sprite array to show at a given time. Each frame lasts
 * Interval, so the whole run lasts TimeLength, which is frame count times Interval. GetFrame
 * passes the time through the Mathx helper matching WrapMode, divides by Interval, and truncates
 * to an index. GetSprite then returns the sprite at that index.
 */
using Halfling.Serialization;
using Halfling.Timing;
using System;

namespace Halfling.Graphics
{
    [SerializeContent(Explicit = true)]
    [TrackMultipleReferences]
    public partial class AnimatedSprite
    {
        [Serialize]
        public ISprite[] Frames
        {
            get { return p_frames; }
            set
            {
                if (value == null) { throw new ArgumentNullException("value"); }
                if (value.Length == 0) { throw new ArgumentException("There must be at least one sprite frame.", "value"); }
                p_frames = value;
            }
        }
        /// <summary>
        /// Setting this rescales Interval, because the length is stored only as Interval. With 8
        /// frames, a TimeLength of 2 gives an Interval of 0.25. The Frames setter rejects empty
        /// arrays, so the division never has a zero count.
        /// </summary>
        public Time TimeLength
        {
            get { return Frames.Length * (float)Interval; }
            set { Interval = value / (float)Frames.Length; }
        }
        public AnimatedSprite(ISprite[] frames, Time interval, AnimationWrapMode wrapMode = AnimationWrapMode.Loop)
        {
            if (null == frames) { throw new ArgumentNullException("frames"); }
            if (0 == frames.Length) { throw new ArgumentException("There must be at least one sprite frame.", "frames"); }
            Frames = frames;
            Interval = interval;
            WrapMode = wrapMode;
        }
        public int GetFrame(Time time)
        {
            // A zero Interval would make the division below undefined, so frame 0 is used instead.
            if (Interval == Time.Zero)
            {
                return 0;
            }
            int index;
            switch (WrapMode)
            {
                case AnimationWrapMode.Loop:
                    index = (int)(Mathx.Wrap(time, 0f, TimeLength) / Interval);
                    break;
                case AnimationWrapMode.Clamp:
                    index = (int)(Mathx.Clamp(time, 0f, TimeLength) / Interval);
                    break;
                case AnimationWrapMode.PingPong:
                    index = (int)(Mathx.PingPong(time, 0f, TimeLength) / Interval);
                    break;
                default:
                    throw new NotSupportedException(String.Format("AnimationWrapMode '{0}' is not supported.", WrapMode));
            }
            // If the mapped time equals TimeLength, the division lands one past the end. With 4
            // frames and an Interval of 0.25, a value of 1 gives index 4, which Math.Min caps at
            // 3.
            return Math.Min(index, Frames.Length - 1);
        }
        public ISprite GetSprite(Time time)
        {
            return Frames[GetFrame(time)];
        }
    }
}
