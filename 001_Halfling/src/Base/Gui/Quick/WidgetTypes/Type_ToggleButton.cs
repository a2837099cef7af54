namespace Halfling.Gui.Quick.WidgetTypes
{
  /// <summary>
  /// Quick widget type for creating TGUI toggle button widgets.
  /// </summary>
  public class ToggleButtonType : IQuickWidgetType<ToggleButton>
  {
    public static readonly ToggleButtonType Instance = new ToggleButtonType();

    private static ToggleButton p_defaultToggleButton;
    private ToggleButtonType() { }

    /// <summary>
    /// Gets or sets the toggle button widget used by <code>Create</code> for 
    /// initialization. By the time the object is returned by 
    /// <code>Create</code>, all static values of the default 
    /// <code>ToggleButton</code> have been copied to the it.
    /// </summary>
    public static ToggleButton DefaultToggleButton
    {
      get
      {
        if (p_defaultToggleButton == null)
        {
          p_defaultToggleButton = new ToggleButton(ToggleButton.Default);
          p_defaultToggleButton.Width = 100f;
          p_defaultToggleButton.Height = 28f;
        }
        return p_defaultToggleButton;
      }
      set
      {
        p_defaultToggleButton = value;
      }
    }

    public ToggleButton Create()
    {
      return new ToggleButton(DefaultToggleButton);
    }
  }
}
