using System;

namespace Halfling.Gui.Components
{
    /// <summary>
    /// Represents the arguments for events that are related to <see cref="WidgetComponent"/> instances.
    /// </summary>
    public class WidgetComponentEventArgs : EventArgs
    {
        /// <summary>Gets the component on which the event occurred.</summary>
        public WidgetComponent Component { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WidgetComponentEventArgs"/> class.
        /// </summary>
        /// <param name="component">The widget component on which the event occurred.</param>
        public WidgetComponentEventArgs(WidgetComponent component)
        {
            Component = component;
        }
    }
}
