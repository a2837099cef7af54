using Halfling.Utils;

namespace Halfling.Gui
{
    /// <summary>
    /// A WidgetEventArgs class that is passed when using 
    /// events in the widget classes.
    /// </summary>
    public class WidgetEventArgs : System.EventArgs
    {
        public Widget Widget { get; private set; }

        public WidgetEventArgs(Widget widget)
        {
            Widget = widget;
        }
    }

    /// <summary>
    /// A SettingsCopiedEventArgs class that is passed when settings are copied
    /// from a source widget into a destination widget.
    /// </summary>
    public class SettingsCopiedEventArgs : System.EventArgs
    {

        public Widget SourceWidget { get; private set; }

        public Widget DestWidget { get; private set; }

        public SettingsCopiedEventArgs(Widget sourceWidget, Widget destWidget)
        {
            SourceWidget = sourceWidget;
            DestWidget = destWidget;
        }

    }

    /// <summary>
    /// A LayoutBox class that contains Widgets.
    /// </summary>
    public class LayoutBox : LayoutBox<Widget, Widget>
    {

        #region Properties

        /// <summary>
        /// The default Layoutbox used if a copy settings from is not used.
        /// </summary>
        public static LayoutBox<Widget, Widget> Default
        {
            get { return LayoutBox<Widget, Widget>.Default; }
            set { LayoutBox<Widget, Widget>.Default = value; }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Constructor with option to copy settings from another object.
        /// </summary>
        public LayoutBox(LayoutBox<Widget, Widget> copySettingsFrom) : base(copySettingsFrom)
        { }

        /// <summary>
        /// Constructor without copy settings from paramater, uses Default.
        /// </summary>
        public LayoutBox()
            : base(Default)
        { }

        #endregion

    }

}
