using Halfling.Gui;

namespace Halfling.Gui.Quick.WidgetTypes
{
  /// <summary>
  /// Quick widget type for creating TGUI progress bar widgets.
  /// </summary>
  public class ProgressBarType : IQuickWidgetType<ProgressBar>
  {
    public static readonly ProgressBarType Instance = new ProgressBarType();

    private static ProgressBar p_defaultProgressBar;
    private ProgressBarType() { }

    /// <summary>
    /// Gets or sets the progress bar widget used by <code>Create</code> for 
    /// initialization. By the time the object is returned by 
    /// <code>Create</code>, all static values of the default 
    /// <code>ProgressBar</code> have been copied to the it.
    /// </summary>
    public static ProgressBar DefaultProgressBar
    {
      get
      {
        if (p_defaultProgressBar == null)
        {
          p_defaultProgressBar = new ProgressBar(ProgressBar.Default);
          p_defaultProgressBar.Width = 100f;
          p_defaultProgressBar.Height = 28f;
        }
        return p_defaultProgressBar;
      }
      set
      {
        p_defaultProgressBar = value;
      }
    }

    public ProgressBar Create()
    {
      return new ProgressBar(DefaultProgressBar);
    }
  }
}
