namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives

    using System;
    
    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.VerticalDivider"/>.
    /// </summary>
    public partial class VerticalDividerType
    {
        #region Constructor

        private VerticalDividerType() { }

        static VerticalDividerType()
        {
            Instance = new VerticalDividerType();
        }

        #endregion
        #region DefaultVerticalDivider

        /// <summary>
        /// Gets or sets the <see cref="StaticWidget"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static StaticWidget DefaultVerticalDivider
        {
            get 
            {
                if (p_defaultVerticalDivider == null)
                {
                    p_defaultVerticalDivider = new StaticWidget(StaticWidget.Default);
                    p_defaultVerticalDivider.Width = 6;
                    p_defaultVerticalDivider.NineSlice.Flags = NineSliceFlags.Center;
                    p_defaultVerticalDivider.NineSlice.CenterSprite.CopySettingsFrom(WindowBox.Default.NineSlice.LeftSprite);
                }
                return p_defaultVerticalDivider;
            }
            set { p_defaultVerticalDivider = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="StaticWidget"/>.
        /// </summary>
        public StaticWidget Create()
        {
            return new StaticWidget(VerticalDividerType.DefaultVerticalDivider);
        }

        #endregion
    }
}
