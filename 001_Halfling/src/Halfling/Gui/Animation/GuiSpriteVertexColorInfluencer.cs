using System;
using Halfling.Graphics;
using Halfling.Gui.Components.Animation;
using Halfling.Gui.Components.Graphics;
using Halfling.Timing;

namespace Halfling.Gui.Animation
{
    /// <summary>
    /// Defines a <see cref="Color"/> using a <see cref="GuiSprite"/>'s <see cref="GuiSprite.VertexColor"/>.
    /// </summary>
    /// <seealso cref="Halfling.Gui.Components.Animation.IInfluencer" />
    public partial class GuiSpriteVertexColorInfluencer
        : IInfluencer
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GuiSpriteVertexColorInfluencer"/> class.
        /// </summary>
        /// <param name="guiSprite">The GUI sprite.</param>
        /// <param name="color">The color.</param>
        /// <param name="weightFunc">The weighting function.</param>
        /// <param name="forceWidgetRendering">true to force the widget to be rendered; otherwise, false.</param>
        /// <param name="mask">The color channel mask.</param>
        public GuiSpriteVertexColorInfluencer(GuiSprite guiSprite, Color color, InfluencerWeightFunc weightFunc, bool forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All)
        {
            if (guiSprite == null)
                throw new ArgumentNullException("guiSprite");
            if (weightFunc == null)
                throw new ArgumentNullException("weightFunc");

            Color = color;
            _weightFunc = weightFunc;
            Mask = mask;
            ForceWidgetRendering = forceWidgetRendering;

            _redProp = new AnimProps.GuiSpriteVertexRed(guiSprite);
            _greenProp = new AnimProps.GuiSpriteVertexGreen(guiSprite);
            _blueProp = new AnimProps.GuiSpriteVertexBlue(guiSprite);
            _alphaProp = new AnimProps.GuiSpriteVertexAlpha(guiSprite);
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
                if ((Mask & ColorChannelMask.R) != 0)
                    values.AddValue(_redProp, Color.R, weight.Value);
                if ((Mask & ColorChannelMask.G) != 0)
                    values.AddValue(_greenProp, Color.G, weight.Value);
                if ((Mask & ColorChannelMask.B) != 0)
                    values.AddValue(_blueProp, Color.B, weight.Value);
                if ((Mask & ColorChannelMask.A) != 0)
                    values.AddValue(_alphaProp, Color.A, weight.Value);

                return true;
            }

            return false;
        }

        #endregion

        #region TweeningUtil Methods

        /// <summary>
        /// Creates an influencer that will tween from an influence of <c>1</c> to an influence of <c>0</c>.
        /// </summary>
        /// <param name="guiSprite">The GUI sprite the influencer will operate on.</param>
        /// <param name="color">The color of the influence.</param>
        /// <param name="duration">The duration of the tween.</param>
        /// <param name="easing">The easing function.</param>
        /// <param name="forceWidgetRendering">true to force the widget to be rendered; otherwise, false.</param>
        /// <param name="mask">The color channel mask.</param>
        /// <param name="clock">The clock used to track the time to progress the tween.  If <c>null</c>, the default application clock is used.</param>
        /// <returns>
        /// A <see cref="GuiSpriteVertexColorInfluencer"/>.
        /// </returns>
        public static GuiSpriteVertexColorInfluencer TweenFrom(GuiSprite guiSprite, Color color, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All, Clock clock = null)
        {
            if (clock == null)
                clock = App.Clock;

            var startTime = clock.Time;
            var endTime = startTime + duration;
            InfluencerWeightFunc f = () =>
            {
                var time = clock.Time;
                if (time >= endTime)
                    return null;

                if (easing != null)
                    return easing(1, 0, Mathx.InverseLerp(startTime, endTime, time));
                return Mathx.InverseLerp(endTime, startTime, time);
            };

            return new GuiSpriteVertexColorInfluencer(guiSprite, color, f, forceWidgetRendering, mask);
        }

        /// <summary>
        /// Creates an influencer that will tween from an influence of <c>0</c> to an influence of <c>1</c>.
        /// </summary>
        /// <param name="guiSprite">The GUI sprite the influencer will operate on.</param>
        /// <param name="color">The color of the influence.</param>
        /// <param name="duration">The duration of the tween.</param>
        /// <param name="easing">The easing function.</param>
        /// <param name="forceWidgetRendering">true to force the widget to be rendered; otherwise, false.</param>
        /// <param name="mask">The color channel mask.</param>
        /// <param name="clock">The clock used to track the time to progress the tween.  If <c>null</c>, the default application clock is used.</param>
        /// <returns>
        /// A <see cref="GuiSpriteVertexColorInfluencer"/>.
        /// </returns>
        public static GuiSpriteVertexColorInfluencer TweenTo(GuiSprite guiSprite, Color color, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All, Clock clock = null)
        {
            if (clock == null)
                clock = App.Clock;

            var startTime = clock.Time;
            var endTime = startTime + duration;
            InfluencerWeightFunc f = () =>
            {
                var time = clock.Time;
                if (time >= endTime)
                    return null;

                if (easing != null)
                    return easing(0, 1, Mathx.InverseLerp(startTime, endTime, time));
                return Mathx.InverseLerp(startTime, endTime, time);
            };

            return new GuiSpriteVertexColorInfluencer(guiSprite, color, f, forceWidgetRendering, mask);
        }
        #endregion

        private readonly AnimProps.GuiSpriteVertexRed _redProp;
        private readonly AnimProps.GuiSpriteVertexGreen _greenProp;
        private readonly AnimProps.GuiSpriteVertexBlue _blueProp;
        private readonly AnimProps.GuiSpriteVertexAlpha _alphaProp;
    }
}
