/*
 * Runs a callback with the attached widget each time a focus state provider obtained from that
 * widget raises Focused, then raises Triggered. A selector given to the constructor picks the
 * provider. Attaching resolves the provider once and subscribes to it, and detaching unsubscribes
 * from that stored instance and clears it. ForDropList and ForTextEditBox build the selector and
 * callback for those widget types by casting.
 */
using Halfling.Gui.Components.Focus;
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public class WidgetFocusedTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Func<Widget, IFocusStateProvider> _getFocusStateProvider;
        private readonly Action<Widget> _onFocused;
        /// <summary>
        /// This field is non-null only while the trigger is attached, and OnDetached depends on
        /// that.
        /// </summary>
        private IFocusStateProvider _focusStateProvider;

        public event EventHandler<EventArgs> Triggered;

        public WidgetFocusedTrigger(
            Func<Widget, IFocusStateProvider> getFocusStateProvider,
            Action<Widget> onFocused)
        {
            if (getFocusStateProvider == null)
            {
                throw new ArgumentNullException(nameof(getFocusStateProvider));
            }
            if (onFocused == null)
            {
                throw new ArgumentNullException(nameof(onFocused));
            }

            _getFocusStateProvider = getFocusStateProvider;
            _onFocused = onFocused;
        }

        public static WidgetFocusedTrigger ForDropList(
            Action<DropList> onFocused)
        {
            if (onFocused == null)
            {
                throw new ArgumentNullException(nameof(onFocused));
            }

            // The selector's cast runs at attach time, so attaching to a widget that is not a
            // DropList throws InvalidCastException.
            return new WidgetFocusedTrigger(
                w => ((DropList)w).FocusController,
                w => onFocused((DropList)w));
        }

        public static WidgetFocusedTrigger ForTextEditBox(
            Action<TextEditField> onFocused)
        {
            if (onFocused == null)
            {
                throw new ArgumentNullException(nameof(onFocused));
            }

            // Same pattern as ForDropList, using the TextEditField's FocusController.
            return new WidgetFocusedTrigger(
                w => ((TextEditField)w).FocusController,
                w => onFocused((TextEditField)w));
        }

        public override IWidgetTrigger Clone()
        {
            // The clone copies only the selector and callback and resolves its own provider on
            // attach.
            return new WidgetFocusedTrigger(_getFocusStateProvider, _onFocused);
        }

        protected override void OnAttached(Widget widget)
        {
            _focusStateProvider = _getFocusStateProvider(widget);

            _focusStateProvider.Focused += OnWidgetFocused;
        }

        protected override void OnDetached(Widget widget)
        {
            _focusStateProvider.Focused -= OnWidgetFocused;
            _focusStateProvider = null;
        }

        private void OnWidgetFocused(object sender, EventArgs e)
        {
            _onFocused(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
