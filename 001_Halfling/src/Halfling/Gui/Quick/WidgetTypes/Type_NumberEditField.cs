namespace Halfling.Gui.Quick.WidgetTypes
{
  /// <summary>
  /// Quick widget type for creating TGUI text edit field widgets.
  /// </summary>
  public class NumberEditFieldType : IQuickWidgetType<TextEditField>
  {
    public static readonly NumberEditFieldType Instance = 
      new NumberEditFieldType();

    private static TextEditField p_defaultNumberEditField;

    private NumberEditFieldType()
    {
    }

    /// <summary>
    /// Gets or sets the single-line edit field widget used by 
    /// <code>Create</code> for initialization. By the time the object 
    /// is returned by <code>Create</code>, all static values of the 
    /// default <code>NumberEditField</code> have been copied to the it.
    /// </summary>
    public static TextEditField DefaultNumberEditField
    {
      get
      {
        if (p_defaultNumberEditField == null)
        {
          p_defaultNumberEditField = new TextEditField(
            TextEditField.DefaultSingleLine);
          p_defaultNumberEditField.Width = 100f;
          p_defaultNumberEditField.Height = 28f;
        }
        return p_defaultNumberEditField;
      }
      set
      {
        p_defaultNumberEditField = value;
      }
    }

    public TextEditField Create()
    {
      return new TextEditField(DefaultNumberEditField);
    }
  }
}
