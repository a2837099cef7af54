/*
 * Runs the base tween while a widget has focus. On attach it looks up the widget's focus state
 * provider through the supplied function and subscribes to its Focused and Defocused events. It
 * also starts the tween at once if the widget already has focus. After that, focus starts the
 * tween and defocus stops it, and detaching unsubscribes and then stops it.
 */
using System;
using Halfling.Gui.Components.Triggers;
using Halfling.Gui.Components.Focus;
using Halfling.Gui.Widgets;
using Halfling.Gui.Components.Selection;

namespace Halfling.Gui.Triggers.TweenTriggers
{
    public partial class WidgetFocusedTweenTrigger : BaseWidgetTweenTrigger
    {
        public WidgetFocusedTweenTrigger(Func<Widget, IFocusStateProvider> getFocusStateProvider,
            AddInfluencersCallback addInfluencers) :
            base(addInfluencers)
        {
            if (getFocusStateProvider == null)
            {
                throw new ArgumentNullException(nameof(getFocusStateProvider));
            }

            _getFocusStateProvider = getFocusStateProvider;
        }
        /// <summary>
        /// Copies share the lookup function but not the provider, which is only set on attach.
        /// </summary>
        protected WidgetFocusedTweenTrigger(WidgetFocusedTweenTrigger copyFrom) :
            base(copyFrom)
        {
            _getFocusStateProvider = copyFrom._getFocusStateProvider;
        }

        public static WidgetFocusedTweenTrigger ForDropList<T>(AddInfluencersCallback addInfluencers)
            where T : Widget, ISelectableWidget
        {
            // The cast throws if the trigger is attached to a widget that is not a DropList<T>.
            return new WidgetFocusedTweenTrigger(w => ((DropList<T>)w).FocusController, addInfluencers);
        }

        public static WidgetFocusedTweenTrigger ForTextEditBox(AddInfluencersCallback addInfluencers)
        {
            return new WidgetFocusedTweenTrigger(w => ((TextEditField)w).FocusController, addInfluencers);
        }

        public override IWidgetTrigger Clone()
        {
            return new WidgetFocusedTweenTrigger(this);
        }

        protected override void OnAttached(Widget widget)
        {
            _focusStateProvider = _getFocusStateProvider(widget);
            _focusStateProvider.Focused += OnWidgetFocused;
            _focusStateProvider.Defocused += OnWidgetDefocused;

            // The widget may already have focus when attached, and no Focused event would arrive
            // for that, so the tween is started here.
            if (_focusStateProvider.IsFocused)
            {
                StartTween();
            }
        }

        protected override void OnDetached(Widget widget)
        {
            _focusStateProvider.Focused -= OnWidgetFocused;
            _focusStateProvider.Defocused -= OnWidgetDefocused;
            _focusStateProvider = null;

            // StopTween does nothing unless the tween was started; otherwise the fade-out is
            // scheduled.
            StopTween();
        }

        private void OnWidgetFocused(object sender, EventArgs e)
        {
            StartTween();
        }

        private void OnWidgetDefocused(object sender, EventArgs e)
        {
            StopTween();
        }
    }
}
