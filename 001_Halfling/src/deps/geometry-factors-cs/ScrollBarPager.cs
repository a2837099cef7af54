/*
 * A button that builds a rect controller from the required rect provider and adds it to its own
 * components. When another pager is given, its settings are copied in after that controller
 * exists, so the copy can reach it.
 */
using Halfling.Gui.Components.Rects;
using System;

namespace Halfling.Gui.Components.ScrollBars
{
    public class ScrollBarPager : Button
    {
        public WidgetSimpleRectController RectController { get; }

        public ScrollBarPager(ScrollBarPager copySettingsFrom, IRectProvider rectProvider) : base((Button)null)
        {
            if (rectProvider == null)
            {
                throw new ArgumentNullException(nameof(rectProvider));
            }

            RectController = new WidgetSimpleRectController(rectProvider);
            Components.Add(RectController);

            if (copySettingsFrom != null)
            {
                CopySettingsFrom(copySettingsFrom);
            }
        }

        public void CopySettingsFrom(ScrollBarPager other)
        {
            if (other == null)
            {
                throw new ArgumentNullException(nameof(other));
            }

            // The base button copy is passed in as a delegate, together with a callback that
            // copies the other pager's rect controller settings into this one's.
            this.DoCopySettingsFrom(
                c => base.CopySettingsFrom(c),
                other,
                () => this.RectController.CopySettingsFrom(other.RectController));
        }
    }
}
