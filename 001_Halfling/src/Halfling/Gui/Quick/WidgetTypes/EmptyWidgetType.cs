namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives

    
    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.Empty"/>.
    /// </summary>
    public partial class EmptyWidgetType
    {
        #region Constructor

        private EmptyWidgetType() { }

        static EmptyWidgetType()
        {
            Instance = new EmptyWidgetType();
        }

        #endregion
        #region DefaultEmptyWidget

        /// <summary>
        /// Gets or sets the <see cref="Widget"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static Widget DefaultEmptyWidget
        {
            get
            {
                if (p_defaultEmptyWidget == null)
                {
                    p_defaultEmptyWidget = new Widget(Widget.Default);
                }
                return p_defaultEmptyWidget;
            }
            set { p_defaultEmptyWidget = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="Widget"/>.
        /// </summary>
        public Widget Create()
        {
            return new Widget(EmptyWidgetType.DefaultEmptyWidget);
        }

        #endregion
    }
}
