/*
 * Picks which of a fixed array of sprite frames to show at a given time. Each frame lasts one
 * Interval, and WrapMode decides how a time beyond the total length maps back into it. GetSprite
 * uses GetFrame's index to pick the frame. The constructor and the Frames setter both reject null
 * or empty arrays, so Frames.Length is at least one whenever an index is taken.
 */
using System;
using System.Linq;
using Halfling.Serialization;
using Halfling.Timing;


namespace Halfling.Graphics
{
    [ReflectiveSerializable(Explicit=true)]
    [TrackMultipleReferences]
    public partial class AnimatedSprite
    {
        #region - Properties -

        #region - _Frames_ -

        [Serial]
        public ISprite[] Frames
        {
            get { return p_frames; }
            // A non-empty array is required, because TimeLength divides by Frames.Length and
            // GetFrame clamps to Frames.Length - 1.
            set
            {
                if(value == null)
                    throw new ArgumentNullException("value");
                if(value.Length == 0)
                    throw new ArgumentException("There must be at least one sprite frame.", "value");
                p_frames = value;
            }
        }

        #endregion

        #region - _TimeLength_ -

        public Time TimeLength
        {
            // For example, 4 frames with an Interval of 0.25 give a length of 1.0.
            get { return (Time)(Frames.Length*(float)Interval); }
            // Spreads the new length evenly over the frames, so 2.0 over 4 frames sets Interval to
            // 0.5.
            set { Interval = (Time)(value / (Time)Frames.Length); }
        }

        #endregion

        #endregion


        #region - Methods -

        public int GetFrame(Time time)
        {
            // A zero interval would divide by zero below, so every time then maps to the first
            // frame.
            if(Interval == Time.Zero)
                return 0;
            
            int frame;
            switch(WrapMode)
            {
                case AnimationWrapMode.Loop:
                    frame = (int)((Time)Mathx.Wrap((float)time, 0f, (float)TimeLength) / Interval);
                    break;

                case AnimationWrapMode.Clamp:
                    frame = (int)((Time)Mathx.Clamp((float)time, 0f, (float)TimeLength) / Interval);
                    break;

                case AnimationWrapMode.PingPong:
                    frame = (int)((Time)Mathx.PingPong((float)time, 0f, (float)TimeLength) / Interval);
                    break;

                default:
                    throw new NotSupportedException(String.Format("AnimationWrapMode '{0}' is not supported.", WrapMode));
            }
            // A time exactly at TimeLength gives a quotient equal to the frame count; for example,
            // 1.0 / 0.25 = 4 with 4 frames is clamped to index 3.
            return Math.Min(frame, Frames.Length - 1);
        }


        public ISprite GetSprite(Time time)
        {
            return Frames[GetFrame(time)];
        }
        #endregion


        #region - Constructors -

        #region -
        /// <summary>
        /// The frames are checked here as well as in the Frames setter, so the error names the
        /// constructor's parameter.
        /// </summary>
        public AnimatedSprite(ISprite[] frames, Time interval, AnimationWrapMode wrapMode = AnimationWrapMode.Loop)
        {
            if(frames == null)
                throw new ArgumentNullException("frames");
            if(frames.Length == 0)
                throw new ArgumentException("There must be at least one sprite frame.", "frames");

            Frames = frames;
            Interval = interval;
            WrapMode = wrapMode;
        }
        #endregion

        #endregion
    }
}
