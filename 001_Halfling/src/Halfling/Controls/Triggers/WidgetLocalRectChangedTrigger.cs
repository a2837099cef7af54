/*
 * Calls a stored callback and raises events each time the widget it is attached to reports a
 * `LocalRectChanged`. Attaching subscribes to that widget event and detaching unsubscribes.
 */
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Triggers;
using System;

namespace Halfling.Gui.Triggers
{
    public partial class WidgetLocalRectChangedTrigger : BaseWidgetTrigger
    {
        #region Public Events

        public event EventHandler<RectEventArgs> Triggered;
        /// <summary>
        /// The untyped interface event is kept in `e_triggered`, separately from the typed
        /// `Triggered` event.
        /// </summary>
        event EventHandler<EventArgs> Events.ITrigger.Triggered { add => e_triggered += value; remove => e_triggered -= value; }

        #endregion Public Events

        #region Public Constructors

        public WidgetLocalRectChangedTrigger(Action<Widget, RectEventArgs> onActivated)
        {
            if (onActivated == null) throw new ArgumentNullException(nameof(onActivated));

            _onActivated = onActivated;
        }

        #endregion Public Constructors

        #region Public Methods

        public override IWidgetTrigger Clone()
        {
            // The clone shares the callback but starts out unattached.
            return new WidgetLocalRectChangedTrigger(_onActivated);
        }

        #endregion Public Methods

        #region Protected Methods

        protected override void OnAttached(Widget widget)
        {
            widget.LocalRectChanged += OnWidgetLocalRectChanged;
        }

        protected override void OnDetached(Widget widget)
        {
            // Unsubscribing stops a detached widget from still invoking this trigger.
            widget.LocalRectChanged -= OnWidgetLocalRectChanged;
        }

        #endregion Protected Methods

        #region Private Methods

        private void OnWidgetLocalRectChanged(object sender, RectEventArgs e)
        {
            // The callback runs first, then the typed event and then the untyped one, all with the
            // same arguments.
            _onActivated(Widget, e);
            Triggered?.Invoke(this, e);
            e_triggered?.Invoke(this, e);
        }

        #endregion Private Methods
    }
}
