namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives


    using Halfling.Geometry;
    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.HorizontalScrollBar"/>.
    /// </summary>
    public partial class HorizontalScrollBarType
    {
        #region Constructor

        private HorizontalScrollBarType() { }

        static HorizontalScrollBarType()
        {
            Instance = new HorizontalScrollBarType();
        }

        #endregion
        #region DefaultHorizontalScrollBar

        /// <summary>
        /// Gets or sets the <see cref="ScrollBar"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static ScrollBar DefaultHorizontalScrollBar
        {
            get
            {
                if (p_defaultHorizontalScrollBar == null)
                {
                    p_defaultHorizontalScrollBar = new ScrollBar(ScrollBar.DefaultHorizontal);
                    p_defaultHorizontalScrollBar.Width = 100;
                    p_defaultHorizontalScrollBar.Height = 28;
                    p_defaultHorizontalScrollBar.Paddle.RectController.PaddlePixelSize = 28;
                }
                return p_defaultHorizontalScrollBar;
            }
            set { p_defaultHorizontalScrollBar = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="ScrollBar"/>.
        /// </summary>
        public ScrollBar Create()
        {
            return new ScrollBar(HorizontalScrollBarType.DefaultHorizontalScrollBar);
        }

        #endregion
    }
}
