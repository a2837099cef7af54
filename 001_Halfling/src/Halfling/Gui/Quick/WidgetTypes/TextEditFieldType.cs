/*
 * Maps each TextEditField style to a singleton widget type whose Create builds a new field from a
 * template kept for that style. Each template is built lazily on first read from TextEditField's
 * own default for the style, then given a width and height. Assigning the property replaces the
 * template, and assigning null makes the next read build it again. Create reads the template
 * through the getter on each call, so it uses whatever template is current.
 */
using System;

namespace Halfling.Gui.Quick.WidgetTypes
{
  public static partial class TextEditFieldType
  {
    /// <summary>
    /// Returns the shared instance for the style; any value outside the four named members, such as
    /// an integer cast to the enum, throws NotSupportedException.
    /// </summary>
    public static IQuickWidgetType<TextEditField> GetTypeInstanceForStyle( TextEditField.Style style )
    {
      switch( style ) {
      case( TextEditField.Style.SingleLine )         : return SingleLine         .Instance;
      case( TextEditField.Style.SingleLinePassword ) : return SingleLinePassword .Instance;
      case( TextEditField.Style.MultiLine )          : return MultiLine          .Instance;
      case( TextEditField.Style.MultiLineWrapped )   : return MultiLineWrapped   .Instance;
      default:
        throw new NotSupportedException( $"Unknown style '{style}'." );
      }
    }

    public partial class SingleLine
    {
      public static TextEditField DefaultSingleLine
      {
        get
        {
          // The template is built only when the field is null, so a template stored through the
          // setter is returned unchanged, without this width and height; after null is stored, the
          // next read builds it again from TextEditField.DefaultSingleLine.
          if( p_defaultSingleLine == null ) {
            p_defaultSingleLine = new TextEditField( TextEditField.DefaultSingleLine );
            p_defaultSingleLine.Width = 100;
            p_defaultSingleLine.Height = 28;
          }
          return p_defaultSingleLine;
        }
        set => p_defaultSingleLine = value;
      }

      /// <summary>
      /// Runs before the class is first used, so Instance is set before GetTypeInstanceForStyle
      /// returns it; the private constructor below keeps code outside the class from making further
      /// instances.
      /// </summary>
      static SingleLine()
      {
        Instance = new SingleLine();
      }

      private SingleLine()
      {
      }

      /// <summary>
      /// Goes through the getter rather than the field, so the first call also builds the template
      /// if none is set.
      /// </summary>
      public TextEditField Create()
      {
        return new TextEditField( DefaultSingleLine );
      }
    }

    public partial class SingleLinePassword
    {
      public static TextEditField DefaultSingleLinePassword
      {
        get
        {
          if( p_defaultSingleLinePassword == null ) {
            p_defaultSingleLinePassword = new TextEditField( TextEditField.DefaultSingleLinePassword );
            p_defaultSingleLinePassword.Width = 100;
            p_defaultSingleLinePassword.Height = 28;
          }
          return p_defaultSingleLinePassword;
        }
        set => p_defaultSingleLinePassword = value;
      }

      static SingleLinePassword()
      {
        Instance = new SingleLinePassword();
      }

      private SingleLinePassword()
      {
      }

      public TextEditField Create()
      {
        return new TextEditField( DefaultSingleLinePassword );
      }
    }

    public partial class MultiLine
    {
      public static TextEditField DefaultMultiLine
      {
        get
        {
          if( p_defaultMultiLine == null ) {
            p_defaultMultiLine = new TextEditField( TextEditField.DefaultMultiLine );
            p_defaultMultiLine.Width = 100;
            // Three single-line heights of 28 plus 4, giving 88, against 28 for the single-line
            // styles.
            p_defaultMultiLine.Height = 3 * 28 + 4;
          }
          return p_defaultMultiLine;
        }
        set => p_defaultMultiLine = value;
      }

      static MultiLine()
      {
        Instance = new MultiLine();
      }

      private MultiLine()
      {
      }

      public TextEditField Create()
      {
        return new TextEditField( DefaultMultiLine );
      }
    }

    public partial class MultiLineWrapped
    {
      public static TextEditField DefaultMultiLineWrapped
      {
        get
        {
          if( p_defaultMultiLineWrapped == null ) {
            p_defaultMultiLineWrapped = new TextEditField( TextEditField.DefaultMultiLineWrapped );
            p_defaultMultiLineWrapped.Width = 100;
            // Same 88 height as MultiLine; only the TextEditField template it starts from differs.
            p_defaultMultiLineWrapped.Height = 3 * 28 + 4;
          }
          return p_defaultMultiLineWrapped;
        }
        set => p_defaultMultiLineWrapped = value;
      }

      static MultiLineWrapped()
      {
        Instance = new MultiLineWrapped();
      }

      private MultiLineWrapped()
      {
      }

      public TextEditField Create()
      {
        return new TextEditField( DefaultMultiLineWrapped );
      }
    }
  }
}
