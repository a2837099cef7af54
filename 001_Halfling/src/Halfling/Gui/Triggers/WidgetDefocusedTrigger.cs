/*
 * Runs a callback with the attached widget each time a focus state provider obtained from that
 * widget raises Defocused, then raises Triggered. The selector passed to the constructor picks the
 * provider. Attaching resolves the provider once and subscribes to it, and detaching unsubscribes
 * from that stored instance and clears it. ForDropList and ForTextEditBox supply the selector and
 * callback for two widget types by casting the generic Widget.
 */
using Halfling.Gui.Components.Focus;
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public class WidgetDefocusedTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Func<Widget, IFocusStateProvider> _getFocusStateProvider;
        private readonly Action<Widget> _onDefocused;
        /// <summary>
        /// This field is set only between attach and detach, and OnDetached assumes it is not null.
        /// </summary>
        private IFocusStateProvider _focusStateProvider;

        public event EventHandler<EventArgs> Triggered;

        public WidgetDefocusedTrigger(
            Func<Widget, IFocusStateProvider> getFocusStateProvider,
            Action<Widget> onDefocused)
        {
            if (getFocusStateProvider == null)
            {
                throw new ArgumentNullException(nameof(getFocusStateProvider));
            }
            if (onDefocused == null)
            {
                throw new ArgumentNullException(nameof(onDefocused));
            }

            _getFocusStateProvider = getFocusStateProvider;
            _onDefocused = onDefocused;
        }

        public static WidgetDefocusedTrigger ForDropList(
            Action<DropList> onDefocused)
        {
            if (onDefocused == null)
            {
                throw new ArgumentNullException(nameof(onDefocused));
            }

            // Both lambdas cast, so attaching to a widget that is not a DropList makes the
            // selector throw InvalidCastException.
            return new WidgetDefocusedTrigger(
                w => ((DropList)w).FocusController,
                w => onDefocused((DropList)w));
        }

        public static WidgetDefocusedTrigger ForTextEditBox(
            Action<TextEditField> onDefocused)
        {
            if (onDefocused == null)
            {
                throw new ArgumentNullException(nameof(onDefocused));
            }

            // This follows the same pattern as ForDropList, with the provider being the
            // TextEditField's FocusController.
            return new WidgetDefocusedTrigger(
                w => ((TextEditField)w).FocusController,
                w => onDefocused((TextEditField)w));
        }

        public override IWidgetTrigger Clone()
        {
            // Only the selector and callback are copied, so the clone has no provider until it is
            // attached.
            return new WidgetDefocusedTrigger(_getFocusStateProvider, _onDefocused);
        }

        protected override void OnAttached(Widget widget)
        {
            _focusStateProvider = _getFocusStateProvider(widget);

            _focusStateProvider.Defocused += OnWidgetDefocused;
        }

        protected override void OnDetached(Widget widget)
        {
            _focusStateProvider.Defocused -= OnWidgetDefocused;
            _focusStateProvider = null;
        }

        private void OnWidgetDefocused(object sender, EventArgs e)
        {
            _onDefocused(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
