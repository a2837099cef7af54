/*
 * A Button used as a scroll bar's pager area. Its placement comes from a
 * WidgetSimpleRectController built from the given rect provider, and an optional source pager's
 * settings are copied after construction.
 */
using System;
using System.Windows.Forms;
using Halfling.Mathz;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Fonts;
using Halfling.Serialization;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Toggles;

namespace Halfling.Gui.Components.ScrollBars
{
    [ReflectiveSerialization(Explicit = true)]
    public partial class ScrollBarPager : Button
    {
        #region Constructors

        public ScrollBarPager(ScrollBarPager copySettingsFrom, IRectProvider rectProvider) : base(null)
        {
            if (rectProvider == null) throw new ArgumentNullException(nameof(rectProvider));
            // The controller is created with ForceOverride set to false; copying settings
            // afterwards may replace that and the controller's other settings.
            RectController = new WidgetSimpleRectController(rectProvider) { ForceOverride = false };
            Components.Add(RectController);
            // Copying must follow controller creation, because CopySettingsFrom reaches into
            // RectController.
            if (copySettingsFrom != null) CopySettingsFrom(copySettingsFrom);
        }

        #endregion

        #region Methods

        public void CopySettingsFrom(ScrollBarPager other)
        {
            if (other == null) throw new ArgumentNullException(nameof(other));
            this.DoCopySettingsFrom(base.CopySettingsFrom, other, () => {
                // Copies the rect controller's settings onto this pager's own controller; the rect
                // provider given to the constructor is kept.
                RectController.CopySettingsFrom(other.RectController);
            });
        }

        #endregion
    }
}
