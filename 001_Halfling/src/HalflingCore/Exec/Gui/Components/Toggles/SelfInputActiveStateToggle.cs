using Halfling.Events;
using System;

namespace Halfling.Gui.Components.Toggles
{
    /// <summary>
    /// A toggle that toggles when a widget's <see cref="Widget.SelfInputActive"/> property changes to a given value.
    /// </summary>
    public class SelfInputActiveStateToggle : BaseToggle
    {
        private readonly Widget _widget;
        private readonly bool _onWhenActive;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelfInputActiveStateToggle"/> class.
        /// </summary>
        /// <param name="widget">The widget whose <see cref="Widget.SelfInputActive"/> state to observe.</param>
        /// <param name="onWhenActive">
        /// Whether the toggle turns on when the widget's <see cref="Widget.SelfInputActive"/> value is <c>true</c> (<c>true</c>),
        /// or when the widget's <see cref="Widget.SelfInputActive"/> value is <c>false</c> (<c>false</c>).
        /// </param>
        public SelfInputActiveStateToggle(Widget widget, bool onWhenActive)
        {
            if (widget == null) throw new ArgumentNullException(nameof(widget));
            _widget = widget;
            _onWhenActive = onWhenActive;
            WeakEventHandler.Subscribe<Widget, EventArgs>(_widget, nameof(Widget.SelfInputActivated), OnSelfInputActiveStateChanged);
            WeakEventHandler.Subscribe<Widget, EventArgs>(_widget, nameof(Widget.SelfInputDeactivated), OnSelfInputActiveStateChanged);
            OnSelfInputActiveStateChanged(null, null);
        }

        private void OnSelfInputActiveStateChanged(object sender, EventArgs e)
        {
            IsOn = _widget.SelfInputActive == _onWhenActive;
        }
    }
}
