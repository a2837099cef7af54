/*
 * Builds a button that shows one of four extra nine-slice indicators beside its text, picked by
 * selection state and by whether input is disabled. The constructor cuts an indicator rect out of
 * the normal-state nine slice through ToggleRectController, sends all four text renderers into the
 * remaining space, wires the visibility toggles and sets up auto-sizing. DefaultCheck and
 * DefaultRadio are lazily built static templates that differ only in their indicator sprites and
 * in EnableDeselect. The style constructor picks one of them through GetDefaultFor and copies its
 * settings, and CopySettingsFrom copies the base button settings plus the indicator slices and
 * rect controller.
 */
using System;
using System.Linq;
using Halfling.Gui.Components;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Toggles;
using Halfling.Serialization;

namespace Halfling.Gui
{
  //	Represents a toggle button widget.
  [ReflectiveSerialization( Explicit = true )]
  public partial class ToggleButton
    : SelectableButton
  {
    #region DefaultCheck

    /// <summary>
    /// Gets or sets the default check box style settings.
    /// </summary>
    /// <value>The default.</value>
    public static ToggleButton DefaultCheck
    {
      get
      {
        // Built on first read. Assigning null through the setter makes the next read build a fresh
        // template.
        if( p_defaultCheck == null )
        {
          // Passing null keeps the constructor from copying from a default, so building this
          // template cannot loop back into itself.
          p_defaultCheck = new ToggleButton( copySettingsFrom: null );
          // Shared button styling is copied first. All the overrides below come after it so the
          // copy does not overwrite them.
          p_defaultCheck.CopySettingsFrom( Button.Default );

          // The 24x24 indicator plus padding of 2 on each side needs 28 pixels, which leaves room
          // inside a height of 32.
          p_defaultCheck.Height = 32;

          // The state backgrounds keep only the Center flag, so they draw their center piece only.
          p_defaultCheck.StateNormalNineSlice.Flags = NineSliceFlags.Center;
          p_defaultCheck.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
          p_defaultCheck.StatePressedNineSlice.Flags = NineSliceFlags.Center;
          p_defaultCheck.StateDisabledNineSlice.Flags = NineSliceFlags.Center;

          // These four settings give a fixed 24x24 indicator anchored to the left of the
          // normal-state rect. ClipInnerRect keeps it inside that rect.
          p_defaultCheck.ToggleRectController.BorderPadding = new Borders( 2 );
          p_defaultCheck.ToggleRectController.InnerRectSize = new Geometry.Vector2D( 24, 24 );
          p_defaultCheck.ToggleRectController.InnerRectMode = InnerRectMode.Left;
          p_defaultCheck.ToggleRectController.ClipInnerRect = true;

          // The enabled indicators get the check sprites. The disabled variants below copy these
          // sprites, so this step must run first.
          p_defaultCheck.SelectedNineSlice.CenterSprite.CopyFrom( DefaultResources.CheckFull );
          p_defaultCheck.SelectedNineSlice.Flags = NineSliceFlags.Center;
          p_defaultCheck.DeselectedNineSlice.CenterSprite.CopyFrom( DefaultResources.CheckEmpty );
          p_defaultCheck.DeselectedNineSlice.Flags = NineSliceFlags.Center;

          // The disabled indicator reuses the selected sprite and is then tinted gray. That gives
          // a matching dimmed look without a separate resource.
          p_defaultCheck.SelectedDisabledNineSlice.CenterSprite.CopySettingsFrom(
              p_defaultCheck.SelectedNineSlice.CenterSprite
          );
          p_defaultCheck.SelectedDisabledNineSlice.CenterSprite.VertexColor = Graphics.Color.Gray;
          p_defaultCheck.SelectedDisabledNineSlice.Flags = NineSliceFlags.Center;
          p_defaultCheck.DeselectedDisabledNineSlice.CenterSprite.CopySettingsFrom(
              p_defaultCheck.DeselectedNineSlice.CenterSprite
          );
          p_defaultCheck.DeselectedDisabledNineSlice.CenterSprite.VertexColor = Graphics.Color.Gray;
          p_defaultCheck.DeselectedDisabledNineSlice.Flags = NineSliceFlags.Center;

          // Lets a click on a selected check box clear it again.
          p_defaultCheck.SelectionController.EnableDeselect = true;
        }
        return p_defaultCheck;
      }
      set
      {
        p_defaultCheck = value;
      }
    }

    #endregion
    #region DefaultRadio

    /// <summary>
    /// Gets or sets the default radio button style settings.
    /// </summary>
    /// <value>The default.</value>
    public static ToggleButton DefaultRadio
    {
      get
      {
        if( p_defaultRadio == null )
        {
          // Built with no source settings, for the same reason as the check template.
          p_defaultRadio = new ToggleButton( copySettingsFrom: null );
          p_defaultRadio.CopySettingsFrom( Button.Default );

          p_defaultRadio.Height = 32;

          p_defaultRadio.StateNormalNineSlice.Flags = NineSliceFlags.Center;
          p_defaultRadio.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
          p_defaultRadio.StatePressedNineSlice.Flags = NineSliceFlags.Center;
          p_defaultRadio.StateDisabledNineSlice.Flags = NineSliceFlags.Center;

          p_defaultRadio.ToggleRectController.BorderPadding = new Borders( 2 );
          p_defaultRadio.ToggleRectController.InnerRectSize = new Geometry.Vector2D( 24, 24 );
          p_defaultRadio.ToggleRectController.InnerRectMode = InnerRectMode.Left;
          p_defaultRadio.ToggleRectController.ClipInnerRect = true;

          // Same layout as the check template. Only the sprites and the deselect rule differ.
          p_defaultRadio.SelectedNineSlice.CenterSprite.CopyFrom( DefaultResources.RadioFull );
          p_defaultRadio.SelectedNineSlice.Flags = NineSliceFlags.Center;
          p_defaultRadio.DeselectedNineSlice.CenterSprite.CopyFrom( DefaultResources.RadioEmpty );
          p_defaultRadio.DeselectedNineSlice.Flags = NineSliceFlags.Center;

          p_defaultRadio.SelectedDisabledNineSlice.CenterSprite.CopySettingsFrom(
              p_defaultRadio.SelectedNineSlice.CenterSprite
          );
          p_defaultRadio.SelectedDisabledNineSlice.CenterSprite.VertexColor = Graphics.Color.Gray;
          p_defaultRadio.SelectedDisabledNineSlice.Flags = NineSliceFlags.Center;
          p_defaultRadio.DeselectedDisabledNineSlice.CenterSprite.CopySettingsFrom(
              p_defaultRadio.DeselectedNineSlice.CenterSprite
          );
          p_defaultRadio.DeselectedDisabledNineSlice.CenterSprite.VertexColor = Graphics.Color.Gray;
          p_defaultRadio.DeselectedDisabledNineSlice.Flags = NineSliceFlags.Center;

          // A selected radio button cannot be cleared by clicking it again.
          p_defaultRadio.SelectionController.EnableDeselect = false;
        }
        return p_defaultRadio;
      }
      set
      {
        p_defaultRadio = value;
      }
    }

    #endregion
    #region .ctor

    /// <summary>
    /// Initializes a new instance of the ToggleButton class.
    /// </summary>
    /// <param name="copySettingsFrom">The button to copy settings from.</param>
    public ToggleButton( ToggleButton copySettingsFrom )
      : base( copySettingsFrom: null )
    {
      // The indicator rect comes from the normal-state nine slice, so every state uses the same
      // indicator position.
      ToggleRectController = new InnerRectProvider( outerRectProvider: StateNormalNineSlice );
      // The remainder is sized from the largest of the four labels. The widest or tallest one sets
      // the size even though only one label is shown at a time.
      ToggleRectController.RemainderContentsDesiredSizeProvider = new DesiredSizeMultiProvider(
          operation: DesiredSizeMultiOperation.Max,
          providers: new IDesiredSizeProvider[]
          {
                StateNormalTextRenderer,
                StateHighlightedTextRenderer,
                StatePressedTextRenderer,
                StateDisabledTextRenderer
          }
      );

      // All four indicator slices draw inside the rect from ToggleRectController. They are
      // appended to the end of Components.
      SelectedNineSlice = new WidgetNineSlice( ToggleRectController );
      Components.Add( SelectedNineSlice );
      DeselectedNineSlice = new WidgetNineSlice( ToggleRectController );
      Components.Add( DeselectedNineSlice );
      SelectedDisabledNineSlice = new WidgetNineSlice( ToggleRectController );
      Components.Add( SelectedDisabledNineSlice );
      DeselectedDisabledNineSlice = new WidgetNineSlice( ToggleRectController );
      Components.Add( DeselectedDisabledNineSlice );

      // Shown only when the button is selected and the input state is outside Disabled and
      // InactiveDisabled. The ~ mask covers every other flag.
      ComponentToggles[ SelectedNineSlice ] = new AndToggle(
          new IToggle[]
          {
                new SelectionStateToggle( SelectionController, selectionState: true ),
                new InputStateToggle(
                    InputStateController,
                    toggleState: ~( Halfling.Gui.Components.Input.InputState.Disabled
                        | Halfling.Gui.Components.Input.InputState.InactiveDisabled )
                )
          }
      );
      // The deselected, enabled case. It is the same as above except that it needs the selection
      // to be false.
      ComponentToggles[ DeselectedNineSlice ] = new AndToggle(
          new IToggle[]
          {
                new SelectionStateToggle( SelectionController, selectionState: false ),
                new InputStateToggle(
                    InputStateController,
                    toggleState: ~( Halfling.Gui.Components.Input.InputState.Disabled
                        | Halfling.Gui.Components.Input.InputState.InactiveDisabled )
                )
          }
      );

      // The disabled variants use the same two flags without the complement. So for a given
      // selection, the enabled and disabled slices split on exactly those flags.
      ComponentToggles[ SelectedDisabledNineSlice ] = new AndToggle(
          new IToggle[]
          {
                new SelectionStateToggle( SelectionController, selectionState: true ),
                new InputStateToggle(
                    InputStateController,
                    toggleState: Halfling.Gui.Components.Input.InputState.Disabled
                        | Halfling.Gui.Components.Input.InputState.InactiveDisabled
                )
          }
      );
      ComponentToggles[ DeselectedDisabledNineSlice ] = new AndToggle(
          new IToggle[]
          {
                new SelectionStateToggle( SelectionController, selectionState: false ),
                new InputStateToggle(
                    InputStateController,
                    toggleState: Halfling.Gui.Components.Input.InputState.Disabled
                        | Halfling.Gui.Components.Input.InputState.InactiveDisabled
                )
          }
      );

      // The labels draw in the space left beside the indicator, so text never overlaps it.
      StateNormalTextRenderer.RectProvider = ToggleRectController.RemainderRectProvider;
      StateHighlightedTextRenderer.RectProvider = ToggleRectController.RemainderRectProvider;
      StatePressedTextRenderer.RectProvider = ToggleRectController.RemainderRectProvider;
      StateDisabledTextRenderer.RectProvider = ToggleRectController.RemainderRectProvider;

      // Desired size is the largest of the four state backgrounds plus the indicator controller's
      // own desired size, which includes the largest label in its remainder.
      AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(
          operation: DesiredSizeMultiOperation.Add,
          providers: new IDesiredSizeProvider[] {
                new DesiredSizeMultiProvider(
                    operation: DesiredSizeMultiOperation.Max,
                    providers: new IDesiredSizeProvider[] {
                        StateNormalNineSlice,
                        StateHighlightedNineSlice,
                        StatePressedNineSlice,
                        StateDisabledNineSlice
                    }
                ),
                ToggleRectController
          }
      );

      // A null source skips copying. The default templates rely on this when they build
      // themselves.
      if ( copySettingsFrom != null )
        CopySettingsFrom( copySettingsFrom );
    }

    /// <summary>
    /// Initializes a new instance of the ToggleButton class.
    /// </summary>
    /// <param name="style">The button style.</param>
    public ToggleButton( ToggleButton.Style style )
      : this( copySettingsFrom: GetDefaultFor( style ) )
    {
    }

    #endregion
    #region Methods

    /// <summary>
    /// Copies the settings from another button.
    /// </summary>
    /// <param name="other">The other button.</param>
    public void CopySettingsFrom( ToggleButton other )
    {
      // A null source is rejected here. Passing null to the constructor is the only way to skip
      // copying.
      if ( other == null )
        throw new ArgumentNullException( nameof( other ) );

      this.DoCopySettingsFrom(
          desiredCopier: base.CopySettingsFrom,
          other: other,
          myCopier: () =>
          {
            // Each of the four indicator slices takes the other button's settings, including the
            // sprites and gray tints set on the templates.
            SelectedNineSlice.CopySettingsFrom( other.SelectedNineSlice );
            DeselectedNineSlice.CopySettingsFrom( other.DeselectedNineSlice );
            SelectedDisabledNineSlice.CopySettingsFrom( other.SelectedDisabledNineSlice );
            DeselectedDisabledNineSlice.CopySettingsFrom( other.DeselectedDisabledNineSlice );
            // Copying the controller brings over the padding, indicator size, anchor mode and
            // clipping.
            ToggleRectController.CopySettingsFrom( other.ToggleRectController );
          }
      );
    }

    #endregion
    #region Helpers

    /// <summary>
    /// Gets the default toggle button for a particular style.
    /// </summary>
    /// <param name="style">The toggle button style.</param>
    /// <returns>The default toggle button for that style.</returns>
    private static ToggleButton GetDefaultFor( ToggleButton.Style style )
    {
      // Any Style value other than Check or Radio, such as an integer cast to the enum, throws
      // NotSupportedException.
      switch ( style )
      {
        case ToggleButton.Style.Check: return DefaultCheck;
        case ToggleButton.Style.Radio: return DefaultRadio;
        default: throw new NotSupportedException( $"Unknown style '{style}'." );
      }
    }

    #endregion
  }
}
