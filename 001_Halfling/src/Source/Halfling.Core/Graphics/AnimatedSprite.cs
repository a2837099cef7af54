/*
 * Holds a sprite animation as an array of frames shown one after another at a fixed per-frame
 * interval, and maps a playback time to a frame index according to a wrap mode. Duration and
 * FramesPerSecond are views onto that interval, so setting either one rewrites it. When read from
 * content, the frames come either from an explicit list or from a grid cut out of one atlas
 * sprite, and the timing may be given in any of three forms.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;

using Halfling;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
            
namespace Halfling.Graphics
{
    [TrackMultipleReferences]
    public partial class AnimatedSprite : IGenericContentDeserializable, IGenericSerializable
    {
    // Properties
    public ISprite[] Frames
    {
        get => p_frames;
        set
        {
            if (value == null) throw new ArgumentNullException("value");
            if (value.Length == 0) throw new ArgumentException("There must be at least one sprite frame.", "value");

            p_frames = value;
        }
    }
    public Time Duration
    {
        get => (Frames.Length * Interval);
        // Splits the total evenly: a 2-second duration over 8 frames gives an interval of 0.25 s.
        // This depends on Frames already being set.
        set => Interval = (value / Frames.Length);
    }

    public float FramesPerSecond
    {
        get => ((Time)1.0f / Interval);
        // Setting 10 gives an interval of 0.1 s.
        set => Interval = (Time)(1.0f / value);
    }


    // Lifetime
    public AnimatedSprite(ISprite[] frames, Time interval, AnimationWrapMode wrapMode = AnimationWrapMode.Loop)
    {
        if (frames == null) throw new ArgumentNullException("frames");
        if (frames.Length == 0) throw new ArgumentException("There must be at least one sprite frame.", "frames");

        Frames = frames;
        Interval = interval;
        WrapMode = wrapMode;
    }


    // Functions/Methods
    public int GetFrame(Time time)
    {
        // A zero interval would divide by zero below, so every time maps to the first frame.
        if (Interval == Time.Zero) return 0;

        int frame;
        switch (WrapMode)
        {
        default:
            throw new NotSupportedException(string.Format("AnimationWrapMode '{0}' is not supported.", WrapMode));
        case AnimationWrapMode.Loop:
            frame = (int)(Mathx.Wrap(time, 0.0f, Duration) / Interval);
            break;
        case AnimationWrapMode.Clamp:
            frame = (int)(Mathx.Clamp(time, 0.0f, Duration) / Interval);
            break;
        case AnimationWrapMode.PingPong:
            frame = (int)(Mathx.PingPong(time, 0.0f, Duration) / Interval);
            break;
        } // End switch (WrapMode)

        // A time that reaches Duration divides to Frames.Length, one past the end. With 4 frames
        // at 0.25 s, a time of 1.0 gives 4, which is kept here at 3.
        return Mathx.Min(frame, Frames.Length - 1);
    }
    public ISprite GetSprite(Time time)
    {
        return Frames[GetFrame(time)];
    }


    // Virtual/Abstract Functions/Methods
    void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
    {
        // Writes the expanded frame list and the interval, so atlas-based content is saved in the
        // explicit Frames form, which the reader also accepts.
        writer.WriteToPath("Frames", Frames);
        writer.WriteToPath("Interval", Interval);
        writer.WriteToPath("WrapMode", WrapMode);
    }

    void IGenericContentDeserializable.ReadContentFrom(GenericSerialReader reader, ProgressTracker progressTracker)
    {
        // Sprite list
        if (reader.HasValueAt("AtlasSprite"))
        {
            var atlasSprite = reader.ReadFromPath<Sprite>("AtlasSprite");
            var frameCount = reader.ReadFromPath<int>("FrameCount");
            var frameSize = reader.ReadFromPath<IntVector2D>("FrameSize");
            var framePadding = reader.ReadOptionalFromPath<IntVector2D>("FramePadding", IntVector2D.Zero);
            var framesOffset = reader.ReadOptionalFromPath<IntVector2D>("FramesOffset", IntVector2D.Zero);
            var framesPerRow = reader.ReadOptionalFromPath<int>("FramesPerRow", int.MaxValue);
            Frames = new ISprite[frameCount];
            for (int frameI = 0; frameI < frameCount; ++frameI)
            {
                // Frames fill rows left to right, and with the default framesPerRow of
                // int.MaxValue they all sit in a single row. With 16x16 frames, padding 2, no
                // offset and 4 per row, frame 5 lands at column 1, row 1, pixel (18, 18).
                var frameY = frameI / framesPerRow;
                var frameX = frameI % framesPerRow;
                var frameRect = new IntRect(
                    framesOffset.X + ((frameSize.X + framePadding.X) * frameX),
                    framesOffset.Y + ((frameSize.Y + framePadding.Y) * frameY),
                    frameSize.X,
                    frameSize.Y
                );

                // Each frame copies the atlas sprite and only swaps its UV rectangle for the
                // cell's pixel rect.
                var newSprite = new Sprite(atlasSprite);
                newSprite.UVRect = atlasSprite.Texture.GetUVRect(frameRect);
                Frames[frameI] = newSprite;
            }
        }
        else
        {
            // Frames must be set before the timing below, because the Duration setter divides by
            // their count. For timing, Duration wins over FramesPerSecond, which wins over
            // Interval, and WrapMode falls back to Loop as in the constructor.
            Frames = reader.ReadFromPath<ISprite[]>("Frames");
        }

        // Timing
        if (reader.HasValueAt("Duration")) Duration = reader.ReadFromPath<Time>("Duration");
        else if (reader.HasValueAt("FramesPerSecond")) FramesPerSecond = reader.ReadFromPath<float>("FramesPerSecond");
        else Interval = reader.ReadFromPath<Time>("Interval");

        // Playback
        if (reader.HasValueAt("WrapMode")) WrapMode = reader.ReadFromPath<AnimationWrapMode>("WrapMode");
        else WrapMode = AnimationWrapMode.Loop;
    }

    } // End class AnimatedSprite
}
