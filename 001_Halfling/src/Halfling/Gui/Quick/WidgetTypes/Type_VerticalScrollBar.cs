namespace Halfling.Gui.Quick.WidgetTypes
{
  /// <summary>
  /// Quick widget type for creating TGUI scroll bar widgets.
  /// </summary>
  public class VerticalScrollBarType : IQuickWidgetType<ScrollBar>
  {
    public static readonly VerticalScrollBarType Instance = new VerticalScrollBarType();

    private static ScrollBar p_defaultVerticalScrollBar;
    private VerticalScrollBarType() { }

    /// <summary>
    /// Gets or sets the scroll bar widget used by <code>Create</code> for 
    /// initialization. By the time the object is returned by 
    /// <code>Create</code>, all static values of the default 
    /// <code>VerticalScrollBar</code> have been copied to the it.
    /// </summary>
    public static ScrollBar DefaultVerticalScrollBar
    {
      get
      {
        if (p_defaultVerticalScrollBar == null)
        {
          p_defaultVerticalScrollBar = new ScrollBar(ScrollBar.DefaultVertical);
          p_defaultVerticalScrollBar.Width = 28f;
          p_defaultVerticalScrollBar.Height = 100f;
          p_defaultVerticalScrollBar.Paddle.RectController.PaddlePixelSize = 28f;
        }
        return p_defaultVerticalScrollBar;
      }
      set
      {
        p_defaultVerticalScrollBar = value;
      }
    }

    public ScrollBar Create()
    {
      return new ScrollBar(DefaultVerticalScrollBar);
    }
  }
}
