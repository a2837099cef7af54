/*
 * Defines a widget that shows one of four nine-slice backgrounds depending on its input state. The
 * constructor creates the four nine-slices, an input state controller and its audio, then binds
 * each nine-slice to an InputStateToggle in ComponentToggles. Default lazily builds a shared grey
 * template, and the parameterless constructor copies it. CopySettingsFrom copies the base Widget
 * settings and then each owned component, and OnAfterSettingsCopied refreshes the toggles
 * afterwards.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui.Components.Audio;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Sizing;
using Halfling.Gui.Components.Toggles;
using Halfling.Resources;
using Halfling.Serialization;
using System;
using System.Linq;
using System.Numerics;
using Transform = Halfling.Math.Transform;

namespace Halfling.Gui
{
    /// <summary>
    /// A Widget which can change states to respond to user input
    /// </summary>
    [ReflectiveSerialization(Explicit = true)]
    public partial class DynamicWidget : Widget
    {

        #region Statics

        /// <summary>
        /// A DynamicWidget which responds to user input.
        /// </summary>
        public static new DynamicWidget Default
        {
            get
            {
                if (p_default == null)
                {
                    // Must pass null: the parameterless constructor reads Default, so calling it
                    // here while p_default is still null would recurse without end.
                    p_default = new DynamicWidget(null);
                    p_default.CopySettingsFrom(Widget.Default);
                    // The border pieces copy this sprite's settings and the center takes a darker
                    // grey. Normal is border 0.6 over center 0.4. Highlighted is 0.8 over 0.6, and
                    // pressed is 1.0 over 0.8, so each step is 0.2 brighter.
                    p_default.StateNormalNineSlice.CopyBordersFrom(new Sprite(null, new Graphics.Color(0.6f, 0.6f, 0.6f, 0.8f), Vector2D.Zero, Rect.Zero));
                    p_default.StateNormalNineSlice.CenterSprite.CopyFrom(new Sprite(null, new Graphics.Color(0.4f, 0.4f, 0.4f, 0.8f), Vector2D.Zero, Rect.Zero));
                    // A one-unit frame on every side with no bleed. With Flags All, every piece is
                    // drawn.
                    p_default.StateNormalNineSlice.Borders = new Borders(1, 1, 1, 1);
                    p_default.StateNormalNineSlice.Bleed = new Borders(0, 0, 0, 0);
                    p_default.StateNormalNineSlice.Flags = NineSliceFlags.All;

                    p_default.StateHighlightedNineSlice.CopyBordersFrom(new Sprite(null, new Graphics.Color(0.8f, 0.8f, 0.8f, 0.8f), Vector2D.Zero, Rect.Zero));
                    p_default.StateHighlightedNineSlice.CenterSprite.CopyFrom(new Sprite(null, new Graphics.Color(0.6f, 0.6f, 0.6f, 0.8f), Vector2D.Zero, Rect.Zero));
                    p_default.StateHighlightedNineSlice.Borders = new Borders(1, 1, 1, 1);
                    p_default.StateHighlightedNineSlice.Bleed = new Borders(0, 0, 0, 0);
                    p_default.StateHighlightedNineSlice.Flags = NineSliceFlags.All;

                    p_default.StatePressedNineSlice.CopyBordersFrom(new Sprite(null, new Graphics.Color(1f, 1f, 1f, 0.8f), Vector2D.Zero, Rect.Zero));
                    p_default.StatePressedNineSlice.CenterSprite.CopyFrom(new Sprite(null, new Graphics.Color(0.8f, 0.8f, 0.8f, 0.8f), Vector2D.Zero, Rect.Zero));
                    p_default.StatePressedNineSlice.Borders = new Borders(1, 1, 1, 1);
                    p_default.StatePressedNineSlice.Bleed = new Borders(0, 0, 0, 0);
                    p_default.StatePressedNineSlice.Flags = NineSliceFlags.All;

                    // Disabled reverses the pattern: the border at 0.3 is darker than the center
                    // at 0.4.
                    p_default.StateDisabledNineSlice.CopyBordersFrom(new Sprite(null, new Graphics.Color(0.3f, 0.3f, 0.3f, 0.8f), Vector2D.Zero, Rect.Zero));
                    p_default.StateDisabledNineSlice.CenterSprite.CopyFrom(new Sprite(null, new Graphics.Color(0.4f, 0.4f, 0.4f, 0.8f), Vector2D.Zero, Rect.Zero));
                    p_default.StateDisabledNineSlice.Borders = new Borders(1, 1, 1, 1);
                    p_default.StateDisabledNineSlice.Bleed = new Borders(0, 0, 0, 0);
                    p_default.StateDisabledNineSlice.Flags = NineSliceFlags.All;

                    // Input over this widget is always blocked from reaching widgets beneath it.
                    p_default.InputBlockMode = InputBlockMode.Always;
                }
                return p_default;
            }
            set
            {
                // Replaces the shared template that later parameterless constructions copy.
                // Assigning null makes the getter rebuild the grey template on next read.
                p_default = value;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of <see cref="DynamicWidget"/>
        /// </summary>
        /// <param name="copySettingsFrom">If not null, the newly created <see cref="DynamicWidget"/>'s settings will be a copy of these settings</param>
        public DynamicWidget(DynamicWidget copySettingsFrom) : base(null)
        {
            //StateNormalNineSlice.
            StateNormalNineSlice = new WidgetNineSlice(this);
            // Each nine-slice is registered as a component of this widget; which one actually
            // shows is decided by the toggles set up below.
            Components.Add(StateNormalNineSlice);

            //StateHighlightedNineSlice.
            StateHighlightedNineSlice = new WidgetNineSlice(this);
            Components.Add(StateHighlightedNineSlice);

            //StatePressedNineSlice.
            StatePressedNineSlice = new WidgetNineSlice(this);
            Components.Add(StatePressedNineSlice);

            //StateDisabledNineSlice.
            StateDisabledNineSlice = new WidgetNineSlice(this);
            Components.Add(StateDisabledNineSlice);

            //InputStateController.
            InputStateController = new WidgetInputStateController();
            Components.Add(InputStateController);

            //InputStateAudio.
            InputStateAudio = new WidgetInputStateAudio(InputStateController);
            // The audio is built on the same controller, so its sounds follow the same state
            // changes as the backgrounds.
            Components.Add(InputStateAudio);

            //DynamicWidget values...
            ComponentToggles[StateNormalNineSlice] = new InputStateToggle(InputStateController, InputState.Normal | InputState.Inactive);
            // No state flag is listed in two toggles. Normal also covers Inactive, Pressed covers
            // HotkeyPressed, and Disabled covers InactiveDisabled.
            ComponentToggles[StateHighlightedNineSlice] = new InputStateToggle(InputStateController, InputState.Highlighted);
            ComponentToggles[StatePressedNineSlice] = new InputStateToggle(InputStateController, InputState.Pressed | InputState.HotkeyPressed);
            ComponentToggles[StateDisabledNineSlice] = new InputStateToggle(InputStateController, InputState.Disabled | InputState.InactiveDisabled);

            // Settings are copied only after all components exist, because CopySettingsFrom writes
            // into each of them.
            if (copySettingsFrom != null)
                CopySettingsFrom(copySettingsFrom);
        }

        /// <inheritdoc cref="DynamicWidget(DynamicWidget)"/>
        public DynamicWidget() : this(Default)
        {
        }

        #endregion

        /// <summary>
        /// Copies all settings from another <see cref="DynamicWidget"/>
        /// </summary>
        public void CopySettingsFrom(DynamicWidget other)
        {
            // Unlike the constructor, where null simply keeps the freshly built components, a null
            // source here is an error.
            if (other == null)
                throw new ArgumentNullException(nameof(other));

            // The base Widget copier is passed in together with a lambda that copies this class's
            // own components one by one.
            DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
            {
                //StateNormalNineSlice.
                StateNormalNineSlice.CopySettingsFrom(other.StateNormalNineSlice);

                //StateHighlightedNineSlice.
                StateHighlightedNineSlice.CopySettingsFrom(other.StateHighlightedNineSlice);

                //StatePressedNineSlice.
                StatePressedNineSlice.CopySettingsFrom(other.StatePressedNineSlice);

                //StateDisabledNineSlice.
                StateDisabledNineSlice.CopySettingsFrom(other.StateDisabledNineSlice);

                //InputStateController.
                InputStateController.CopySettingsFrom(other.InputStateController);

                //InputStateAudio.
                InputStateAudio.CopySettingsFrom(other.InputStateAudio);
            });
        }

        /// <summary>
        /// The copied nine-slices and controller state can leave the wrong background enabled.
        /// Refreshing every toggle re-applies the current input state.
        /// </summary>
        protected override void OnAfterSettingsCopied()
        {
            //Update all of the ComponentToggles
            ComponentToggles.RefreshAll();
        }
    }
}
