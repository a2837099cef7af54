/*
 * Carries the widget component that an event concerns.
 */
using System;

namespace Halfling.Gui.Components
{
    public partial class WidgetComponentEventArgs : EventArgs
    {
        public WidgetComponentEventArgs(WidgetComponent component)
        {
            Component = component;
        }
    }
}
