using Halfling.Events;
using System;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// This class is a toggle controlling visual appearance based on the self active state of a specific Widget.
    /// </summary>
    public partial class SelfActiveStateToggle : BaseToggle
    {
        /// <summary>
        /// Initializes a new SelfActiveStateToggle object.
        /// </summary>
        /// <param name="widget">The Widget to get self active state from to evaluate toggle status.</param>
        /// <param name="onWhenActive">True to turn on when the specified Widget is self active, false to turn on when not self active.</param>
        public SelfActiveStateToggle(Widget widget, bool onWhenActive)
        {
            if (widget == null)
            {
                throw new ArgumentNullException("widget");
            }

            _widget = widget;
            _onWhenActive = onWhenActive;

            var wvh = WeakEventHandler<EventArgs>.Create(OnSelfActiveStateChanged, eh =>
            {
                _widget.SelfActivated -= eh;
                _widget.SelfDeactivated -= eh;
            });
            _widget.SelfActivated += wvh;
            _widget.SelfDeactivated += wvh;

            OnSelfActiveStateChanged(null, null);
        }

        private void OnSelfActiveStateChanged(object sender, EventArgs e)
        {
            IsOn = (_widget.SelfActive == _onWhenActive);
        }
    }
}
