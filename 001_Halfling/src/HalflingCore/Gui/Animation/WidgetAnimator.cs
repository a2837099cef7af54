using Halfling.Events;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui.Animation;
using Halfling.Pooling;
using Halfling.Serialization;
using Halfling.Services;
using Halfling.Timing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Halfling.Gui.Components.Animation
{
    /// <summary>
    /// This WidgetComponent animates Widgets through IAnimInfluencers.
    /// </summary>
    [SerializeContent(Explicit = true)]
    public partial class WidgetAnimator : WidgetComponent
    {
        /// <summary>
        /// True if this WidgetAnimator has any active IAnimInfluencers.
        /// </summary>
        public bool HasActiveInfluencers
        {
            get { return _activeInfluencers.Count > 0; }
        }

        /// <summary>
        /// Initializes a new WidgetAnimator object.
        /// </summary>
        public WidgetAnimator()
        {
            _activeInfluencers = new List<InfluencerInfo>();
            _propertyValues = new AnimatorPropertyValues(this);

            SelfActivated += OnSelfActivated;
            SelfDeactivated += OnSelfDeactivated;
        }

        /// <summary>
        /// Adds the given IAnimInfluencer to this WidgetAnimator as an active influencer and returns a
        /// Task object that can be waited on for when the IAnimInfluencer has finished.
        /// </summary>
        /// <param name="influencer">The IAnimInfluencer that will animate the widget.</param>
        /// <returns>Returns a Task that completes when the given IAnimInfluencer has completed.</returns>
        public Task AddActiveInfluencer(IAnimInfluencer influencer)
        {
            if (influencer == null)
            {
                throw new ArgumentNullException("influencer");
            }

            InfluencerInfo ii = new InfluencerInfo(influencer);
            _activeInfluencers.Add(ii);

            if (_activeInfluencers.Count == 1 && Widget != null && Widget.IsRenderingActive && SelfActive)
            {
                //Just became active.
                ActivateAnimation();
            }

            return ii.CompletionSource.Task;
        }

        /// <summary>
        /// Removes the given IAnimInfluencer from this WidgetAnimator.
        /// </summary>
        /// <param name="influencer">The IAnimInfluencer to remove.</param>
        /// <returns>Returns true if the given influencer was found and removed, false otherwise.</returns>
        public bool RemoveActiveInfluencer(IAnimInfluencer influencer)
        {
            if (influencer == null)
            {
                throw new ArgumentNullException("influencer");
            }

            int index = _activeInfluencers.FindIndex(ii => ii.Influencer == influencer);
            if (index >= 0)
            {
                _activeInfluencers.RemoveAt(index);

                if (_activeInfluencers.Count == 0 && Widget != null && Widget.IsRenderingActive && SelfActive)
                {
                    //Just became inactive.
                    DeactivateAnimation();
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Adds an influencer which will tween the widget's offset from the given Vector2D value to its current offset.
        /// This can be used to create a sliding motion effect.
        /// </summary>
        /// <param name="offset">The offset to tween from.</param>
        /// <param name="duration">The duration of the tween motion.</param>
        /// <param name="forceWidgetRendering">Forces rendering of the Widget while animating.</param>
        /// <param name="easing">The easing function to use that will calculate the tween value.</param>
        /// <param name="mask">The DimensionMask describing which dimension (x, y or both) to animate.</param>
        /// <param name="clock">The Clock to use. Defaults to the WidgetManager's Clock if the Widget is attached, or the CoreServices' ApplicationClock property value if not attached to a WidgetManager.</param>
        /// <returns>Returns the async Task that can be waited on for the influencer to finish.</returns>
        public Task TweenOffsetFrom(Vector2D offset, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, DimensionMask mask = DimensionMask.All, Clock clock = null)
        {
            return AddActiveInfluencer(OffsetInfluencer.TweenFrom(offset, duration, easing, forceWidgetRendering, mask, clock));
        }

        /// <summary>
        /// Adds an influencer which will tween the widget's offset from its current offset to the given offset.
        /// This can be used to create a sliding motion effect.
        /// </summary>
        /// <param name="offset">The offset to tween to.</param>
        /// <param name="duration">The duration of the tween motion.</param>
        /// <param name="forceWidgetRendering">Forces rendering of the Widget while animating.</param>
        /// <param name="easing">The easing function to use that will calculate the tween value.</param>
        /// <param name="mask">The DimensionMask describing which dimension (x, y or both) to animate.</param>
        /// <param name="clock">The Clock to use. Defaults to the WidgetManager's Clock if the Widget is attached, or the CoreServices' ApplicationClock property value if not attached to a WidgetManager.</param>
        /// <returns>Returns the async Task that can be waited on for the influencer to finish.</returns>
        public Task TweenOffsetTo(Vector2D offset, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, DimensionMask mask = DimensionMask.All, Clock clock = null)
        {
            return AddActiveInfluencer(OffsetInfluencer.TweenTo(offset, duration, easing, forceWidgetRendering, mask, clock));
        }

        /// <summary>
        /// Adds an influencer which will tween the widget's scale from the given Vector2D value to its current scale.
        /// </summary>
        /// <param name="scale">The scale to tween from.</param>
        /// <param name="duration">The duration of the tween motion.</param>
        /// <param name="forceWidgetRendering">Forces rendering of the Widget while animating.</param>
        /// <param name="easing">The easing function to use that will calculate the tween value.</param>
        /// <param name="mask">The DimensionMask describing which dimension (x, y or both) to animate.</param>
        /// <param name="clock">The Clock to use. Defaults to the WidgetManager's Clock if the Widget is attached, or the CoreServices' ApplicationClock property value if not attached to a WidgetManager.</param>
        /// <returns>Returns the async Task that can be waited on for the influencer to finish.</returns>
        public Task TweenScaleFrom(Vector2D scale, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, DimensionMask mask = DimensionMask.All, Clock clock = null)
        {
            return AddActiveInfluencer(ScaleInfluencer.TweenFrom(scale, duration, easing, forceWidgetRendering, mask, clock));
        }

        /// <summary>
        /// Adds an influencer which will tween the widget's scale from its current scale to the given scale.
        /// </summary>
        /// <param name="scale">The scale to tween to.</param>
        /// <param name="duration">The duration of the tween motion.</param>
        /// <param name="forceWidgetRendering">Forces rendering of the Widget while animating.</param>
        /// <param name="easing">The easing function to use that will calculate the tween value.</param>
        /// <param name="mask">The DimensionMask describing which dimension (x, y or both) to animate.</param>
        /// <param name="clock">The Clock to use. Defaults to the WidgetManager's Clock if the Widget is attached, or the CoreServices' ApplicationClock property value if not attached to a WidgetManager.</param>
        /// <returns>Returns the async Task that can be waited on for the influencer to finish.</returns>
        public Task TweenScaleTo(Vector2D scale, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, DimensionMask mask = DimensionMask.All, Clock clock = null)
        {
            return AddActiveInfluencer(ScaleInfluencer.TweenTo(scale, duration, easing, forceWidgetRendering, mask, clock));
        }

        /// <summary>
        /// Adds an influencer which will tween the widget's rotation from the given Angle value to its current rotation.
        /// </summary>
        /// <param name="rotation">The rotation to tween from.</param>
        /// <param name="duration">The duration of the tween motion.</param>
        /// <param name="forceWidgetRendering">Forces rendering of the Widget while animating.</param>
        /// <param name="easing">The easing function to use that will calculate the tween value.</param>
        /// <param name="clock">The Clock to use. Defaults to the WidgetManager's Clock if the Widget is attached, or the CoreServices' ApplicationClock property value if not attached to a WidgetManager.</param>
        /// <returns>Returns the async Task that can be waited on for the influencer to finish.</returns>
        public Task TweenRotationFrom(Angle rotation, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, Clock clock = null)
        {
            return AddActiveInfluencer(RotationInfluencer.TweenFrom(rotation, duration, easing, forceWidgetRendering, clock));
        }

        /// <summary>
        /// Adds an influencer which will tween the widget's rotation from its current rotation to the given rotation.
        /// </summary>
        /// <param name="rotation">The rotation to tween to.</param>
        /// <param name="duration">The duration of the tween motion.</param>
        /// <param name="forceWidgetRendering">Forces rendering of the Widget while animating.</param>
        /// <param name="easing">The easing function to use that will calculate the tween value.</param>
        /// <param name="clock">The Clock to use. Defaults to the WidgetManager's Clock if the Widget is attached, or the CoreServices' ApplicationClock property value if not attached to a WidgetManager.</param>
        /// <returns>Returns the async Task that can be waited on for the influencer to finish.</returns>
        public Task TweenRotationTo(Angle rotation, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, Clock clock = null)
        {
            return AddActiveInfluencer(RotationInfluencer.TweenTo(rotation, duration, easing, forceWidgetRendering, clock));
        }

        /// <summary>
        /// Adds an influencer which will tween the widget's color from the given Color value to its current color.
        /// </summary>
        /// <param name="color">The color to tween from.</param>
        /// <param name="duration">The duration of the tween motion.</param>
        /// <param name="forceWidgetRendering">Forces rendering of the Widget while animating.</param>
        /// <param name="easing">The easing function to use that will calculate the tween value.</param>
        /// <param name="mask">The ColorChannelMask describing which channels (r, g, b, a or all) to animate.</param>
        /// <param name="clock">The Clock to use. Defaults to the WidgetManager's Clock if the Widget is attached, or the CoreServices' ApplicationClock property value if not attached to a WidgetManager.</param>
        /// <returns>Returns the async Task that can be waited on for the influencer to finish.</returns>
        public Task TweenColorFrom(Color color, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All, Clock clock = null)
        {
            return AddActiveInfluencer(ColorInfluencer.TweenFrom(color, duration, easing, forceWidgetRendering, mask, clock));
        }

        /// <summary>
        /// Adds an influencer which will tween the widget's color from the its current color to the given Color value.
        /// </summary>
        /// <param name="color">The color to tween to.</param>
        /// <param name="duration">The duration of the tween motion.</param>
        /// <param name="forceWidgetRendering">Forces rendering of the Widget while animating.</param>
        /// <param name="easing">The easing function to use that will calculate the tween value.</param>
        /// <param name="mask">The ColorChannelMask describing which channels (r, g, b, a or all) to animate.</param>
        /// <param name="clock">The Clock to use. Defaults to the WidgetManager's Clock if the Widget is attached, or the CoreServices' ApplicationClock property value if not attached to a WidgetManager.</param>
        /// <returns>Returns the async Task that can be waited on for the influencer to finish.</returns>
        public Task TweenColorTo(Color color, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All, Clock clock = null)
        {
            return AddActiveInfluencer(ColorInfluencer.TweenTo(color, duration, easing, forceWidgetRendering, mask, clock));
        }

        /// <summary>
        /// Overrides the WidgetComponent.ShouldForceWidgetRenderingWhenInactive function and returns true if any active IAnimInfluencer is
        /// set to force rendering of its attached Widget.
        /// </summary>
        /// <returns>Returns true if SelfActive is true and any active IAnimInfluencer is set to force rendering of its attached Widget, false
        /// otherwise.</returns>
        protected internal override bool ShouldForceWidgetRenderingWhenInactive()
        {
            if (!SelfActive) return false;

            return _activeInfluencers.Any(ii => ii.Influencer.ForceWidgetRendering);
        }

        /// <summary>
        /// Called when this WidgetComponent has been attached to the given Widget.
        /// Starts or stops animations depending on whether the Widget is rendering active or not.
        /// </summary>
        /// <param name="widget">The Widget that this WidgetComponent was just attached to.</param>
        protected override void OnComponentAttached(Widget widget)
        {
            Widget.RenderingActivated += OnWidgetRenderingActivated;
            Widget.RenderingDeactivated += OnWidgetRenderingDeactivated;

            //Check if influencers are available.
            if (Widget.IsRenderingActive && SelfActive && _activeInfluencers.Count > 0)
            {
                //Start animation.
                ActivateAnimation();
            }
        }

        /// <summary>
        /// Called when this WidgetComponent has been detached from the given Widget.
        /// Stops animation if it was running.
        /// </summary>
        /// <param name="widget">The Widget that this WidgetComponent was just detached from.</param>
        protected override void OnComponentDetached(Widget widget)
        {
            widget.RenderingActivated -= OnWidgetRenderingActivated;
            widget.RenderingDeactivated -= OnWidgetRenderingDeactivated;

            if (Widget.IsRenderingActive && SelfActive && _activeInfluencers.Count > 0)
            {
                DeactivateAnimation();
            }
        }

        private void OnWidgetRenderingActivated(object sender, EventArgs e)
        {
            if (SelfActive && _activeInfluencers.Count > 0)
            {
                ActivateAnimation();
            }
        }

        private void OnWidgetRenderingDeactivated(object sender, EventArgs e)
        {
            if (SelfActive && _activeInfluencers.Count > 0)
            {
                DeactivateAnimation();
            }
        }

        private void OnSelfActivated(object sender, EventArgs e)
        {
            if (Widget != null && Widget.IsRenderingActive && _activeInfluencers.Count > 0)
            {
                ActivateAnimation();
            }
        }

        private void OnSelfDeactivated(object sender, EventArgs e)
        {
            if (Widget != null && Widget.IsRenderingActive && _activeInfluencers.Count > 0)
            {
                DeactivateAnimation();
            }
        }

        private void ActivateAnimation()
        {
            Widget.BeforeFrameDraw += OnBeforeFrameDraw;
            SetNeedsAnimate();
        }

        private void DeactivateAnimation()
        {
            Widget.BeforeFrameDraw -= OnBeforeFrameDraw;
        }

        private void OnBeforeFrameDraw(object sender, EventArgs e)
        {
            SetNeedsAnimate();
        }

        private void SetNeedsAnimate()
        {
            if (_needsAnimate) return;
            _needsAnimate = true;

            AddOneTimePreGuiDrawCallback(Animate, false, 500);
        }

        private void Animate()
        {
            _needsAnimate = false;

            using (TempList<InfluencerInfo> toRemove = TempList<InfluencerInfo>.Alloc())
            {
                for (int i = 0; i < _activeInfluencers.Count; ++i)
                {
                    InfluencerInfo ii = _activeInfluencers[i];
                    IAnimInfluencer influencer = ii.Influencer;
                    if (influencer.AddPropertyValues(_propertyValues) == false)
                    {
                        toRemove.Add(ii);
                    }
                }

                for (int i = 0; i < toRemove.Count; ++i)
                {
                    InfluencerInfo ii = toRemove[i];
                    AddOneTimePreGuiDrawCallback(() => { ii.CompletionSource.SetResult(null); }, false, 700);
                    _activeInfluencers.Remove(ii);
                }
            }

            _propertyValues.ApplyAndReset();

            if (_activeInfluencers.Count == 0 && Widget != null && Widget.IsRenderingActive && SelfActive)
            {
                //Turn off events if no more active influencers.
                Widget.BeforeFrameDraw -= OnBeforeFrameDraw;
            }
        }

        private partial class InfluencerInfo
        {
            public InfluencerInfo(IAnimInfluencer influencer)
            {
                CompletionSource = new TaskCompletionSource<object>();
                Influencer = influencer;
            }
        }

        private partial class AnimatorPropertyValues
        {
            public AnimatorPropertyValues(WidgetAnimator animator)
            {
                _curValues = new Dictionary<IAnimPropertyType, (float, float)>();
                _initialValues = new Dictionary<IAnimPropertyType, float>();
                _toRemove = new List<IAnimPropertyType>();
                _animator = animator;
            }

            public void AddValue(IAnimPropertyType propertyType, float value, float weight)
            {
                if (!_initialValues.ContainsKey(propertyType))
                {
                    _initialValues.Add(propertyType, propertyType.GetCurrentValue(_animator.Widget));
                }

                if (_curValues.TryGetValue(propertyType, out (float totalValue, float totalWeight) t))
                {
                    t.totalValue += (value * weight);
                    t.totalWeight += weight;

                    _curValues[propertyType] = t;
                }
                else
                {
                    t.totalValue = value * weight;
                    t.totalWeight = weight;

                    _curValues.Add(propertyType, t);
                }
            }

            public void ApplyAndReset()
            {
                foreach ((IAnimPropertyType animPropType, (float totalValue, float totalWeight)) in _curValues)
                {
                    float value = CalculateFinalValue(totalValue, totalWeight, _initialValues[animPropType]);
                    animPropType.SetValue(_animator.Widget, value);
                }

                foreach ((IAnimPropertyType animPropType, float initialValue) in _initialValues)
                {
                    if (!_curValues.ContainsKey(animPropType))
                    {
                        animPropType.SetValue(_animator.Widget, initialValue);
                        _toRemove.Add(animPropType);
                    }
                }

                for (int i = 0; i < _toRemove.Count; ++i)
                {
                    _initialValues.Remove(_toRemove[i]);
                }
                _toRemove.Clear();
                _curValues.Clear();
            }

            private static float CalculateFinalValue(float totalValue, float totalWeight, float baseValue)
            {
                if (totalWeight >= 1)
                {
                    return totalValue / totalWeight;
                }

                return totalValue + (1 - totalWeight) * baseValue;
            }
        }
    }
}
