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
  public class ScrollBoxType : IQuickWidgetType<ScrollBox<Widget>>
  {
    public static readonly ScrollBoxType Instance = new ScrollBoxType();

    private static ScrollBox p_defaultScrollBox;
    private ScrollBoxType()
    {
    }

    /// <summary>
    /// Gets or sets the scroll-box widget used by <code>Create</code> for 
    /// initialization. By the time the object is returned by 
    /// <code>Create</code>, all static values of the default 
    /// <code>ScrollBox</code> have been copied to the it.
    /// </summary>
    public static ScrollBox DefaultScrollBox
    {
      get
      {
        if (p_defaultScrollBox == null)
        {
          p_defaultScrollBox = new ScrollBox(
            ScrollBox.Default);
          p_defaultScrollBox.Width = 100f;
          p_defaultScrollBox.Height = 100f;
        }
        return p_defaultScrollBox;
      }
      set
      {
        p_defaultScrollBox = value;
      }
    }
    public ScrollBox<Widget> Create()
    {
      return new ScrollBox(
        DefaultScrollBox);
    }
  }
}
