using System;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Physics;
using Halfling.Rendering;

namespace Halfling.Gui.Quick.WidgetTypes
{
  /// <summary>
  /// Quick widget type for creating TGUI scroll box widgets.
  /// </summary>
  public class ScrollRegionType : IQuickWidgetType<ScrollBox<Widget>>
  {
    public static readonly ScrollRegionType Instance = new ScrollRegionType();

    private static ScrollBox p_defaultScrollRegion;
    private ScrollRegionType()
    {
    }

    /// <summary>
    /// Gets or sets the scroll-box widget used by <code>Create</code> for 
    /// initialization. By the time the object is returned by 
    /// <code>Create</code>, all static values of the default 
    /// <code>ScrollBox</code> have been copied to the it.
    /// </summary>
    public static ScrollBox DefaultScrollRegion
    {
      get
      {
        if (p_defaultScrollRegion == null)
        {
          p_defaultScrollRegion = new ScrollBox(
            ScrollBox.Default);
          p_defaultScrollRegion.Width = 100f;
          p_defaultScrollRegion.Height = 100f;
          p_defaultScrollRegion.NineSlice.Flags = NineSliceFlags.None;
          p_defaultScrollRegion.Children.WidgetPadding = new Vector2D(2f, 2f);
          p_defaultScrollRegion.ScrollBarController.ShowHorizontal = ScrollBarShowMode.WhenNeeded;
          p_defaultScrollRegion.ScrollBarController.ShowVertical = ScrollBarShowMode.WhenNeeded;
        }
        return p_defaultScrollRegion;
      }
      set
      {
        p_defaultScrollRegion = value;
      }
    }
    public ScrollBox<Widget> Create()
    {
      return new ScrollBox(
        DefaultScrollRegion);
    }
  }
}
