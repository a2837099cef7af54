using System;
using Halfling.Events;

namespace Halfling.Gui.Components.Focus
{
    /// <summary>
    ///   Maintains the focused Widget.
    /// </summary>
    public partial class FocusedWidgetManager
    {
        #region Events

        /// <summary>Invoked when the focused Widget changes.</summary>
        public event EventHandler<ValueChangedEventArgs<Widget>> FocusedWidgetChanged;

        #endregion

        #region Public properties

        /// <summary>The focused Widget.</summary>
        public Widget FocusedWidget
        {
            get { return p_focusedWidget; }
            private set
            {
                if (value != p_focusedWidget)
                {
                    var oldWidget = p_focusedWidget;
                    p_focusedWidget = value;
                    if (FocusedWidgetChanged != null)
                        FocusedWidgetChanged(this, new ValueChangedEventArgs<Widget>(
                            oldWidget, FocusedWidget));
                }
            }
        }

        #endregion

        /// <summary>Take the focus for a Widget.</summary>
        /// <param name="widget">The Widget to make focused.</param>
        /// <returns>True if focus was taken.</returns>
        public bool RequestFocus(Widget widget)
        {
            if (widget == null)
                throw new ArgumentNullException("widget");

            FocusedWidget = widget;
            return true;
        }

        /// <summary>Relinquish focus.</summary>
        public void RelinquishFocus()
        {
            FocusedWidget = null;
        }
    }
}
