using System;
using Halfling.Graphics;
using Halfling.Gui.Components.Graphics;

namespace Halfling.Gui
{
    /// <summary>
    /// A simple widget with background. This kind of widget doesn't support scrolling.
    /// </summary>
    public partial class StaticWidget : Widget
    {
        #region Static methods and properties

        private static StaticWidget p_default = null;

        /// <summary>
        /// Default values for a newly created instance of this class. Only copy these values, never change them.       
        /// </summary>
        public static StaticWidget Default
        {
            get
            {
                if (p_default == null)
                {
                    p_default = new StaticWidget(null);                    
                    p_default.CopySettingsFrom(Widget.Default);

                    p_default.NineSlice.CopyBordersFrom(new Sprite(null, new Color(0.6f, 0.6f, 0.6f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
                    p_default.NineSlice.CenterSprite.CopyFrom(new Sprite(null, new Color(0.4f, 0.4f, 0.4f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
                    p_default.NineSlice.Borders = new Borders(1, 1, 1, 1);
                    p_default.NineSlice.Bleed = new Borders(0, 0, 0, 0);
                    p_default.NineSlice.Flags = NineSliceFlags.All;
                    p_default.BlocksInput = true;
                }
                return p_default;
            }
            set
            {
                p_default = value;
            }
        }

        #endregion

        #region Constructors and destructor

        /// <summary>
        /// Create a new instance
        /// </summary>
        public StaticWidget(StaticWidget copySettingsFrom) :
            base(null)
        {
            NineSlice = new WidgetNineSlice(this);
            Components.Add(NineSlice);

            if (copySettingsFrom != null) CopySettingsFrom(copySettingsFrom);
        }

        /// <summary>
        /// Create a new instance, copying its settings from default.
        /// </summary>
        public StaticWidget() :
            this(Default)
        {
        }

        #endregion

        #region Component copy handling

        /// <summary>
        /// Copy all settings from another instance
        /// </summary>
        /// <param name="other">Instance to copy settings from</param>
        /// <exception cref="System.ArgumentNullException">Parameter <paramref name="other"/> is null</exception>
        public void CopySettingsFrom(StaticWidget other)
        {
            if (other == null) throw new ArgumentNullException("other");

            DoCopySettingsFrom(
                (w) => { base.CopySettingsFrom(w); },
                other,
                () => 
                {
                    NineSlice.CopySettingsFrom(other.NineSlice);
                }
            );
        }
        #endregion
    }
}
