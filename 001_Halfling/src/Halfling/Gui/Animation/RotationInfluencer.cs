using System;
using Halfling.Geometry;
using Halfling.Gui.Components.Animation;
using Halfling.Timing;

namespace Halfling.Gui.Animation
{
    /// <summary>
    /// Defines a <see cref="Angle"/> to add to a widget's rotation using its <see cref="Widget.RenderSettings">RenderSettings</see>.
    /// </summary>
    /// <seealso cref="Halfling.Gui.Components.Animation.IInfluencer" />
    public partial class RotationInfluencer
        : IInfluencer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RotationInfluencer"/> class.
        /// </summary>
        /// <param name="rotation">The rotation.</param>
        /// <param name="weightFunc">The weighting function.</param>
        /// <param name="forceWidgetRendering">true to force the widget to be rendered; otherwise, false.</param>
        public RotationInfluencer(Angle rotation, InfluencerWeightFunc weightFunc, bool forceWidgetRendering = false)
        {
            if (weightFunc == null)
                throw new ArgumentNullException("weightFunc");

            Rotation = rotation;
            _weightFunc = weightFunc;
            ForceWidgetRendering = forceWidgetRendering;
        }

        #region IInfluencer Members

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
                values.AddValue(AnimProps.Rotation, (float)Rotation, weight.Value);

                return true;
            }

            return false;
        }

        #endregion

        #region TweeningUtil Methods

        /// <summary>
        /// Creates an influencer that will tween from an influence of <c>1</c> to an influence of <c>0</c>.
        /// </summary>
        /// <param name="rotation">The rotation.</param>
        /// <param name="duration">The duration of the tween.</param>
        /// <param name="easing">The easing function.</param>
        /// <param name="forceWidgetRendering">true to force the widget to be rendered; otherwise, false.</param>
        /// <param name="clock">The clock used to track the time to progress the tween.  If <c>null</c>, the default application clock is used.</param>
        /// <returns>
        /// A <see cref="RotationInfluencer"/>.
        /// </returns>
        public static RotationInfluencer TweenFrom(Angle rotation, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, Clock clock = null)
        {
            if (clock == null)
                clock = App.Clock;

            var startTime = clock.Time;
            var endTime = startTime + duration;

            return new RotationInfluencer(rotation, () =>
                {
                    var time = clock.Time;
                    if (time >= endTime)
                        return null;

                    if (easing != null)
                        return easing(1, 0, Mathx.InverseLerp(startTime, endTime, time));
                    return Mathx.InverseLerp(endTime, startTime, time);
                }, forceWidgetRendering);
        }

        /// <summary>
        /// Creates an influencer that will tween from an influence of <c>0</c> to an influence of <c>1</c>.
        /// </summary>
        /// <param name="rotation">The rotation.</param>
        /// <param name="duration">The duration of the tween.</param>
        /// <param name="easing">The easing function.</param>
        /// <param name="forceWidgetRendering">true to force the widget to be rendered; otherwise, false.</param>
        /// <param name="clock">The clock used to track the time to progress the tween.  If <c>null</c>, the default application clock is used.</param>
        /// <returns>
        /// A <see cref="RotationInfluencer"/>.
        /// </returns>
        public static RotationInfluencer TweenTo(Angle rotation, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, Clock clock = null)
        {
            if (clock == null)
                clock = App.Clock;

            var startTime = clock.Time;
            var endTime = startTime + duration;

            return new RotationInfluencer(rotation, () =>
                {
                    var time = clock.Time;
                    if (time >= endTime)
                        return null;

                    if (easing != null)
                        return easing(0, 1, Mathx.InverseLerp(startTime, endTime, time));
                    return Mathx.InverseLerp(startTime, endTime, time);
                }, forceWidgetRendering);
        }
        #endregion
    }
}
