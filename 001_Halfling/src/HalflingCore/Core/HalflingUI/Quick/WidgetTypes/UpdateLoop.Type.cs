using System;
using Halfling.Gui;
using Halfling.Gui.Widgets;
using Halfling.Input;
using Halfling.Gui.InputHandling;
using Halfling.Codexes;
using Halfling.Gui.Layouts;
using Halfling.Gui.Quick;
using static Halfling.Gui.Quick.WidgetTypes.W;

namespace Halfling.Gui.Quick.WidgetTypes
{
  #region This Widget Type
  /// <summary>
  /// Base class for the Halfling vertical scroll bar.
  /// 
  /// NOTE: To use/customize the style of your vertical scroll bars, you must do so through the the DefaultVerticalScrollBar static member
  /// which holds an instance-based defaults for the type. Do not attempt to use static properties on the prototype VerticalScrollBar type instance unless
  /// you wish to modify /every/ Vertical scroll bar widget.
  /// 
  /// NOTE: [VERY IMPORTANT] VerticalScrollBars require that the Width and Height of the bar widget be set such that [fullWidth < fullHeight], because they will be rotated once 
  ///       they're moved to an actual vertical position. You can make them wider than one pixel if you wish, but if you don't want to deal with issues related to that right now, 
  ///       it's best to leave it at the default.
  /// </summary>
  public partial class VerticalScrollBarType
  {
    #region Internal Helpers & Data

    /// <summary>
    /// The underlying default data store for the VerticalScrollBar type instance.
    /// </summary>
    static ScrollBar p_defaultVerticalScrollBar;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructs a new VerticalScrollBarType type instance.
    /// </summary>
    VerticalScrollBarType() { }

    /// <summary>
    /// Creates the prototype VerticalScrollBarType type instance.
    /// </summary>
    static VerticalScrollBarType()
    {
      Instance = new VerticalScrollBarType();
    }

    #endregion

    #region Global Quick Properties

    /// <summary>
    /// Provides the default VerticalScrollBar that will be used to construct the VerticalScrollBar type instances when constructed using the prototype instance.
    /// 
    /// Unless you use a local type instance, this should be the property you customize when customizing your VerticalScrollBar instances.
    /// </summary>
    public static ScrollBar DefaultVerticalScrollBar
    {
      get
      {
        if (p_defaultVerticalScrollBar == null)
        {
          p_defaultVerticalScrollBar = new ScrollBar(ScrollBar.DefaultVertical);

          p_defaultVerticalScrollBar.Width = 28;
          p_defaultVerticalScrollBar.Height = 100;

          p_defaultVerticalScrollBar.Paddle.RectController.PaddlePixelSize = 28;
        }
        return p_defaultVerticalScrollBar;
      }
      set { p_defaultVerticalScrollBar = value; }
    }

    #endregion

    #region ForType Implementation

    /// <summary>
    /// The VerticalScrollBarType types uses only it's instance data; for all intents and purposes, it is a Prototype instance.
    /// </summary>
    public ScrollBar Create()
    {
      return new ScrollBar(DefaultVerticalScrollBar);
    }

    #endregion
  }
  #endregion
}
