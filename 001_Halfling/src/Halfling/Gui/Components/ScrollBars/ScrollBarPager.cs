using System;

using Halfling.Gui.Components.Rects;
using Halfling.Serialization;

namespace Halfling.Gui.Components.ScrollBars
{
    /// <summary>
    /// A ScrollBar pager widget for page up/down functionality.
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class ScrollBarPager : Button
    {
        /// <summary>
        /// Constructs a new pager widget.
        /// </summary>
        /// <param name="copySettingsFrom">The instance to copy settings from.</param>
        /// <param name="rectProvider">The rect provider.</param>
        public ScrollBarPager(ScrollBarPager copySettingsFrom, IRectProvider rectProvider) : base(null)
        {
            if (rectProvider == null)
            {
                throw new ArgumentNullException("rectProvider");
            }
            RectController = new WidgetSimpleRectController(rectProvider);
            RectController.ForceOverride = false;
            Components.Add(RectController);

            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        /// <summary>
        /// Copies the settings from another instance.
        /// </summary>
        /// <param name="other">The instance to copy from.</param>
        public void CopySettingsFrom(ScrollBarPager other)
        {
            if (other == null)
            {
                throw new ArgumentNullException("other");
            }

            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                RectController.CopySettingsFrom(other.RectController);
            });
        }
    }
}
