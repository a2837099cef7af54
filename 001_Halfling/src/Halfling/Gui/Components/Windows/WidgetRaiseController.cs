using System;
using System.Linq;

using Halfling.Gui.Components.Hierarchy;
using Halfling.Input;

namespace Halfling.Gui.Components.Windows
{
    /// <summary>
    /// Represents a widget component that raises the widget when its surface is hovered with the mouse and 
    /// presses any of the mouse buttons listed in the button array.
    /// </summary>
    /// <seealso cref="WidgetComponent" />
    public class WidgetRaiseController : WidgetComponent
    {
        private MouseButton[] p_mouseButtons = new MouseButton[] { MouseButton.Left };

        /// <summary>
        /// Gets or sets the set of mouse buttons that should raise the widget.
        /// </summary>
        /// <exception cref="ArgumentNullException">Occurs when setting null.</exception>
        public MouseButton[] MouseButtons {
            get { return p_mouseButtons; }
            set {
                if (value == null) {
                    throw new ArgumentNullException(nameof(value));
                }
                p_mouseButtons = value;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="WidgetRaiseController"/> class.
        /// </summary>
        public WidgetRaiseController()
        {
        }

        /// <summary>
        /// Copies the settings of the specified widget component into this instance.
        /// </summary>
        /// <param name="other">The other widget component to copy settings from.</param>
        /// <exception cref="ArgumentNullException">Occurs when setting null.</exception>
        public void CopySettingsFrom(WidgetRaiseController other)
        {
            if (other == null) {
                throw new ArgumentNullException(nameof(other));
            }
            base.CopySettingsFrom(other);
            MouseButtons = (MouseButton[])other.MouseButtons.Clone();
        }

        /// <summary>
        /// Performed when the widget's rendering surface is hovered with the mouse.
        /// </summary>
        /// <returns>True if the event should be propagated; otherwise, false.</returns>
        protected internal override bool OnMouseEntered()
        {
            return OnMouseStayed();
        }

        /// <summary>
        /// Performed when the widget's rendering surface is being hovered with the mouse.
        /// </summary>
        /// <returns>True if the event should be propagated; otherwise, false.</returns>
        protected internal override bool OnMouseStayed()
        {
            return Widget.IsInputEnabled && Widget.Parent is IChildRaiseable;
        }

        /// <summary>
        /// Performed when a mouse button got pressed on the widget's rendering surface.
        /// </summary>
        /// <param name="button">The mouse button which caused the event to be performed.</param>
        protected internal override void OnMouseButtonPressed(MouseButton button)
        {
            var raiseable = Widget.Parent as IChildRaiseable;
            if (raiseable == null) {
                return;
            }
            if (Widget.IsInputEnabled && MouseButtons.Contains(button)) {
                raiseable.RaiseToFront(Widget);
            }
        }
    }
}
