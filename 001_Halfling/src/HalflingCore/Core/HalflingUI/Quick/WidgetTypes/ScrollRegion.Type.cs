using System;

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
  /// Base class for the Halfling Scroll Region.
  /// 
  /// NOTE: To use/customize the style of your scroll bars, you must do so through the the DefaultScrollRegion static member
  /// which holds an instance-based defaults for the type. Do not attempt to use static properties on the prototype ScrollRegion type instance unless
  /// you wish to modify /every/ scroll bar in the system (not at all recommended).
  /// </summary>
  public partial class ScrollRegionType
  {
    #region Internal Helpers & Data

    /// <summary>
    /// The underlying default data store for the ScrollRegion type instance.
    /// </summary>
    static ScrollBox p_defaultScrollRegion;

    #endregion

    #region Constructor

    /// <summary>
    /// Constructs a new ScrollRegionType type instance.
    /// </summary>
    ScrollRegionType() { }

    /// <summary>
    /// Creates the prototype ScrollRegionType type instance.
    /// </summary>
    static ScrollRegionType()
    {
      Instance = new ScrollRegionType();
    }

    #endregion

    #region Global Quick Properties

    /// <summary>
    /// Provides the default ScrollRegion that will be used to construct the ScrollRegion type instances when constructed using the prototype instance.
    /// 
    /// Unless you use a local type instance, this should be the property you customize when customizing your ScrollRegion instances.
    /// </summary>
    public static ScrollBox DefaultScrollRegion
    {
      get
      {
        if (p_defaultScrollRegion == null)
        {
          p_defaultScrollRegion = new ScrollBox(ScrollBox.Default);

          p_defaultScrollRegion.Width = 100;
          p_defaultScrollRegion.Height = 100;
          p_defaultScrollRegion.NineSlice.Flags = NineSliceFlags.None;
          p_defaultScrollRegion.Children.WidgetPadding = new Geometry.Vector2D(2, 2);

          p_defaultScrollRegion.ScrollBarController.ShowHorizontal = ScrollBarShowMode.WhenNeeded;
          p_defaultScrollRegion.ScrollBarController.ShowVertical = ScrollBarShowMode.WhenNeeded;

          p_defaultScrollRegion.HorizontalScrollBar.SelfActive = false;
          p_defaultScrollRegion.VerticalScrollBar.SelfActive = false;
        }
        return p_defaultScrollRegion;
      }
      set { p_defaultScrollRegion = value; }
    }

    #endregion

    #region ForType Implementation

    /// <summary>
    /// The ScrollRegionType types uses only it's instance data; for all intents and purposes, it is a Prototype instance.
    /// </summary>
    public ScrollBox<Widget> Create()
    {
      return new ScrollBox(DefaultScrollRegion);
    }

    #endregion
  }
}
