/*
 * Runs a callback with the attached widget each time a selection state provider obtained from that
 * widget raises Deselected, then raises Triggered. A selector given at construction picks the
 * provider. Attaching resolves the provider and subscribes to it, and detaching unsubscribes from
 * that stored instance and clears the field. Three factories build the selector and callback for
 * SelectableButton, ToggleButton and ListItem widgets by casting the generic Widget.
 */
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public class WidgetDeselectedTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Func<Widget, ISelectionStateProvider> _getSelectionStateProvider;
        private readonly Action<Widget> _onDeselected;
        /// <summary>
        /// This field holds the provider resolved at attach time and is null whenever the trigger
        /// is detached.
        /// </summary>
        private ISelectionStateProvider _selectionStateProvider;

        public event EventHandler<EventArgs> Triggered;

        public WidgetDeselectedTrigger(
            Func<Widget, ISelectionStateProvider> getSelectionStateProvider,
            Action<Widget> onDeselected)
        {
            if (getSelectionStateProvider == null)
            {
                throw new ArgumentNullException(nameof(getSelectionStateProvider));
            }
            if (onDeselected == null)
            {
                throw new ArgumentNullException(nameof(onDeselected));
            }

            _getSelectionStateProvider = getSelectionStateProvider;
            _onDeselected = onDeselected;
        }

        public static WidgetDeselectedTrigger ForSelectableButton(
            Action<SelectableButton> onDeselected)
        {
            if (onDeselected == null)
            {
                throw new ArgumentNullException(nameof(onDeselected));
            }

            // The selector's cast runs on attach and the callback's cast runs on each deselection,
            // so a widget of another type fails with InvalidCastException when it is attached.
            return new WidgetDeselectedTrigger(
                w => ((SelectableButton)w).SelectionController,
                w => onDeselected((SelectableButton)w));
        }

        public static WidgetDeselectedTrigger ForCheckButton(
            Action<ToggleButton> onDeselected)
        {
            if (onDeselected == null)
            {
                throw new ArgumentNullException(nameof(onDeselected));
            }

            // Works with ToggleButton widgets and reads their SelectionController.
            return new WidgetDeselectedTrigger(
                w => ((ToggleButton)w).SelectionController,
                w => onDeselected((ToggleButton)w));
        }

        public static WidgetDeselectedTrigger ForListItem(
            Action<ListItem> onDeselected)
        {
            if (onDeselected == null)
            {
                throw new ArgumentNullException(nameof(onDeselected));
            }

            // ListItem version of the same pattern, which also uses SelectionController.
            return new WidgetDeselectedTrigger(
                w => ((ListItem)w).SelectionController,
                w => onDeselected((ListItem)w));
        }

        public override IWidgetTrigger Clone()
        {
            // Only the selector and callback are shared, so the clone resolves its own provider
            // when it is attached.
            return new WidgetDeselectedTrigger(_getSelectionStateProvider, _onDeselected);
        }

        protected override void OnAttached(Widget widget)
        {
            _selectionStateProvider = _getSelectionStateProvider(widget);

            _selectionStateProvider.Deselected += OnWidgetDeselected;
        }

        protected override void OnDetached(Widget widget)
        {
            // Unsubscribes from the provider stored at attach time instead of asking the selector
            // again.
            _selectionStateProvider.Deselected -= OnWidgetDeselected;
            _selectionStateProvider = null;
        }

        private void OnWidgetDeselected(object sender, EventArgs e)
        {
            _onDeselected(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
