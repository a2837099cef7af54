using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui.Animation;
using Halfling.Pooling;
using Halfling.Serialization;
using Halfling.Timing;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Halfling.Gui.Components.Animation
{
    /// <summary>
    /// A component for animating widgets with available <see cref="IAnimInfluencer"/>
    /// instances. Multiple "active" influencers can be in play at any one time with
    /// the resulting animation being the weighted sum of the influences applied to particular
    /// <see cref="IAnimPropertyType"/> instances.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class WidgetAnimator : WidgetComponent
    {
        #region Public Properties

        /// <summary>
        /// Boolean flag indicating whether this has any <see cref="IAnimInfluencer"/> instances
        /// registered as active.
        /// </summary>
        public bool HasActiveInfluencers => _activeInfluencers.Count > 0;

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        public WidgetAnimator()
        {
            _activeInfluencers = new List<InfluencerInfo>();
            _propertyValues = new AnimatorPropertyValues(this);
            this.SelfActivated += OnSelfActivated;
            this.SelfDeactivated += OnSelfDeactivated;
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Begins animating by adding the specified <see cref="IAnimInfluencer"/> to the
        /// collection of active influencers. Multiple influencers may be active at any given
        /// time at which point each will be queried each frame for property values
        /// with all of said influencers being merged into one resulting animation.
        /// When the influencer completes it will be removed automatically from the list of
        /// active influencers and will affect the final result no more.
        /// </summary>
        /// <param name="influencer">
        /// The non-null <see cref="IAnimInfluencer"/> to activate.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that can be used to track the completion of the <paramref name="influencer"/>.
        /// </returns>
        public Task AddActiveInfluencer(IAnimInfluencer influencer)
        {
            if (influencer == null) { throw new ArgumentNullException(nameof(influencer)); }

            var ii = new InfluencerInfo(influencer);
            _activeInfluencers.Add(ii);

            if (_activeInfluencers.Count == 1 &&
                this.Widget != null &&
                this.Widget.IsRenderingActive &&
                this.SelfActive)
            {
                ActivateAnimation();
            }

            return ii.CompletionSource.Task;
        }

        /// <summary>
        /// Remove the specified influencer from the collection of active influencers.
        /// </summary>
        /// <param name="influencer">
        /// The influencer to remove
        /// </param>
        /// <returns>
        /// <c>True</c> if the influencer was removed else <c>false</c> if it wasn't
        /// found in the collection of active influencers.
        /// </returns>
        public bool RemoveActiveInfluencer(IAnimInfluencer influencer)
        {
            if (influencer == null) { throw new ArgumentNullException(nameof(influencer)); }

            var index = _activeInfluencers.FindIndex((ii) => ii.Influencer == influencer);
            if (index >= 0)
            {
                var removed = _activeInfluencers[index];
                _activeInfluencers.RemoveAt(index);

                if (_activeInfluencers.Count == 0 &&
                    this.Widget != null &&
                    this.Widget.IsRenderingActive &&
                    this.SelfActive)
                {
                    DeactivateAnimation();
                }
                removed.CompletionSource.TrySetResult(null);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Tweens the widget's offset starting at the specified offset over the specified duration
        /// using the given easing function (or a linear function if null or unspecified).
        /// </summary>
        /// <param name="offset">
        /// The offset to start the animation.
        /// </param>
        /// <param name="duration">
        /// The duration of the tween.
        /// </param>
        /// <param name="easing">
        /// The easing function to use when tweening the value. If null a linear easing function will be used.
        /// </param>
        /// <param name="forceWidgetRendering">
        /// A boolean flag indicating whether or not the influencer will force the widget to render while
        /// this animator component is active.
        /// </param>
        /// <param name="mask">
        /// An optional mask allowing the specification of which offset dimensions to tween.
        /// </param>
        /// <param name="clock">
        /// The optional <see cref="Clock"/> that the new influencer will use to process its update. If null
        /// then <see cref="Clock.Master"/> will be used.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that can be used to track the completion of the influencer.
        /// </returns>
        public Task TweenOffsetFrom(
            Vector2D offset,
            Time duration,
            EasingFunc easing = null,
            bool forceWidgetRendering = false,
            DimensionMask mask = DimensionMask.All,
            Clock clock = null)
        {
            return AddActiveInfluencer(
                OffsetInfluencer.TweenFrom(offset, duration, easing, forceWidgetRendering, mask, clock));
        }

        /// <summary>
        /// Tweens the widget's offset ending at the specified offset over the specified duration
        /// using the given easing function (or a linear function if null or unspecified).
        /// </summary>
        /// <param name="offset">
        /// The offset to end the animation.
        /// </param>
        /// <param name="duration">
        /// The duration of the tween.
        /// </param>
        /// <param name="easing">
        /// The easing function to use when tweening the value. If null a linear easing function will be used.
        /// </param>
        /// <param name="forceWidgetRendering">
        /// A boolean flag indicating whether or not the influencer will force the widget to render while
        /// this animator component is active.
        /// </param>
        /// <param name="mask">
        /// An optional mask allowing the specification of which offset dimensions to tween.
        /// </param>
        /// <param name="clock">
        /// The optional <see cref="Clock"/> that the new influencer will use to process its update. If null
        /// then <see cref="Clock.Master"/> will be used.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that can be used to track the completion of the influencer.
        /// </returns>
        public Task TweenOffsetTo(
            Vector2D offset,
            Time duration,
            EasingFunc easing = null,
            bool forceWidgetRendering = false,
            DimensionMask mask = DimensionMask.All,
            Clock clock = null)
        {
            return AddActiveInfluencer(
                OffsetInfluencer.TweenTo(offset, duration, easing, forceWidgetRendering, mask, clock));
        }

        /// <summary>
        /// Tweens the widget's scale starting at the specified scale over the specified duration
        /// using the given easing function (or a linear function if null or unspecified).
        /// </summary>
        /// <param name="scale">
        /// The scale to start the animation.
        /// </param>
        /// <param name="duration">
        /// The duration of the tween.
        /// </param>
        /// <param name="easing">
        /// The easing function to use when tweening the value. If null a linear easing function will be used.
        /// </param>
        /// <param name="forceWidgetRendering">
        /// A boolean flag indicating whether or not the influencer will force the widget to render while
        /// this animator component is active.
        /// </param>
        /// <param name="mask">
        /// An optional mask allowing the specification of which scale dimensions to tween.
        /// </param>
        /// <param name="clock">
        /// The optional <see cref="Clock"/> that the new influencer will use to process its update. If null
        /// then <see cref="Clock.Master"/> will be used.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that can be used to track the completion of the influencer.
        /// </returns>
        public Task TweenScaleFrom(
            Vector2D scale,
            Time duration,
            EasingFunc easing = null,
            bool forceWidgetRendering = false,
            DimensionMask mask = DimensionMask.All,
            Clock clock = null)
        {
            return AddActiveInfluencer(
                ScaleInfluencer.TweenFrom(scale, duration, easing, forceWidgetRendering, mask, clock));
        }

        /// <summary>
        /// Tweens the widget's scale ending at the specified scale over the specified duration
        /// using the given easing function (or a linear function if null or unspecified).
        /// </summary>
        /// <param name="scale">
        /// The scale to end the animation.
        /// </param>
        /// <param name="duration">
        /// The duration of the tween.
        /// </param>
        /// <param name="easing">
        /// The easing function to use when tweening the value. If null a linear easing function will be used.
        /// </param>
        /// <param name="forceWidgetRendering">
        /// A boolean flag indicating whether or not the influencer will force the widget to render while
        /// this animator component is active.
        /// </param>
        /// <param name="mask">
        /// An optional mask allowing the specification of which scale dimensions to tween.
        /// </param>
        /// <param name="clock">
        /// The optional <see cref="Clock"/> that the new influencer will use to process its update. If null
        /// then <see cref="Clock.Master"/> will be used.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that can be used to track the completion of the influencer.
        /// </returns>
        public Task TweenScaleTo(
            Vector2D scale,
            Time duration,
            EasingFunc easing = null,
            bool forceWidgetRendering = false,
            DimensionMask mask = DimensionMask.All,
            Clock clock = null)
        {
            return AddActiveInfluencer(
                ScaleInfluencer.TweenTo(scale, duration, easing, forceWidgetRendering, mask, clock));
        }

        /// <summary>
        /// Tweens the widget's rotation starting at the specified rotation over the specified duration
        /// using the given easing function (or a linear function if null or unspecified).
        /// </summary>
        /// <param name="rotation">
        /// The rotation to start the animation.
        /// </param>
        /// <param name="duration">
        /// The duration of the tween.
        /// </param>
        /// <param name="easing">
        /// The easing function to use when tweening the value. If null a linear easing function will be used.
        /// </param>
        /// <param name="forceWidgetRendering">
        /// A boolean flag indicating whether or not the influencer will force the widget to render while
        /// this animator component is active.
        /// </param>
        /// <param name="clock">
        /// The optional <see cref="Clock"/> that the new influencer will use to process its update. If null
        /// then <see cref="Clock.Master"/> will be used.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that can be used to track the completion of the influencer.
        /// </returns>
        public Task TweenRotationFrom(
            Angle rotation,
            Time duration,
            EasingFunc easing = null,
            bool forceWidgetRendering = false,
            Clock clock = null)
        {
            return AddActiveInfluencer(
                RotationInfluencer.TweenFrom(rotation, duration, easing, forceWidgetRendering, clock));
        }

        /// <summary>
        /// Tweens the widget's rotation ending at the specified rotation over the specified duration
        /// using the given easing function (or a linear function if null or unspecified).
        /// </summary>
        /// <param name="rotation">
        /// The rotation to end the animation.
        /// </param>
        /// <param name="duration">
        /// The duration of the tween.
        /// </param>
        /// <param name="easing">
        /// The easing function to use when tweening the value. If null a linear easing function will be used.
        /// </param>
        /// <param name="forceWidgetRendering">
        /// A boolean flag indicating whether or not the influencer will force the widget to render while
        /// this animator component is active.
        /// </param>
        /// <param name="clock">
        /// The optional <see cref="Clock"/> that the new influencer will use to process its update. If null
        /// then <see cref="Clock.Master"/> will be used.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that can be used to track the completion of the influencer.
        /// </returns>
        public Task TweenRotationTo(
            Angle rotation,
            Time duration,
            EasingFunc easing = null,
            bool forceWidgetRendering = false,
            Clock clock = null)
        {
            return AddActiveInfluencer(
                RotationInfluencer.TweenTo(rotation, duration, easing, forceWidgetRendering, clock));
        }

        /// <summary>
        /// Tweens the widget's color starting at the specified color over the specified duration
        /// using the given easing function (or a linear function if null or unspecified).
        /// </summary>
        /// <param name="color">
        /// The color to start the animation.
        /// </param>
        /// <param name="duration">
        /// The duration of the tween.
        /// </param>
        /// <param name="easing">
        /// The easing function to use when tweening the value. If null a linear easing function will be used.
        /// </param>
        /// <param name="forceWidgetRendering">
        /// A boolean flag indicating whether or not the influencer will force the widget to render while
        /// this animator component is active.
        /// </param>
        /// <param name="mask">
        /// An optional mask allowing the specification of which color channels to tween.
        /// </param>
        /// <param name="clock">
        /// The optional <see cref="Clock"/> that the new influencer will use to process its update. If null
        /// then <see cref="Clock.Master"/> will be used.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that can be used to track the completion of the influencer.
        /// </returns>
        public Task TweenColorFrom(
            Color color,
            Time duration,
            EasingFunc easing = null,
            bool forceWidgetRendering = false,
            ColorChannelMask mask = ColorChannelMask.All,
            Clock clock = null)
        {
            return AddActiveInfluencer(
                ColorInfluencer.TweenFrom(color, duration, easing, forceWidgetRendering, mask, clock));
        }

        /// <summary>
        /// Tweens the widget's color ending at the specified color over the specified duration
        /// using the given easing function (or a linear function if null or unspecified).
        /// </summary>
        /// <param name="color">
        /// The color to end the animation.
        /// </param>
        /// <param name="duration">
        /// The duration of the tween.
        /// </param>
        /// <param name="easing">
        /// The easing function to use when tweening the value. If null a linear easing function will be used.
        /// </param>
        /// <param name="forceWidgetRendering">
        /// A boolean flag indicating whether or not the influencer will force the widget to render while
        /// this animator component is active.
        /// </param>
        /// <param name="mask">
        /// An optional mask allowing the specification of which color channels to tween.
        /// </param>
        /// <param name="clock">
        /// The optional <see cref="Clock"/> that the new influencer will use to process its update. If null
        /// then <see cref="Clock.Master"/> will be used.
        /// </param>
        /// <returns>
        /// A <see cref="Task"/> that can be used to track the completion of the influencer.
        /// </returns>
        public Task TweenColorTo(
            Color color,
            Time duration,
            EasingFunc easing = null,
            bool forceWidgetRendering = false,
            ColorChannelMask mask = ColorChannelMask.All,
            Clock clock = null)
        {
            return AddActiveInfluencer(
                ColorInfluencer.TweenTo(color, duration, easing, forceWidgetRendering, mask, clock));
        }

        #endregion Public Methods

        #region Protected Members

        /// <inheritdoc/>
        protected internal override bool ShouldForceWidgetRenderingWhenInactive()
        {
            if (!this.SelfActive)
            {
                return false;
            }

            return _activeInfluencers.Any((ii) => ii.Influencer.ForceWidgetRendering);
        }

        /// <inheritdoc/>
        protected override void OnComponentAttached(Widget widget)
        {
            this.Widget.RenderingActivated += OnWidgetRenderingActivated;
            this.Widget.RenderingDeactivated += OnWidgetRenderingDeactivated;

            //This handles the case when this component is attached while the widget is
            //already active.
            if (this.Widget.IsRenderingActive && SelfActive && _activeInfluencers.Count > 0)
            {
                ActivateAnimation();
            }
        }

        /// <inheritdoc/>
        protected override void OnComponentDetached(Widget widget)
        {
            widget.RenderingActivated -= OnWidgetRenderingActivated;
            widget.RenderingDeactivated -= OnWidgetRenderingDeactivated;

            //This handles the case when this component is detached while the widget is
            //already active.
            if (this.Widget.IsRenderingActive && SelfActive && _activeInfluencers.Count > 0)
            {
                DeactivateAnimation();
            }
        }

        #endregion Protected Members

        #region Private Members

        private void OnWidgetRenderingActivated(object sender, EventArgs e)
        {
            if (this.SelfActive && _activeInfluencers.Count > 0)
            {
                ActivateAnimation();
            }
        }

        private void OnWidgetRenderingDeactivated(object sender, EventArgs e)
        {
            if (this.SelfActive && _activeInfluencers.Count > 0)
            {
                DeactivateAnimation();
            }
        }

        private void OnSelfActivated(object sender, EventArgs e)
        {
            if (this.Widget != null && this.Widget.IsRenderingActive && _activeInfluencers.Count > 0)
            {
                ActivateAnimation();
            }
        }

        private void OnSelfDeactivated(object sender, EventArgs e)
        {
            if (this.Widget != null && this.Widget.IsRenderingActive && _activeInfluencers.Count > 0)
            {
                DeactivateAnimation();
            }
        }

        private void ActivateAnimation()
        {
            this.Widget.BeforeFrameDraw += OnBeforeFrameDraw;
            SetNeedsAnimate();
        }

        private void DeactivateAnimation()
        {
            this.Widget.BeforeFrameDraw -= OnBeforeFrameDraw;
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

            //Get the influencer values
            using (var toComplete = TempList<InfluencerInfo>.Alloc())
            {
                for (var i = 0; i < _activeInfluencers.Count; ++i)
                {
                    var ii = _activeInfluencers[i];
                    var influencer = ii.Influencer;

                    if (!influencer.AddPropertyValues(_propertyValues))
                    {
                        toComplete.Add(ii);
                    }
                }

                //Clean up influencers which had their values requested, but said
                //that they were complete.
                for (var i = 0; i < toComplete.Count; ++i)
                {
                    var ii = toComplete[i];

                    AddOneTimePreGuiDrawCallback(() => ii.CompletionSource.SetResult(null), false, 700);
                    _activeInfluencers.Remove(ii);
                }
            }

            //Apply the influencer properties
            _propertyValues.ApplyAndReset();

            //Stop animating if we have no more active influencers and this
            //animation component is activated.
            if (_activeInfluencers.Count == 0 &&
                this.Widget != null &&
                this.Widget.IsRenderingActive &&
                this.SelfActive)
            {
                this.Widget.BeforeFrameDraw -= OnBeforeFrameDraw;
            }
        }

        #endregion Private Members

        #region Private Types

        private partial class InfluencerInfo
        {
            #region Constructors

            public InfluencerInfo(IAnimInfluencer influencer)
            {
                this.CompletionSource = new TaskCompletionSource<object>();
                this.Influencer = influencer;
            }

            #endregion Constructors
        }

        /// <summary>
        /// Special property value used by the widget animator.
        /// </summary>
        private partial class AnimatorPropertyValues
        {
            #region Constructors

            public AnimatorPropertyValues(WidgetAnimator animator)
            {
                _curValues = new Dictionary<IAnimPropertyType, (float value, float weight)>();
                _initialValues = new Dictionary<IAnimPropertyType, float>();
                _toRemove = new List<IAnimPropertyType>();
                _animator = animator;
            }

            #endregion Constructors

            #region Public Methods

            public void AddValue(IAnimPropertyType propertyType, float value, float weight)
            {
                if (!_initialValues.ContainsKey(propertyType))
                {
                    _initialValues.Add(propertyType, propertyType.GetCurrentValue(_animator.Widget));
                }

                if (_curValues.TryGetValue(propertyType, out var existing))
                {
                    existing.value += (value * weight);
                    existing.weight += weight;
                    _curValues[propertyType] = existing;
                    return;
                }

                existing = ((value * weight), weight);
                _curValues.Add(propertyType, existing);
            }

            public void ApplyAndReset()
            {
                foreach (var (propertyType, (totalValue, totalWeight)) in _curValues)
                {
                    //If we don't have enough weight coming in to define a full animation
                    //we need to add the looming contribution of the base value
                    var finalValue = CalculateFinalValue(totalValue, totalWeight, _initialValues[propertyType]);

                    //Apply the final result
                    propertyType.SetValue(_animator.Widget, finalValue);
                }

                foreach (var (propertyType, _initialValue) in _initialValues)
                {
                    if (!_curValues.ContainsKey(propertyType))
                    {
                        propertyType.SetValue(_animator.Widget, _initialValue);
                        _toRemove.Add(propertyType);
                    }
                }

                //Remove un-animated initial values.
                for (var i = 0; i < _toRemove.Count; ++i)
                {
                    _initialValues.Remove(_toRemove[i]);
                }
                _toRemove.Clear();
                _curValues.Clear();
            }

            #endregion Public Methods

            #region Private Methods

            private static float CalculateFinalValue(float totalValue, float totalWeight, float baseValue)
            {
                //If we don't have enough weight coming in to define a full animation
                //we need to add the looming contribution of the base value
                if (totalWeight >= 1.0f)
                {
                    return totalValue / totalWeight;
                }

                return totalValue + ((1.0f - totalWeight) * baseValue);
            }

            #endregion Private Methods
        }

        #endregion Private Types
    }
}
