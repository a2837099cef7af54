/*
 * Runs a callback with the attached widget each time a selection state provider obtained from that
 * widget raises Selected, then raises Triggered. A selector given at construction picks the
 * provider. Attaching resolves the provider and subscribes to it, and detaching unsubscribes from
 * that stored instance and clears the field. Three factories build the selector and callback for
 * SelectableButton, ToggleButton and ListItem widgets by casting the generic Widget.
 */
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public class WidgetSelectedTrigger : BaseWidgetTrigger, ITrigger
    {
        private readonly Func<Widget, ISelectionStateProvider> _getSelectionStateProvider;
        private readonly Action<Widget> _onSelected;
        /// <summary>
        /// This field holds the provider resolved at attach time and is null whenever the trigger
        /// is detached.
        /// </summary>
        private ISelectionStateProvider _selectionStateProvider;

        public event EventHandler<EventArgs> Triggered;

        public WidgetSelectedTrigger(
            Func<Widget, ISelectionStateProvider> getSelectionStateProvider,
            Action<Widget> onSelected)
        {
            if (getSelectionStateProvider == null)
            {
                throw new ArgumentNullException(nameof(getSelectionStateProvider));
            }
            if (onSelected == null)
            {
                throw new ArgumentNullException(nameof(onSelected));
            }

            _getSelectionStateProvider = getSelectionStateProvider;
            _onSelected = onSelected;
        }

        public static WidgetSelectedTrigger ForSelectableButton(
            Action<SelectableButton> onSelected)
        {
            if (onSelected == null)
            {
                throw new ArgumentNullException(nameof(onSelected));
            }

            // The selector's cast runs on attach and the callback's cast runs on each selection,
            // so a widget of another type fails with InvalidCastException when it is attached.
            return new WidgetSelectedTrigger(
                w => ((SelectableButton)w).SelectionController,
                w => onSelected((SelectableButton)w));
        }

        public static WidgetSelectedTrigger ForCheckButton(
            Action<ToggleButton> onSelected)
        {
            if (onSelected == null)
            {
                throw new ArgumentNullException(nameof(onSelected));
            }

            // Works with ToggleButton widgets and reads their SelectionController.
            return new WidgetSelectedTrigger(
                w => ((ToggleButton)w).SelectionController,
                w => onSelected((ToggleButton)w));
        }

        public static WidgetSelectedTrigger ForListItem(
            Action<ListItem> onSelected)
        {
            if (onSelected == null)
            {
                throw new ArgumentNullException(nameof(onSelected));
            }

            // ListItem version of the same pattern, which also uses SelectionController.
            return new WidgetSelectedTrigger(
                w => ((ListItem)w).SelectionController,
                w => onSelected((ListItem)w));
        }

        public override IWidgetTrigger Clone()
        {
            // Only the selector and callback are shared, so the clone resolves its own provider
            // when it is attached.
            return new WidgetSelectedTrigger(_getSelectionStateProvider, _onSelected);
        }

        protected override void OnAttached(Widget widget)
        {
            _selectionStateProvider = _getSelectionStateProvider(widget);

            _selectionStateProvider.Selected += OnWidgetSelected;
        }

        protected override void OnDetached(Widget widget)
        {
            // Unsubscribes from the provider stored at attach time instead of asking the selector
            // again.
            _selectionStateProvider.Selected -= OnWidgetSelected;
            _selectionStateProvider = null;
        }

        private void OnWidgetSelected(object sender, EventArgs e)
        {
            _onSelected(Widget);

            Triggered?.Invoke(this, EventArgs.Empty);
        }
    }
}
