using System;
using Halfling.Geometry;
using Halfling.Gui.Components.Animation;
using Halfling.Timing;

namespace Halfling.Gui.Animation
{
    /// <summary>
    /// Defines a <see cref="Vector2D"/> to multiply a widget's scale by using its <see cref="Widget.RenderSettings">RenderSettings</see>.
    /// </summary>
    /// <seealso cref="Halfling.Gui.Animation.IAnimInfluencer" />
    public partial class ScaleInfluencer
        : IAnimInfluencer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ScaleInfluencer"/> class.
        /// </summary>
        /// <param name="scale">The scale.</param>
        /// <param name="weightFunc">The weighting function.</param>
        /// <param name="forceWidgetRendering">true to force the widget to be rendered; otherwise, false.</param>
        /// <param name="mask">The dimension mask.</param>
        public ScaleInfluencer(Vector2D scale, InfluencerWeightFunc weightFunc, bool forceWidgetRendering = false, DimensionMask mask = DimensionMask.All)
        {
            if (weightFunc == null)
                throw new ArgumentNullException("weightFunc");

            Scale = scale;
            _weightFunc = weightFunc;
            Mask = mask;
            ForceWidgetRendering = forceWidgetRendering;
        }

        #region IAnimInfluencer Members

        /// <summary>
        /// Adds the influenced property values to the
        /// <paramref name="values" />
        /// container.
        /// </summary>
        /// <param name="values">The influenced value container.</param>
        /// <returns>
        /// <c>true</c> if any values were added; otherwise, <c>false</c>.
        /// </returns>
        public bool AddPropertyValues(IAnimatorPropertyValues values)
        {
            var weight = _weightFunc();

            if (weight != null)
            {
                if ((Mask & DimensionMask.X) != 0)
                    values.AddValue(AnimProps.XScale, Scale.X, weight.Value);
                if ((Mask & DimensionMask.Y) != 0)
                    values.AddValue(AnimProps.YScale, Scale.Y, weight.Value);

                return true;
            }

            return false;
        }

        #endregion

        #region TweeningUtil Methods

        /// <summary>
        /// Creates an influencer that will tween from an influence of <c>1</c> to an influence of <c>0</c>.
        /// </summary>
        /// <param name="scale">The scale.</param>
        /// <param name="duration">The duration of the tween.</param>
        /// <param name="easing">The easing function.</param>
        /// <param name="forceWidgetRendering">true to force the widget to be rendered; otherwise, false.</param>
        /// <param name="mask">The dimension mask.</param>
        /// <param name="clock">The clock used to track the time to progress the tween.  If <c>null</c>, the default application clock is used.</param>
        /// <returns>
        /// A <see cref="ScaleInfluencer" />.
        /// </returns>
        public static ScaleInfluencer TweenFrom(Vector2D scale, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, DimensionMask mask = DimensionMask.All, Clock clock = null)
        {
            if (clock == null)
                clock = App.Clock;

            var startTime = clock.Time;
            var endTime = startTime + duration;

            return new ScaleInfluencer(scale, () =>
                {
                    var time = clock.Time;
                    if (time >= endTime)
                        return null;

                    if (easing != null)
                        return easing(1, 0, Mathx.InverseLerp(startTime, endTime, time));
                    return Mathx.InverseLerp(endTime, startTime, time);
                }, forceWidgetRendering, mask);
        }

        /// <summary>
        /// Creates an influencer that will tween from an influence of <c>0</c> to an influence of <c>1</c>.
        /// </summary>
        /// <param name="scale">The scale.</param>
        /// <param name="duration">The duration of the tween.</param>
        /// <param name="easing">The easing function.</param>
        /// <param name="forceWidgetRendering">true to force the widget to be rendered; otherwise, false.</param>
        /// <param name="mask">The dimension mask.</param>
        /// <param name="clock">The clock used to track the time to progress the tween.  If <c>null</c>, the default application clock is used.</param>
        /// <returns>
        /// A <see cref="ScaleInfluencer" />.
        /// </returns>
        public static ScaleInfluencer TweenTo(Vector2D scale, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, DimensionMask mask = DimensionMask.All, Clock clock = null)
        {
            if (clock == null)
                clock = App.Clock;

            var startTime = clock.Time;
            var endTime = startTime + duration;

            return new ScaleInfluencer(scale, () =>
                {
                    var time = clock.Time;
                    if (time >= endTime)
                        return null;

                    if (easing != null)
                        return easing(0, 1, Mathx.InverseLerp(startTime, endTime, time));
                    return Mathx.InverseLerp(startTime, endTime, time);
                }, forceWidgetRendering, mask);
        }
        #endregion
    }
}
