using System;
using Halfling.Events;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// A toggle that toggles when a widget's <see cref="Widget.SelfActive"/> property changes to a given value.
    /// </summary>
    public class SelfActiveStateToggle : BaseToggle
    {
        private readonly Widget _widget;
        private readonly bool _onWhenActive;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelfActiveStateToggle"/> class.
        /// </summary>
        /// <param name="widget">The widget whose <see cref="Widget.SelfActive"/> state to observe.</param>
        /// <param name="onWhenActive">
        /// Whether the toggle turns on when the widget's <see cref="Widget.SelfActive"/> value is <c>true</c> (<c>true</c>),
        /// or when the widget's <see cref="Widget.SelfActive"/> value is <c>false</c> (<c>false</c>).
        /// </param>
        public SelfActiveStateToggle(Widget widget, bool onWhenActive)
        {
            if (widget == null) throw new ArgumentNullException(nameof(widget));
            _widget = widget;
            _onWhenActive = onWhenActive;
            WeakEventHandler.Subscribe<Widget, EventArgs>(_widget, nameof(Widget.SelfActivated), OnSelfActiveStateChanged);
            WeakEventHandler.Subscribe<Widget, EventArgs>(_widget, nameof(Widget.SelfDeactivated), OnSelfActiveStateChanged);
            OnSelfActiveStateChanged(null, null);
        }

        private void OnSelfActiveStateChanged(object sender, EventArgs e)
        {
            IsOn = _widget.SelfActive == _onWhenActive;
        }
    }
}
