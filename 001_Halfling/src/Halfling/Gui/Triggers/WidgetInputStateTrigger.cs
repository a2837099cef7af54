/*
 * Runs a callback only when a widget's input state first enters any of a chosen set of flags, then
 * raises Triggered. A selector run at attach time supplies the input state provider. The provider
 * is stored so that detaching unsubscribes from the same instance. ForDynamicWidget wires this to
 * a DynamicWidget's InputStateController by casting.
 */
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public class WidgetInputStateTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Func<Widget, IInputStateProvider> _getInputStateProvider;
        private readonly Action<Widget, InputState> _onEnteredInputState;
        /// <summary>
        /// This bit mask is tested against both the old and new states; if it is zero, no state
        /// change can ever fire the trigger.
        /// </summary>
        private readonly InputState _inputStateFlags;

        private IInputStateProvider _inputStateProvider;

        public event EventHandler<EventArgs> Triggered;

        public WidgetInputStateTrigger(
            Func<Widget, IInputStateProvider> getInputStateProvider,
            InputState inputStateFlags,
            Action<Widget, InputState> onEnteredInputState)
        {
            if (getInputStateProvider == null)
            {
                throw new ArgumentNullException(nameof(getInputStateProvider));
            }
            if (onEnteredInputState == null)
            {
                throw new ArgumentNullException(nameof(onEnteredInputState));
            }

            _getInputStateProvider = getInputStateProvider;
            _onEnteredInputState = onEnteredInputState;
            _inputStateFlags = inputStateFlags;
        }

        public static WidgetInputStateTrigger ForDynamicWidget(
            InputState inputStateFlags,
            Action<DynamicWidget, InputState> onEnteredInputState)
        {
            if (onEnteredInputState == null)
            {
                throw new ArgumentNullException(nameof(onEnteredInputState));
            }

            return new WidgetInputStateTrigger(
                w => ((DynamicWidget)w).InputStateController,
                inputStateFlags,
                (w, i) => onEnteredInputState((DynamicWidget)w, i));
        }

        public override IWidgetTrigger Clone()
        {
            return new WidgetInputStateTrigger(_getInputStateProvider, _inputStateFlags, _onEnteredInputState);
        }

        protected override void OnAttached(Widget widget)
        {
            _inputStateProvider = _getInputStateProvider(widget);
            _inputStateProvider.InputStateChanged += OnWidgetInputStateChanged;
        }

        protected override void OnDetached(Widget widget)
        {
            _inputStateProvider.InputStateChanged -= OnWidgetInputStateChanged;
            _inputStateProvider = null;
        }

        private void OnWidgetInputStateChanged(object sender, ValueChangedEventArgs<InputState> e)
        {
            // Fires only on entry into the mask. With mask 0b0110, a change from 0b0001 to 0b0100
            // fires because the new value overlaps the mask and the old value does not. A change
            // from 0b0010 to 0b0100 does not fire, because the old value already overlapped the
            // mask.
            if ((e.NewValue & _inputStateFlags) != 0 && (e.OldValue & _inputStateFlags) == 0)
            {
                // The callback receives the full new state, which may include bits outside the
                // mask.
                _onEnteredInputState(Widget, e.NewValue);

                Triggered?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
