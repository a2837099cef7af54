using System;
using System.Linq;

using Halfling.Gui;
using Halfling.Gui.Widgets;
using Halfling.Input;
using Halfling.Gui.InputHandling;
using Halfling.Utilities;
using Halfling.Events;
using Halfling.Codexes;
using Halfling.Gui.Layouts;
using Halfling.Gui.Quick;
using static Halfling.Gui.Quick.WidgetTypes.W;

namespace Halfling.Gui.Quick.WidgetTypes
{
  /// <summary>
  /// Base class for the Halfling checkbox.
  /// 
  /// NOTE: To use/customize the style of your check boxes, you must do so through the the DefaultCheck static member
  /// which holds an instance-based defaults for the type. Do not attempt to use static properties on the prototype CheckBox type instance unless
  /// you wish to modify /every/ check button widget.
  /// </summary>
  #region Style
  public static partial class ToggleButtonType
  {
    #region Style Lookup

    /// <summary>
    /// Returns the prototype type instance that matches the given ToggleButton style.
    /// </summary>
    public static IQuickWidgetType<ToggleButton> GetTypeInstanceForStyle(ToggleButton.Style style)
    {
      switch (style)
      {
        case ToggleButton.Style.Check:
          return Check.Instance;
        case ToggleButton.Style.Radio:
          return Radio.Instance;
        default:
          throw new NotSupportedException(string.Format("Unknown style '{0}'.", style));
      }
    }

    #endregion

    #region This Style Type Instance

    /// <summary>
    /// The specific prototype type instance for our Check ToggleButton widgets.
    /// </summary>

    public partial class Check
    {
      #region Internal Helpers & Data

      /// <summary>
      /// The underlying default data store for the Check type instance.
      /// </summary>
      static ToggleButton p_defaultCheck;

      #endregion

      #region Constructor

      /// <summary>
      /// Constructs a new Check type instance.
      /// </summary>
      Check() { }

      /// <summary>
      /// Creates the prototype Check type instance.
      /// </summary>
      static Check()
      {
        Instance = new Check();
      }

      #endregion

      #region Global Quick Properties

      /// <summary>
      /// Provides the default Check that will be used to construct the Check type instances when constructed using the prototype instance.
      /// 
      /// Unless you use a local type instance, this should be the property you customize when customizing your Check instances.
      /// </summary>
      public static ToggleButton DefaultCheck
      {
        get
        {
          if (p_defaultCheck == null)
          {
            p_defaultCheck = new ToggleButton(ToggleButton.DefaultCheck);

            p_defaultCheck.Width = 100;
            p_defaultCheck.Height = 28;
          }
          return p_defaultCheck;
        }
        set { p_defaultCheck = value; }
      }

      #endregion

      #region ForType Implementation

      /// <summary>
      /// The CheckT types uses only it's instance data; for all intents and purposes, it is a Prototype instance.
      /// </summary>
      public ToggleButton Create()
      {
        return new ToggleButton(DefaultCheck);
      }

      #endregion
    }

    #endregion

    /// <summary>
    /// Base class for the Halfling radio button.
    /// 
    /// NOTE: To use/customize the style of your radio buttons, you must do so through the the DefaultRadio static member
    /// which holds an instance-based defaults for the type. Do not attempt to use static properties on the prototype RadioButton type instance unless
    /// you wish to modify /every/ radio button widget.
    /// </summary>

    /// <summary>
    /// The specific prototype type instance for our Radio ToggleButton widgets.
    /// </summary>

    public partial class Radio
    {
      #region Internal Helpers & Data

      /// <summary>
      /// The underlying default data store for the Radio type instance.
      /// </summary>
      static ToggleButton p_defaultRadio;

      #endregion

      #region Constructor

      /// <summary>
      /// Constructs a new Radio type instance.
      /// </summary>
      Radio() { }

      /// <summary>
      /// Creates the prototype Radio type instance.
      /// </summary>
      static Radio()
      {
        Instance = new Radio();
      }

      #endregion

      #region Global Quick Properties

      /// <summary>
      /// Provides the default Radio that will be used to construct the Radio type instances when constructed using the prototype instance.
      /// 
      /// Unless you use a local type instance, this should be the property you customize when customizing your Radio instances.
      /// </summary>
      public static ToggleButton DefaultRadio
      {
        get
        {
          if (p_defaultRadio == null)
          {
            p_defaultRadio = new ToggleButton(ToggleButton.DefaultRadio);

            p_defaultRadio.Width = 100;
            p_defaultRadio.Height = 28;
          }
          return p_defaultRadio;
        }
        set { p_defaultRadio = value; }
      }

      #endregion

      #region ForType Implementation

      /// <summary>
      /// The RadioT types uses only it's instance data; for all intents and purposes, it is a Prototype instance.
      /// </summary>
      public ToggleButton Create()
      {
        return new ToggleButton(DefaultRadio);
      }

      #endregion
    }
    #endregion
  }
}
