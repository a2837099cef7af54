/*
 * Provides the single HorizontalDividerType instance. Its Create builds a StaticWidget from a
 * shared template on each call. The template is built lazily on first read: 6 high, drawing only
 * the centre slice, with the top-edge sprite settings of the default window box. A newly assigned
 * template affects only widgets created afterwards, and assigning null makes the next read rebuild
 * the default.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
    #region Using Directives

    using System;
    
    using Halfling.Gui.Components;

    #endregion

    /// <summary>
    /// Represents the type of widget produced by <see cref="QuickGui.HorizontalDivider"/>.
    /// </summary>
    public partial class HorizontalDividerType
    {
        #region Constructor

        /// <summary>
        /// Private, so the instance made by the static constructor is the only one.
        /// </summary>
        private HorizontalDividerType() { }

        static HorizontalDividerType()
        {
            Instance = new HorizontalDividerType();
        }

        #endregion
        #region DefaultHorizontalDivider

        /// <summary>
        /// Gets or sets the <see cref="StaticWidget"/> that <see cref="Create"/> originally clones.
        /// </summary>
        public static StaticWidget DefaultHorizontalDivider
        {
            get 
            {
                if (p_defaultHorizontalDivider == null)
                {
                    p_defaultHorizontalDivider = new StaticWidget(StaticWidget.Default);
                    p_defaultHorizontalDivider.Height = 6;
                    p_defaultHorizontalDivider.NineSlice.Flags = NineSliceFlags.Center;
                    // Read from WindowBox.Default at the moment the template is first built.
                    p_defaultHorizontalDivider.NineSlice.CenterSprite.CopySettingsFrom(WindowBox.Default.NineSlice.TopSprite);
                }
                return p_defaultHorizontalDivider;
            }
            set { p_defaultHorizontalDivider = value; }
        }

        #endregion
        #region Create

        /// <summary>
        /// Creates a new <see cref="StaticWidget"/>.
        /// </summary>
        public StaticWidget Create()
        {
            return new StaticWidget(HorizontalDividerType.DefaultHorizontalDivider);
        }

        #endregion
    }
}
