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
  /// Base class for the Halfling standard single-line text field.
  /// 
  /// NOTE: To use/customize the style of your text edit fields, you must do so through the the DefaultXXXX static member
  /// which hold instance-based defaults for the type. Do not attempt to use static properties on the prototype TextEditField type instance unless
  /// you wish to modify /every/ text edit field widget.
  /// </summary>
  public static partial class TextEditFieldType
  {
    #region Style Lookup

    /// <summary>
    /// Returns the prototype type instance that matches the given TextEditField style.
    /// </summary>
    public static IQuickWidgetType<TextEditField> GetTypeInstanceForStyle(TextEditField.Style style)
    {
      switch (style)
      {
        case TextEditField.Style.SingleLine:
          return SingleLine.Instance;
        case TextEditField.Style.SingleLinePassword:
          return SingleLinePassword.Instance;
        case TextEditField.Style.MultiLine:
          return MultiLine.Instance;
        case TextEditField.Style.MultiLineWrapped:
          return MultiLineWrapped.Instance;
        default:
          throw new NotSupportedException(string.Format("Unknown style '{0}'.", style));
      }
    }

    #endregion

    #region This Style Type Instance

    /// <summary>
    /// The specific prototype type instance for our SingleLineT TextEditField widgets.
    /// </summary>

    public partial class SingleLine
    {
    #region Internal Helpers & Data

    /// <summary>
    /// The underlying default data store for the SingleLine type instance.
    /// </summary>
    static TextEditField p_defaultSingleLine;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructs a new SingleLine type instance.
    /// </summary>
    SingleLine() { }

    /// <summary>
    /// Creates the prototype SingleLine type instance.
    /// </summary>
    static SingleLine()
    {
      Instance = new SingleLine();
    }

    #endregion

    #region Global Quick Properties

    /// <summary>
    /// Provides the default SingleLine that will be used to construct the SingleLine type instances when constructed using the prototype instance.
    /// 
    /// Unless you use a local type instance, this should be the property you customize when customizing your SingleLine instances.
    /// </summary>
    public static TextEditField DefaultSingleLine
    {
      get
      {
        if (p_defaultSingleLine == null)
        {
          p_defaultSingleLine = new TextEditField(TextEditField.DefaultSingleLine);

          p_defaultSingleLine.Width = 100;
          p_defaultSingleLine.Height = 28;
        }
        return p_defaultSingleLine;
      }
      set { p_defaultSingleLine = value; }
    }

    #endregion

    #region ForType Implementation

    /// <summary>
    /// The SingleLineT types uses only it's instance data; for all intents and purposes, it is a Prototype instance.
    /// </summary>
    public TextEditField Create()
    {
      return new TextEditField(DefaultSingleLine);
    }

    #endregion
    }
    #endregion

    /// <summary>
    /// Base class for the Halfling standard single-line text field.
    /// 
    /// NOTE: To use/customize the style of your text edit fields, you must do so through the the DefaultXXXX static member
    /// which hold instance-based defaults for the type. Do not attempt to use static properties on the prototype TextEditField type instance unless
    /// you wish to modify /every/ text edit field widget.
    /// </summary>
    /// 
    /// <summary>
    /// The specific prototype type instance for our SingleLinePassword TextEditField widgets.
    /// </summary>

    public partial class SingleLinePassword
    {
    #region Internal Helpers & Data

    /// <summary>
    /// The underlying default data store for the SingleLinePassword type instance.
    /// </summary>
    static TextEditField p_defaultSingleLinePassword;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructs a new SingleLinePassword type instance.
    /// </summary>
    SingleLinePassword() { }

    /// <summary>
    /// Creates the prototype SingleLinePassword type instance.
    /// </summary>
    static SingleLinePassword()
    {
      Instance = new SingleLinePassword();
    }

    #endregion

    #region Global Quick Properties

    /// <summary>
    /// Provides the default SingleLinePassword that will be used to construct the SingleLinePassword type instances when constructed using the prototype instance.
    /// 
    /// Unless you use a local type instance, this should be the property you customize when customizing your SingleLinePassword instances.
    /// </summary>
    public static TextEditField DefaultSingleLinePassword
    {
      get
      {
        if (p_defaultSingleLinePassword == null)
        {
          p_defaultSingleLinePassword = new TextEditField(TextEditField.DefaultSingleLinePassword);

          p_defaultSingleLinePassword.Width = 100;
          p_defaultSingleLinePassword.Height = 28;
        }
        return p_defaultSingleLinePassword;
      }
      set { p_defaultSingleLinePassword = value; }
    }

    #endregion

    #region ForType Implementation

    /// <summary>
    /// The SingleLinePasswordT types uses only it's instance data; for all intents and purposes, it is a Prototype instance.
    /// </summary>
    public TextEditField Create()
    {
      return new TextEditField(DefaultSingleLinePassword);
    }

    #endregion
    }

    /// <summary>
    /// Base class for the Halfling standard multi-line text field.
    /// 
    /// NOTE: To use/customize the style of your text edit fields, you must do so through the the DefaultXXXX static member
    /// which hold instance-based defaults for the type. Do not attempt to use static properties on the prototype TextEditField type instance unless
    /// you wish to modify /every/ text edit field widget.
    /// </summary>
    /// 
    /// <summary>
    /// The specific prototype type instance for our MultiLine TextEditField widgets.
    /// </summary>

    public partial class MultiLine
    {
    #region Internal Helpers & Data

    /// <summary>
    /// The underlying default data store for the MultiLine type instance.
    /// </summary>
    static TextEditField p_defaultMultiLine;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructs a new MultiLine type instance.
    /// </summary>
    MultiLine() { }

    /// <summary>
    /// Creates the prototype MultiLine type instance.
    /// </summary>
    static MultiLine()
    {
      Instance = new MultiLine();
    }

    #endregion

    #region Global Quick Properties

    /// <summary>
    /// Provides the default MultiLine that will be used to construct the MultiLine type instances when constructed using the prototype instance.
    /// 
    /// Unless you use a local type instance, this should be the property you customize when customizing your MultiLine instances.
    /// </summary>
    public static TextEditField DefaultMultiLine
    {
      get
      {
        if (p_defaultMultiLine == null)
        {
          p_defaultMultiLine = new TextEditField(TextEditField.DefaultMultiLine);

          p_defaultMultiLine.Width = 100;
          p_defaultMultiLine.Height = 88;
        }
        return p_defaultMultiLine;
      }
      set { p_defaultMultiLine = value; }
    }

    #endregion

    #region ForType Implementation

    /// <summary>
    /// The MultiLineT types uses only it's instance data; for all intents and purposes, it is a Prototype instance.
    /// </summary>
    public TextEditField Create()
    {
      return new TextEditField(DefaultMultiLine);
    }

    #endregion
    }

    /// <summary>
    /// Base class for the Halfling standard wrapped multi-line text field.
    /// 
    /// NOTE: To use/customize the style of your text edit fields, you must do so through the the DefaultXXXX static member
    /// which hold instance-based defaults for the type. Do not attempt to use static properties on the prototype TextEditField type instance unless
    /// you wish to modify /every/ text edit field widget.
    /// </summary>
    /// 
    /// <summary>
    /// The specific prototype type instance for our MultiLineWrapped TextEditField widgets.
    /// </summary>

    public partial class MultiLineWrapped
    {
    #region Internal Helpers & Data

    /// <summary>
    /// The underlying default data store for the MultiLineWrapped type instance.
    /// </summary>
    static TextEditField p_defaultMultiLineWrapped;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructs a new MultiLineWrapped type instance.
    /// </summary>
    MultiLineWrapped() { }

    /// <summary>
    /// Creates the prototype MultiLineWrapped type instance.
    /// </summary>
    static MultiLineWrapped()
    {
      Instance = new MultiLineWrapped();
    }

    #endregion

    #region Global Quick Properties

    /// <summary>
    /// Provides the default MultiLineWrapped that will be used to construct the MultiLineWrapped type instances when constructed using the prototype instance.
    /// 
    /// Unless you use a local type instance, this should be the property you customize when customizing your MultiLineWrapped instances.
    /// </summary>
    public static TextEditField DefaultMultiLineWrapped
    {
      get
      {
        if (p_defaultMultiLineWrapped == null)
        {
          p_defaultMultiLineWrapped = new TextEditField(TextEditField.DefaultMultiLineWrapped);

          p_defaultMultiLineWrapped.Width = 100;
          p_defaultMultiLineWrapped.Height = 88;
        }
        return p_defaultMultiLineWrapped;
      }
      set { p_defaultMultiLineWrapped = value; }
    }

    #endregion

    #region ForType Implementation

    /// <summary>
    /// The MultiLineWrappedT types uses only it's instance data; for all intents and purposes, it is a Prototype instance.
    /// </summary>
    public TextEditField Create()
    {
      return new TextEditField(DefaultMultiLineWrapped);
    }

    #endregion
    }
  }
}
