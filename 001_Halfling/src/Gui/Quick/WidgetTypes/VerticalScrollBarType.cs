/*
 * Lazily builds one shared vertical scroll bar template and creates new scroll bars from it
 * through a single instance.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
  public partial class VerticalScrollBarType
  {
    public static ScrollBar DefaultVerticalScrollBar
    {
      get
      {
        // Assigning null through the setter makes the next read rebuild the 28 by 100 default.
        if( p_defaultVerticalScrollBar == null ) {
          p_defaultVerticalScrollBar = new ScrollBar( ScrollBar.DefaultVertical );
          p_defaultVerticalScrollBar.Width = 28;
          p_defaultVerticalScrollBar.Height = 100;
          p_defaultVerticalScrollBar.Paddle.RectController.PaddlePixelSize = 28;
        }
        return p_defaultVerticalScrollBar;
      }
      set => p_defaultVerticalScrollBar = value;
    }

    static VerticalScrollBarType()
    {
      Instance = new VerticalScrollBarType();
    }

    private VerticalScrollBarType()
    {
    }

    public ScrollBar Create()
    {
      // Each call builds from the current template, including one assigned through the setter.
      return new ScrollBar( DefaultVerticalScrollBar );
    }
  }
}
