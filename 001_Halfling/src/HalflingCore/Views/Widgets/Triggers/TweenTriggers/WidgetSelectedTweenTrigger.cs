/*
 * Runs the base tween while a widget is selected. On attach it gets the widget's selection state
 * provider through the supplied function and subscribes to Selected and Deselected. It starts the
 * tween immediately if the widget is already selected. Selection then starts the tween and
 * deselection stops it, and detaching unsubscribes and stops it.
 */
using System;
using Halfling.Gui.Components.Triggers;
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Widgets;

namespace Halfling.Gui.Triggers.TweenTriggers
{
    public partial class WidgetSelectedTweenTrigger : BaseWidgetTweenTrigger
    {
        public WidgetSelectedTweenTrigger(Func<Widget, ISelectionStateProvider> getSelectionStateProvider,
            AddInfluencersCallback addInfluencers) :
            base(addInfluencers)
        {
            if (getSelectionStateProvider == null)
            {
                throw new ArgumentNullException(nameof(getSelectionStateProvider));
            }

            _getSelectionStateProvider = getSelectionStateProvider;
        }
        /// <summary>
        /// The clone shares the lookup function only; the provider is looked up again when the
        /// clone is attached.
        /// </summary>
        protected WidgetSelectedTweenTrigger(WidgetSelectedTweenTrigger copyFrom) :
            base(copyFrom)
        {
            _getSelectionStateProvider = copyFrom._getSelectionStateProvider;
        }

        public static WidgetSelectedTweenTrigger ForSelectableButton(AddInfluencersCallback addInfluencers)
        {
            return new WidgetSelectedTweenTrigger(w => ((SelectableButton)w).SelectionController,
                addInfluencers);
        }

        public static WidgetSelectedTweenTrigger ForCheckButton(AddInfluencersCallback addInfluencers)
        {
            // This factory casts to ToggleButton, so it fits any widget of that type and throws
            // for any other.
            return new WidgetSelectedTweenTrigger(w => ((ToggleButton)w).SelectionController,
                addInfluencers);
        }

        public static WidgetSelectedTweenTrigger ForListItem(AddInfluencersCallback addInfluencers)
        {
            // The lookup casts on each attach, so attaching to a widget that is not a ListItem
            // throws there rather than here.
            return new WidgetSelectedTweenTrigger(w => ((ListItem)w).SelectionController,
                addInfluencers);
        }

        public override IWidgetTrigger Clone()
        {
            return new WidgetSelectedTweenTrigger(this);
        }

        protected override void OnAttached(Widget widget)
        {
            _selectionStateProvider = _getSelectionStateProvider(widget);
            _selectionStateProvider.Selected += OnWidgetSelected;
            _selectionStateProvider.Deselected += OnWidgetDeselected;

            // A widget that is already selected raises no Selected event on attach, so the tween
            // is started directly.
            if (_selectionStateProvider.IsSelected)
            {
                StartTween();
            }
        }

        protected override void OnDetached(Widget widget)
        {
            _selectionStateProvider.Selected -= OnWidgetSelected;
            _selectionStateProvider.Deselected -= OnWidgetDeselected;
            _selectionStateProvider = null;

            // Unsubscribing first means no late Selected event can restart the tween after it has
            // been stopped here.
            StopTween();
        }

        private void OnWidgetSelected(object sender, EventArgs e)
        {
            StartTween();
        }

        private void OnWidgetDeselected(object sender, EventArgs e)
        {
            StopTween();
        }
    }
}
