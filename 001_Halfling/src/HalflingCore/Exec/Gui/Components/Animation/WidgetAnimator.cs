using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Halfling.Gui.Animation;
using Halfling.Pooling;

namespace Halfling.Gui.Components.Animation;

/// <summary>
/// A widget component that animates the properties of a widget using animation influencers.
/// </summary>
[Serialization.ReflectiveSerialization(Explicit = true)]
public class WidgetAnimator : WidgetComponent
{
    private bool _needsAnimate;
    private readonly List<InfluencerInfo> _activeInfluencers;
    private readonly AnimatorPropertyValues _propertyValues;

    /// <summary>
    /// Gets whether this animator has any active influencers.
    /// </summary>
    public bool HasActiveInfluencers => _activeInfluencers.Count > 0;

    /// <summary>
    /// Initializes a new instance of the <see cref="WidgetAnimator"/> class.
    /// </summary>
    public WidgetAnimator()
    {
        _activeInfluencers = new List<InfluencerInfo>();
        _propertyValues = new AnimatorPropertyValues(this);
        SelfActivated += OnSelfActivated;
        SelfDeactivated += OnSelfDeactivated;
    }

    /// <summary>
    /// Adds a new active influencer to this animator.
    /// </summary>
    /// <param name="influencer">The influencer to add.</param>
    public Task AddActiveInfluencer(IAnimInfluencer influencer)
    {
        if (influencer == null) throw new ArgumentNullException(nameof(influencer));
        var infoStruct = new InfluencerInfo(influencer);
        _activeInfluencers.Add(infoStruct);
        if (_activeInfluencers.Count == 1 && Widget != null && Widget.IsRenderingActive && SelfActive)
            ActivateAnimation();
        return infoStruct.CompletionSource.Task;
    }

    /// <summary>
    /// Removes an active influencer from this animator.
    /// </summary>
    /// <param name="influencer">The influencer to remove.</param>
    /// <returns><c>true</c> if the influencer was found and removed; otherwise <c>false</c>.</returns>
    public bool RemoveActiveInfluencer(IAnimInfluencer influencer)
    {
        if (influencer == null) throw new ArgumentNullException(nameof(influencer));
        int idx = _activeInfluencers.FindIndex(ii => ii.Influencer == influencer);
        if (idx >= 0)
        {
            InfluencerInfo removed = _activeInfluencers[idx];
            _activeInfluencers.RemoveAt(idx);
            if (_activeInfluencers.Count == 0 && Widget != null && Widget.IsRenderingActive && SelfActive)
                DeactivateAnimation();
            removed.CompletionSource.TrySetResult(null);
            return true;
        }

        return false;
    }

    #region Creating animations

    /// <summary>
    /// Adds a tween influencer to this animator that tweens the offset from the given starting offset.
    /// </summary>
    /// <param name="offset">The offset to start from.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="easing">The easing function to use.</param>
    /// <param name="forceWidgetRendering">Whether the widget should be forced to render while this animation is active.</param>
    /// <param name="mask">Which axis to animate.</param>
    /// <param name="clock">The clock to use.</param>
    public Task TweenOffsetFrom(Geometry.Vector2D offset, Timing.Time duration, EasingFunc easing = null,
        bool forceWidgetRendering = false, DimensionMask mask = DimensionMask.All, Timing.Clock clock = default)
    {
        return AddActiveInfluencer(OffsetInfluencer.TweenFrom(offset, duration, easing, forceWidgetRendering, mask, clock));
    }

    /// <summary>
    /// Adds a tween influencer to this animator that tweens the offset to the given target offset.
    /// </summary>
    /// <param name="offset">The offset to end at.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="easing">The easing function to use.</param>
    /// <param name="forceWidgetRendering">Whether the widget should be forced to render while this animation is active.</param>
    /// <param name="mask">Which axis to animate.</param>
    /// <param name="clock">The clock to use.</param>
    public Task TweenOffsetTo(Geometry.Vector2D offset, Timing.Time duration, EasingFunc easing = null,
        bool forceWidgetRendering = false, DimensionMask mask = DimensionMask.All, Timing.Clock clock = default)
    {
        return AddActiveInfluencer(OffsetInfluencer.TweenTo(offset, duration, easing, forceWidgetRendering, mask, clock));
    }

    /// <summary>
    /// Adds a tween influencer to this animator that tweens the scale from the given starting scale.
    /// </summary>
    /// <param name="scale">The scale to start from.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="easing">The easing function to use.</param>
    /// <param name="forceWidgetRendering">Whether the widget should be forced to render while this animation is active.</param>
    /// <param name="mask">Which axis to animate.</param>
    /// <param name="clock">The clock to use.</param>
    public Task TweenScaleFrom(Geometry.Vector2D scale, Timing.Time duration, EasingFunc easing = null,
        bool forceWidgetRendering = false, DimensionMask mask = DimensionMask.All, Timing.Clock clock = default)
    {
        return AddActiveInfluencer(ScaleInfluencer.TweenFrom(scale, duration, easing, forceWidgetRendering, mask, clock));
    }

    /// <summary>
    /// Adds a tween influencer to this animator that tweens the scale to the given target scale.
    /// </summary>
    /// <param name="scale">The scale to end at.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="easing">The easing function to use.</param>
    /// <param name="forceWidgetRendering">Whether the widget should be forced to render while this animation is active.</param>
    /// <param name="mask">Which axis to animate.</param>
    /// <param name="clock">The clock to use.</param>
    public Task TweenScaleTo(Geometry.Vector2D scale, Timing.Time duration, EasingFunc easing = null,
        bool forceWidgetRendering = false, DimensionMask mask = DimensionMask.All, Timing.Clock clock = default)
    {
        return AddActiveInfluencer(ScaleInfluencer.TweenTo(scale, duration, easing, forceWidgetRendering, mask, clock));
    }

    /// <summary>
    /// Adds a tween influencer to this animator that tweens the rotation from the given starting rotation.
    /// </summary>
    /// <param name="rotation">The angle to start from.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="easing">The easing function to use.</param>
    /// <param name="forceWidgetRendering">Whether the widget should be forced to render while this animation is active.</param>
    /// <param name="clock">The clock to use.</param>
    public Task TweenRotationFrom(Geometry.Angle rotation, Timing.Time duration, EasingFunc easing = null,
        bool forceWidgetRendering = false, Timing.Clock clock = default)
    {
        return AddActiveInfluencer(RotationInfluencer.TweenFrom(rotation, duration, easing, forceWidgetRendering, clock));
    }

    /// <summary>
    /// Adds a tween influencer to this animator that tweens the rotation to the given target angle.
    /// </summary>
    /// <param name="rotation">The angle to end at.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="easing">The easing function to use.</param>
    /// <param name="forceWidgetRendering">Whether the widget should be forced to render while this animation is active.</param>
    /// <param name="clock">The clock to use.</param>
    public Task TweenRotationTo(Geometry.Angle rotation, Timing.Time duration, EasingFunc easing = null,
        bool forceWidgetRendering = false, Timing.Clock clock = default)
    {
        return AddActiveInfluencer(RotationInfluencer.TweenTo(rotation, duration, easing, forceWidgetRendering, clock));
    }

    /// <summary>
    /// Adds a tween influencer to this animator that tweens the color from the given starting color.
    /// </summary>
    /// <param name="color">The color to start from.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="easing">The easing function to use.</param>
    /// <param name="forceWidgetRendering">Whether the widget should be forced to render while this animation is active.</param>
    /// <param name="mask">Which channels to animate.</param>
    /// <param name="clock">The clock to use.</param>
    public Task TweenColorFrom(Halfling.Graphics.Color color, Timing.Time duration, EasingFunc easing = null,
        bool forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All, Timing.Clock clock = default)
    {
        return AddActiveInfluencer(ColorInfluencer.TweenFrom(color, duration, easing, forceWidgetRendering, mask, clock));
    }

    /// <summary>
    /// Adds a tween influencer to this animator that tweens the color to the given target color.
    /// </summary>
    /// <param name="color">The color to end at.</param>
    /// <param name="duration">The duration of the animation.</param>
    /// <param name="easing">The easing function to use.</param>
    /// <param name="forceWidgetRendering">Whether the widget should be forced to render while this animation is active.</param>
    /// <param name="mask">Which channels to animate.</param>
    /// <param name="clock">The clock to use.</param>
    public Task TweenColorTo(Halfling.Graphics.Color color, Timing.Time duration, EasingFunc easing = null,
        bool forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All, Timing.Clock clock = default)
    {
        return AddActiveInfluencer(ColorInfluencer.TweenTo(color, duration, easing, forceWidgetRendering, mask, clock));
    }

    #endregion

    protected internal override bool ShouldForceWidgetRenderingWhenInactive()
    {
        if (!SelfActive) return false;
        return _activeInfluencers.Any(ii => ii.Influencer.ForceWidgetRendering);
    }

    protected override void OnComponentAttached(Widget widget)
    {
        Widget.RenderingActivated += OnWidgetRenderingActivated;
        Widget.RenderingDeactivated += OnWidgetRenderingDeactivated;
        if (Widget.IsRenderingActive && SelfActive && _activeInfluencers.Count > 0)
            ActivateAnimation();
    }

    protected override void OnComponentDetached(Widget widget)
    {
        widget.RenderingActivated -= OnWidgetRenderingActivated;
        widget.RenderingDeactivated -= OnWidgetRenderingDeactivated;
        if (Widget.IsRenderingActive && SelfActive && _activeInfluencers.Count > 0)
            DeactivateAnimation();
    }

    private void OnWidgetRenderingActivated(object sender, EventArgs e)
    {
        if (SelfActive && _activeInfluencers.Count > 0) ActivateAnimation();
    }

    private void OnWidgetRenderingDeactivated(object sender, EventArgs e)
    {
        if (SelfActive && _activeInfluencers.Count > 0) DeactivateAnimation();
    }

    private void OnSelfActivated(object sender, EventArgs e)
    {
        if (Widget != null && Widget.IsRenderingActive && _activeInfluencers.Count > 0) ActivateAnimation();
    }

    private void OnSelfDeactivated(object sender, EventArgs e)
    {
        if (Widget != null && Widget.IsRenderingActive && _activeInfluencers.Count > 0) DeactivateAnimation();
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
        if (!_needsAnimate)
        {
            _needsAnimate = true;
            AddOneTimePreGuiDrawCallback(Animate, false, 500);
        }
    }

    private void Animate()
    {
        _needsAnimate = false;
        using (TempList<InfluencerInfo> itr = TempList<InfluencerInfo>.Alloc())
        {
            // Add all properties to the property value buffers
            for (int i = 0; i < _activeInfluencers.Count; i++)
            {
                InfluencerInfo ii = _activeInfluencers[i];
                IAnimInfluencer influencer = ii.Influencer;
                bool doRun = influencer.AddPropertyValues(_propertyValues);
                if (!doRun) itr.Add(ii);
            }

            // Finish and remove all influencers that are used up
            for (int i = 0; i < itr.Count; i++)
            {
                InfluencerInfo ii = itr[i];
                AddOneTimePreGuiDrawCallback(() => ii.CompletionSource.SetResult(null), false, 700);
                _activeInfluencers.Remove(ii);
            }
        }

        // Ok now apply all property value changes
        _propertyValues.ApplyAndReset();

        // Finally, check if we need animating anymore or we can deactivate our animation BeforeFrameDraw callback.
        if (_activeInfluencers.Count == 0 && Widget != null && Widget.IsRenderingActive && SelfActive)
            Widget.BeforeFrameDraw -= OnBeforeFrameDraw;
    }

    private class InfluencerInfo
    {
        public TaskCompletionSource<object> CompletionSource { get; }

        public IAnimInfluencer Influencer { get; }

        public InfluencerInfo(IAnimInfluencer influencer)
        {
            CompletionSource = new TaskCompletionSource<object>();
            Influencer = influencer;
        }
    }
    
    private class AnimatorPropertyValues : IAnimatorPropertyValues
    {
        private readonly Dictionary<IAnimPropertyType, (float totalValue, float totalWeight)> _curValues;
        private readonly Dictionary<IAnimPropertyType, float> _initialValues;
        private readonly List<IAnimPropertyType> _toRemove;
        private readonly WidgetAnimator _animator;

        public AnimatorPropertyValues(WidgetAnimator animator)
        {
            _curValues = new Dictionary<IAnimPropertyType, (float totalValue, float totalWeight)>();
            _initialValues = new Dictionary<IAnimPropertyType, float>();
            _toRemove = new List<IAnimPropertyType>();
            _animator = animator;
        }

        public void AddValue(IAnimPropertyType propertyType, float value, float weight)
        {
            if (!_initialValues.ContainsKey(propertyType))
                _initialValues.Add(propertyType, propertyType.GetCurrentValue(_animator.Widget));
            if (_curValues.TryGetValue(propertyType, out (float totalValue, float totalWeight) tuple))
            {
                tuple.totalValue += value * weight;
                tuple.totalWeight += weight;
                _curValues[propertyType] = tuple;
            }
            else
            {
                tuple = (totalValue: value * weight, totalWeight: weight);
                _curValues.Add(propertyType, tuple);
            }
        }

        public void ApplyAndReset()
        {
            foreach ((IAnimPropertyType propertyType, (float totalValue, float totalWeight)) in _curValues)
            {
                float valueToSet =
                    CalculateFinalValue(totalValue, totalWeight, _initialValues[propertyType]);
                propertyType.SetValue(_animator.Widget, valueToSet);
            }

            foreach ((IAnimPropertyType propertyType, float value) in _initialValues)
            {
                if (!_curValues.ContainsKey(propertyType))
                {
                    propertyType.SetValue(_animator.Widget, value);
                    _toRemove.Add(propertyType);
                }
            }

            for (int i = 0; i < _toRemove.Count; i++) _initialValues.Remove(_toRemove[i]);
            _toRemove.Clear();

            _curValues.Clear();
        }

        private static float CalculateFinalValue(float totalValue, float totalWeight, float baseValue)
        {
            if (totalWeight >= 1f) return totalValue / totalWeight;
            return totalValue + (1f - totalWeight) * baseValue;
        }
    }
}
