/*
 * Maps the Check and Radio toggle button styles to singleton widget types, each creating buttons
 * from a lazily built template. A template starts from ToggleButton's own default for the style,
 * sized 100 by 28, and can be replaced, or set to null to be rebuilt on the next read.
 */
using System;


namespace Halfling.Gui.Quick.WidgetTypes
{
  public static partial class ToggleButtonType
  {
    /// <summary>
    /// Any style other than Check or Radio, such as an integer cast to the enum, throws
    /// NotSupportedException.
    /// </summary>
    public static IQuickWidgetType<ToggleButton> GetTypeInstanceForStyle( ToggleButton.Style style )
    {
      switch( style ) {
      case( ToggleButton.Style.Check ): return Check.Instance;
      case( ToggleButton.Style.Radio ): return Radio.Instance;
      default:
        throw new NotSupportedException( $"Unknown style '{style}'." );
      }
    }

    public partial class Check
    {
      public static ToggleButton DefaultCheck
      {
        get
        {
          // Built only when unset, so a template assigned through the setter is returned as is,
          // without the 100 by 28 sizing.
          if( p_defaultCheck == null ) {
            p_defaultCheck = new ToggleButton( ToggleButton.DefaultCheck );
            p_defaultCheck.Width = 100;
            p_defaultCheck.Height = 28;
          }
          return p_defaultCheck;
        }
        set => p_defaultCheck = value;
      }

      static Check()
      {
        Instance = new Check();
      }

      private Check()
      {
      }

      public ToggleButton Create()
      {
        return new ToggleButton( DefaultCheck );
      }
    }

    public partial class Radio
    {
      public static ToggleButton DefaultRadio
      {
        get
        {
          if( p_defaultRadio == null ) {
            p_defaultRadio = new ToggleButton( ToggleButton.DefaultRadio );
            p_defaultRadio.Width = 100;
            p_defaultRadio.Height = 28;
          }
          return p_defaultRadio;
        }
        set => p_defaultRadio = value;
      }

      static Radio()
      {
        Instance = new Radio();
      }

      private Radio()
      {
      }

      /// <summary>
      /// Reads DefaultRadio, so the first button created also builds the template when none is set.
      /// </summary>
      public ToggleButton Create()
      {
        return new ToggleButton( DefaultRadio );
      }
    }
  }
}
