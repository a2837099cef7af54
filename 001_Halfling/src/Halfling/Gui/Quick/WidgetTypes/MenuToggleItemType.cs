namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives

    using System;
    
    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Contains quick GUI types for menu toggle items.
    /// </summary>
    public static partial class MenuToggleItemType
    {
        /// <summary>
        /// Gets the instance of the type for producing <see cref="MenuToggleItem" />s with a given style.
        /// </summary>
        public static IQuickWidgetType<MenuToggleItem> GetTypeInstanceForStyle(ToggleButton.Style style)
        {
            switch (style)
            {
                case ToggleButton.Style.Check:
                    return Check.Instance;
                case ToggleButton.Style.Radio:
                    return Radio.Instance;
                default:
                    throw new NotSupportedException(String.Format("Unknown style '{0}'.", style));
            }
        }

        /// <summary>
        /// Represents the type of widget that produces check-style <see cref="MenuToggleItem" />s.
        /// </summary>
        public partial class Check
        {
            #region Constructor
            private Check() { }

            static Check()
            {
                Instance = new Check();
            }
            #endregion
            #region DefaultCheck

            /// <summary>
            /// Gets or sets the <see cref="MenuToggleItem" /> that <see cref="Create" /> originally clones.
            /// </summary>
            public static MenuToggleItem DefaultCheck
            {
                get { return p_defaultCheck ?? (p_defaultCheck = new MenuToggleItem(MenuToggleItem.DefaultCheck)); }
                set { p_defaultCheck = value; }
            }

            #endregion
            #region Create

            /// <summary>
            /// Creates a new <see cref="MenuToggleItem" />.
            /// </summary>
            public MenuToggleItem Create()
            {
                return new MenuToggleItem(DefaultCheck);
            }

            #endregion
        }

        /// <summary>
        /// Represents the type of widget that produces radio-style <see cref="MenuToggleItem" />s.
        /// </summary>
        public partial class Radio
        {
            #region Constructor
            private Radio() { }

            static Radio()
            {
                Instance = new Radio();
            }
            #endregion
            #region DefaultRadio

            /// <summary>
            /// Gets or sets the <see cref="MenuToggleItem" /> that <see cref="Create" /> originally clones.
            /// </summary>
            public static MenuToggleItem DefaultRadio
            {
                get { return p_defaultRadio ?? (p_defaultRadio = new MenuToggleItem(MenuToggleItem.DefaultRadio)); }
                set { p_defaultRadio = value; }
            }

            #endregion
            #region Create
            /// <summary>
            /// Creates a new <see cref="MenuToggleItem" />.
            /// </summary>
            public MenuToggleItem Create()
            {
                return new MenuToggleItem(DefaultRadio);
            }

            #endregion
        }
    }
}
