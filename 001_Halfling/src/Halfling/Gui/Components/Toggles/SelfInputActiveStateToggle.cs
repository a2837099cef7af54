using Halfling.Events;
using System;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// An <see cref="IToggle"/> with the on state dependent on the <see cref="Widget.SelfInputActive"/>
    /// flag of a widget.
    /// </summary>
    public partial class SelfInputActiveStateToggle : BaseToggle
    {
        public SelfInputActiveStateToggle(Widget widget, bool onWhenActive)
        {
            if (widget == null) { throw new ArgumentNullException(nameof(widget)); }

            _widget = widget;
            _onWhenActive = onWhenActive;

            WeakEventHandler.Subscribe(_widget, "SelfInputActivated", OnSelfInputActiveStateChanged);
            WeakEventHandler.Subscribe(_widget, "SelfInputDeactivated", OnSelfInputActiveStateChanged);

            //Simulate the state change to get things going on the right track
            OnSelfInputActiveStateChanged(null, null);
        }

        #region Private Methods

        private void OnSelfInputActiveStateChanged(object sender, EventArgs e)
        {
            this.IsOn = _widget.SelfInputActive == _onWhenActive;
        }

        #endregion Private Methods
    }
}
