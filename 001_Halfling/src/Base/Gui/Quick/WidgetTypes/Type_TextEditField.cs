using System;

namespace Halfling.Gui.Quick.WidgetTypes
{
  /// <summary>
  /// Quick widget type for creating TGUI text edit field widgets.
  /// </summary>
  public static class TextEditFieldType
  {
    /// <summary>
    /// Gets the Instance of the type associated with the widget's mode.
    /// </summary>
    public static IQuickWidgetType<TextEditField> GetTypeInstanceForMode(TextEditField.Mode mode)
    {
      switch (mode)
      {
        case TextEditField.Mode.SingleLine:
          return SingleLine.Instance;
        case TextEditField.Mode.SingleLinePassword:
          return SingleLinePassword.Instance;
        case TextEditField.Mode.MultiLine:
          return MultiLine.Instance;
        case TextEditField.Mode.MultiLineWrapped:
          return MultiLineWrapped.Instance;
        default:
          throw new NotSupportedException(
            string.Format("Unknown mode '{0}'.", mode));
      }
    }

    public class SingleLine : IQuickWidgetType<TextEditField>
    {
      public static readonly SingleLine Instance = 
        new SingleLine();

      private static TextEditField p_defaultSingleLine;

      private SingleLine()
      {
      }

      /// <summary>
      /// Gets or sets the single-line edit field widget used by 
      /// <code>Create</code> for initialization. By the time the object 
      /// is returned by <code>Create</code>, all static values of the 
      /// default <code>SingleLine</code> have been copied to the it.
      /// </summary>
      public static TextEditField DefaultSingleLine
      {
        get
        {
          if (p_defaultSingleLine == null)
          {
            p_defaultSingleLine = new TextEditField(
              TextEditField.DefaultSingleLine);
            p_defaultSingleLine.Width = 100f;
            p_defaultSingleLine.Height = 28f;
          }
          return p_defaultSingleLine;
        }
        set
        {
          p_defaultSingleLine = value;
        }
      }

      public TextEditField Create()
      {
        return new TextEditField(DefaultSingleLine);
      }
    }
    public class SingleLinePassword : IQuickWidgetType<TextEditField>
    {
      public static readonly SingleLinePassword Instance = 
        new SingleLinePassword();

      private static TextEditField p_defaultSingleLinePassword;

      private SingleLinePassword()
      {
      }

      /// <summary>
      /// Gets or sets the single-line edit field widget used by 
      /// <code>Create</code> for initialization. By the time the object 
      /// is returned by <code>Create</code>, all static values of the 
      /// default <code>SingleLinePassword</code> have been copied to the it.
      /// </summary>
      public static TextEditField DefaultSingleLinePassword
      {
        get
        {
          if (p_defaultSingleLinePassword == null)
          {
            p_defaultSingleLinePassword = new TextEditField(
              TextEditField.DefaultSingleLinePassword);
            p_defaultSingleLinePassword.Width = 100f;
            p_defaultSingleLinePassword.Height = 28f;
          }
          return p_defaultSingleLinePassword;
        }
        set
        {
          p_defaultSingleLinePassword = value;
        }
      }

      public TextEditField Create()
      {
        return new TextEditField(DefaultSingleLinePassword);
      }
    }
    public class MultiLine : IQuickWidgetType<TextEditField>
    {
      public static readonly MultiLine Instance = 
        new MultiLine();

      private static TextEditField p_defaultMultiLine;

      private MultiLine()
      {
      }

      /// <summary>
      /// Gets or sets the multi-line edit field widget used by 
      /// <code>Create</code> for initialization. By the time the object 
      /// is returned by <code>Create</code>, all static values of the 
      /// default <code>MultiLine</code> have been copied to the it.
      /// </summary>
      public static TextEditField DefaultMultiLine
      {
        get
        {
          if (p_defaultMultiLine == null)
          {
            p_defaultMultiLine = new TextEditField(
              TextEditField.DefaultMultiLine);
            p_defaultMultiLine.Width = 100f;
            p_defaultMultiLine.Height = 88f;
          }
          return p_defaultMultiLine;
        }
        set
        {
          p_defaultMultiLine = value;
        }
      }

      public TextEditField Create()
      {
        return new TextEditField(DefaultMultiLine);
      }
    }
    public class MultiLineWrapped : IQuickWidgetType<TextEditField>
    {
      public static readonly MultiLineWrapped Instance = 
        new MultiLineWrapped();

      private static TextEditField p_defaultMultiLineWrapped;

      private MultiLineWrapped()
      {
      }

      /// <summary>
      /// Gets or sets the wrapped multi-line edit field widget used by 
      /// <code>Create</code> for initialization. By the time the object 
      /// is returned by <code>Create</code>, all static values of the 
      /// default <code>MultiLineWrapped</code> have been copied to the it.
      /// </summary>
      public static TextEditField DefaultMultiLineWrapped
      {
        get
        {
          if (p_defaultMultiLineWrapped == null)
          {
            p_defaultMultiLineWrapped = new TextEditField(
              TextEditField.DefaultMultiLineWrapped);
            p_defaultMultiLineWrapped.Width = 100f;
            p_defaultMultiLineWrapped.Height = 88f;
          }
          return p_defaultMultiLineWrapped;
        }
        set
        {
          p_defaultMultiLineWrapped = value;
        }
      }

      public TextEditField Create()
      {
        return new TextEditField(DefaultMultiLineWrapped);
      }
    }
  }
}
