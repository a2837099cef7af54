/*
 * Turns a color into weighted per-channel animation inputs. AddPropertyValues asks the weight
 * function for a weight on every call and, while that weight is non-null, passes the masked
 * channels of Color to the animator values. A null weight marks the influencer as finished.
 * TweenFrom and TweenTo build weight functions that ramp over a fixed span of clock time, starting
 * when they are called, and run in opposite directions.
 */
using System;
using Halfling.Gui.Components.Animation;
using Halfling.Graphics;
using Halfling.Timing;

namespace Halfling.Gui.Animation;

public partial class ColorInfluencer
{
    public ColorInfluencer(Color color, InfluencerWeightFunc weightFunc, Boolean forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All)
    {
        // The weight function decides both whether the influencer is active and how strong it is
        // on every call, so it must be present.
        if ( weightFunc is null )
            throw new ArgumentNullException(nameof(weightFunc));

        Color = color;
        _weightFunc = weightFunc;
        Mask = mask;

        ForceWidgetRendering = forceWidgetRendering;
    }

    public Boolean AddPropertyValues(IAnimatorPropertyValues values)
    {
        // Evaluated once per call and shared by every channel below, so all masked channels move
        // with the same weight. Channels left out of Mask receive nothing at all.
        Single? weight = _weightFunc();
        if ( weight.HasValue )
        {
            if ( (Mask & ColorChannelMask.R) != 0 )
                values.AddValue(AnimProps.Red, Color.R, weight!.Value);
            if ( (Mask & ColorChannelMask.G) != 0 )
                values.AddValue(AnimProps.Green, Color.G, weight!.Value);
            if ( (Mask & ColorChannelMask.B) != 0 )
                values.AddValue(AnimProps.Blue, Color.B, weight!.Value);
            if ( (Mask & ColorChannelMask.A) != 0 )
                values.AddValue(AnimProps.Alpha, Color.A, weight!.Value);

            return true;
        }
        else // The influencer is inactive, so don't pass to the Animators, so that they don't have to evaluate it.
        {
            return false;
        }
    }

    public static ColorInfluencer TweenFrom(Color color, Time duration, EasingFunc? easing = null, Boolean forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All, Clock? clock = null)
    {
        if ( clock == null )
            clock = App.Clock;

        // Start and end are fixed when the tween is created, not at first evaluation. With clock
        // time 10 and duration 2 the tween ends at 12, and once now reaches 12 the function
        // returns null. A zero duration makes it inactive on its very first call.
        Time startTime = clock.Time;
        Time endTime = startTime + duration;

        return new ColorInfluencer(color, () =>
        {
            Time now = clock.Time;

            if ( now >= endTime )
            {
                return null; // Null indicates this influencer is now inactive
            }
            else if ( easing != null )
            {
                // The easing receives the from and to values swapped relative to TweenTo's, so the
                // eased weight runs the other way.
                return easing((Single) 1.0F, (Single) 0.0F, Mathx.InverseLerp((Single) startTime, (Single) endTime, (Single) now));
            }
            else
            {
                // Start and end are passed in the reverse order from TweenTo's unused-easing path,
                // so the weight runs the other way from TweenTo's.
                return Mathx.InverseLerp((Single) endTime, (Single) startTime, (Single) now);
            }
        }, forceWidgetRendering, mask);
    }

    public static ColorInfluencer TweenTo(Color color, Time duration, EasingFunc? easing = null, Boolean forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All, Clock? clock = null)
    {
        if ( clock == null )
            clock = App.Clock;

        Time startTime = clock.Time;
        Time endTime = startTime + duration;

        return new ColorInfluencer(color, () =>
        {
            Time now = clock.Time;

            if ( now >= endTime )
            {
                return null; // Null indicates this influencer is now inactive
            }
            else if ( easing != null )
            {
                return easing((Single) 0.0F, (Single) 1.0F, Mathx.InverseLerp((Single) startTime, (Single) endTime, (Single) now));
            }
            else
            {
                return Mathx.InverseLerp((Single) startTime, (Single) endTime, (Single) now);
            }
        }, forceWidgetRendering, mask);
    }
}
