using System;

using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;

namespace Halfling.Graphics
{
    /// <summary>
    /// Represents an animated graphic.
    /// </summary>
    [TrackMultipleReferences]
    public partial class AnimatedSprite : IGenericContentDeserializable, IGenericSerializable
    {
        #region Instance

        /// <summary>
        /// Gets or sets the frames that make up the animation.
        /// </summary>
        public ISprite[] Frames
        {
            get
            {
                return this.p_frames;
            }
            set
            {
                if ( value == null ) throw new ArgumentNullException(nameof(value));
                if ( value.Length == 0 ) throw new ArgumentException("There must be at least one sprite frame.", nameof(value));

                this.p_frames = value;
            }
        }
        /// <summary>
        /// Gets or sets the total time the animation plays for. Setting the duration adjusts the interval time for each frame accordingly.
        /// </summary>
        public Time Duration
        {
            get
            {
                return this.Frames.Length * ( float )this.Interval;
            }
            set
            {
                this.Interval = value / ( float )this.Frames.Length;
            }
        }
        /// <summary>
        /// Gets or sets the frame-rate in frames per second. Setting the frame-rate adjusts the interval time between each frame accordingly.
        /// </summary>
        public float FramesPerSecond
        {
            get
            {
                return 1f / ( Time )this.Interval;
            }
            set
            {
                this.Interval = 1f / value;
            }
        }

        #region Constructors

        /// <summary>
        /// Constructs an instance that uses the specified frames and intervals.
        /// </summary>
        /// <param name="frames">The sprite frames that make up the animation.</param>
        /// <param name="interval">The time spanned by each frame.</param>
        /// <param name="wrapMode">The algorithm used to wrap and clamp frames.</param>
        /// <exception cref="ArgumentNullException"><paramref name="frames"/> is <see langword="null"/>.</exception>
        /// <exception cref="ArgumentException"><paramref name="frames"/> has a <see cref="Array.Length"/> of 0.</exception>
        public AnimatedSprite( ISprite[] frames, Time interval, AnimationWrapMode wrapMode = AnimationWrapMode.Loop )
        {
            if ( frames == null ) throw new ArgumentNullException(nameof(frames));
            if ( frames.Length == 0 ) throw new ArgumentException("There must be at least one sprite frame.", nameof(frames));

            this.Frames = frames;
            this.Interval = interval;
            this.WrapMode = wrapMode;
        }

        #endregion

        #region Frame Methods

        /// <summary>
        /// Gets the frame index at the specified time in <see cref="Frames"/>.
        /// </summary>
        /// <param name="time">The time to query in the animation.</param>
        /// <returns></returns>
        public int GetFrame( Time time )
        {
            // Can't get frame if no interval
            if ( this.Interval == Time.Zero ) return 0;
            
            // Get the frame
            int frame;
            switch ( this.WrapMode )
            {

                case AnimationWrapMode.Loop:
                    frame = ( int )( ( Time )Mathx.Wrap(time, 0f, this.Duration) / this.Interval );
                    break;
                case AnimationWrapMode.Clamp:
                    frame = ( int )( ( Time )Mathx.Clamp(time, 0f, this.Duration) / this.Interval );
                    break;
                case AnimationWrapMode.PingPong:
                    frame = ( int )( ( Time )Mathx.PingPong(time, 0f, this.Duration) / this.Interval );
                    break;

                default:
                    throw new NotSupportedException($"{nameof(AnimationWrapMode)} '{this.WrapMode}' is not supported.");

            }

            // Return frame
            return Mathx.Min(frame, this.Frames.Length - 1);
        }
        /// <summary>
        /// Gets the sprite frame at the specified time in <see cref="Frames"/>.
        /// </summary>
        /// <param name="time">The time to query in the animation.</param>
        /// <returns></returns>
        public ISprite GetSprite( Time time )
        {
            return this.Frames[this.GetFrame(time)];
        }

        #endregion

        #endregion

        #region Interface

        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            writer.WriteToPath("Frames", this.Frames);
            writer.WriteToPath("Interval", this.Interval);
            writer.WriteToPath("WrapMode", this.WrapMode);
        }

        void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker)
        {
            // Check if using an atlas frame
            if (reader.HasValueAt("AtlasSprite"))
            {
                // Load atlas sprite info
                var atlasSprite = reader.ReadFromPath<Sprite>("AtlasSprite");
                int frameCount = reader.ReadFromPath<int>("FrameCount");
                IntVector2D frameSize = reader.ReadFromPath<IntVector2D>("FrameSize");
                IntVector2D framePadding = reader.ReadOptionalFromPath("FramePadding", IntVector2D.Zero);
                IntVector2D spriteOffset = reader.ReadOptionalFromPath("FramesOffset", IntVector2D.Zero);
                int spritesPerRow = reader.ReadOptionalFromPath("FramesPerRow", int.MaxValue);
                // Load frames
                this.Frames = new ISprite[frameCount];
                for (int f = 0; f < frameCount; f++)
                {
                    // Get row, col
                    int r = f / spritesPerRow;
                    int c = f % spritesPerRow;
                    // Get frame rect
                    int x = spriteOffset.X + ((frameSize.X + framePadding.X) * c);
                    int y = spriteOffset.Y + ((frameSize.Y + framePadding.Y) * r);
                    // Construct frame
                    var spriteFrame = new Sprite(atlasSprite);
                    spriteFrame.UVRect = atlasSprite.Texture.GetUVRect(new IntRect(x, y, frameSize.X, frameSize.Y));
                    this.Frames[f] = spriteFrame;
                }
            }
            else
            {
                // Load frame list
                this.Frames = reader.ReadFromPath<ISprite[]>("Frames");
            }
            // Load interval
            if ( reader.HasValueAt("Duration") ) this.Duration = reader.ReadFromPath<Time>("Duration");
            else if ( reader.HasValueAt("FramesPerSecond") ) this.FramesPerSecond = reader.ReadFromPath<float>("FramesPerSecond");
            else this.Interval = reader.ReadFromPath<Time>("Interval");
            // Load wrap mode
            if ( reader.HasValueAt("WrapMode") ) this.WrapMode = reader.ReadFromPath<AnimationWrapMode>("WrapMode");
            else this.WrapMode = AnimationWrapMode.Loop;
        }

        #endregion
    }
}
