using Halfling.Events;
using System;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// An <see cref="IToggle"/> with the on state dependent on the <see cref="Widget.SelfActive"/>
    /// flag of a widget.
    /// </summary>
    public partial class SelfActiveStateToggle : BaseToggle
    {
        public SelfActiveStateToggle(Widget widget, bool onWhenActive)
        {
            if (widget == null) { throw new ArgumentNullException(nameof(widget)); }

            _widget = widget;
            _onWhenActive = onWhenActive;

            WeakEventHandler.Subscribe(_widget, "SelfActivated", OnSelfActiveStateChanged);
            WeakEventHandler.Subscribe(_widget, "SelfDeactivated", OnSelfActiveStateChanged);

            //Simulate the state change to get things going on the right track
            OnSelfActiveStateChanged(null, null);
        }

        #region Private Methods

        private void OnSelfActiveStateChanged(object sender, EventArgs e)
        {
            this.IsOn = _widget.SelfActive == _onWhenActive;
        }

        #endregion Private Methods
    }
}
