/*
 * Runs the base tween while a widget's input state shares at least one bit with the given flags.
 * The provider is looked up when the trigger is attached, and its change event drives StartTween
 * and StopTween. The base class ignores repeated starts or stops, so events that leave the match
 * unchanged do nothing.
 */
using System;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Triggers;

namespace Halfling.Gui.Triggers.TweenTriggers
{
    public class WidgetInputStateTweenTrigger : BaseWidgetTweenTrigger
    {
        private readonly Func<Widget, IInputStateProvider> _getInputStateProvider;
        private readonly InputState _inputStateFlags;

        private IInputStateProvider _inputStateProvider;

        public WidgetInputStateTweenTrigger(Func<Widget, IInputStateProvider> getInputStateProvider, InputState inputStateFlags, AddInfluencersCallback addInfluencers)
            : base(addInfluencers)
        {
            if (getInputStateProvider == null)
                throw new ArgumentNullException(nameof(getInputStateProvider));

            _getInputStateProvider = getInputStateProvider;
            _inputStateFlags = inputStateFlags;
        }

        protected WidgetInputStateTweenTrigger(WidgetInputStateTweenTrigger copyFrom)
            : base(copyFrom)
        {
            _getInputStateProvider = copyFrom._getInputStateProvider;
            _inputStateFlags = copyFrom._inputStateFlags;
        }

        public static WidgetInputStateTweenTrigger ForDynamicWidget(InputState inputStateFlags, AddInfluencersCallback addInfluencers)
        {
            // The cast throws InvalidCastException at attach time if the widget is not a
            // DynamicWidget.
            return new WidgetInputStateTweenTrigger(w => ((DynamicWidget) w).InputStateController, inputStateFlags, addInfluencers);
        }

        public override IWidgetTrigger Clone()
        {
            return new WidgetInputStateTweenTrigger(this);
        }

        protected override void OnAttached(Widget widget)
        {
            // Attaching starts the tween at once when the state already matches, since no change
            // event will report it.
            _inputStateProvider = _getInputStateProvider(widget);
            _inputStateProvider.InputStateChanged += OnWidgetInputStateChanged;

            if ((_inputStateProvider.InputState & _inputStateFlags) != 0)
            {
                StartTween();
            }
        }

        protected override void OnDetached(Widget widget)
        {
            // Detaching lets the tween fade out and drops the provider, so a later attach looks it
            // up again.
            _inputStateProvider.InputStateChanged -= OnWidgetInputStateChanged;
            _inputStateProvider = null;

            StopTween();
        }

        private void OnWidgetInputStateChanged(object sender, ValueChangedEventArgs<InputState> e)
        {
            // Any overlap counts: with flags for two states, either one being set keeps the tween
            // running.
            if ((e.NewValue & _inputStateFlags) != 0)
            {
                StartTween();
            }
            else
            {
                StopTween();
            }
        }
    }
}
