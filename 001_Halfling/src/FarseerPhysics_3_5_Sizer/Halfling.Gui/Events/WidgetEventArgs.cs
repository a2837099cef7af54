/*
 * Constructors for two event-argument types: one records the widget an event concerns, the other
 * records the source and destination widgets of a settings copy.
 */
namespace Halfling.Gui
{
    public partial class WidgetEventArgs : System.EventArgs
    {
        #region constructors

        public WidgetEventArgs(Widget widget)
        {
            Widget = widget;
        }

        #endregion
    }

    public partial class SettingsCopiedEventArgs : System.EventArgs
    {
        #region constructors

        public SettingsCopiedEventArgs(Widget sourceWidget, Widget destWidget)
        {
            SourceWidget = sourceWidget;
            DestWidget = destWidget;
        }

        #endregion
    }
}
