using System;
using Halfling.Graphics;
using Halfling.Gui.Components.Audio;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Toggles;
using Halfling.Serialization;

namespace Halfling.Gui
{
	/// <summary>
	/// DynamicWidget, implements a non-templated widget with a nine slice for each input state (normal, highlighted, pressed, disabled)
	/// 
	/// The nine slices are toggled by an input state controller, which also drives the input state audio of the widget.
	/// </summary>
	[SerializeContent(Explicit = true)]
	public partial class DynamicWidget : Widget
	{
		/// <summary>
		/// Get or set the default dynamic widget settings; new dynamic widgets will copy these settings upon creation
		/// </summary>
		public static new DynamicWidget Default
		{
			get
			{
				// if our current default is null, try to create the built-in basic theme default
				if (p_default == null)
				{
					p_default = new DynamicWidget(null);
					p_default.CopySettingsFrom(Widget.Default);
					p_default.StateNormalNineSlice.CopyBordersFrom(new Graphics.Sprite(null, new Color(0.6f, 0.6f, 0.6f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
					p_default.StateNormalNineSlice.CenterSprite.CopyFrom(new Graphics.Sprite(null, new Color(0.4f, 0.4f, 0.4f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
					p_default.StateNormalNineSlice.Borders = new Borders(1, 1, 1, 1);
					p_default.StateNormalNineSlice.Bleed = new Borders(0, 0, 0, 0);
					p_default.StateNormalNineSlice.Flags = NineSliceFlags.All;
					p_default.StateHighlightedNineSlice.CopyBordersFrom(new Graphics.Sprite(null, new Color(0.8f, 0.8f, 0.8f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
					p_default.StateHighlightedNineSlice.CenterSprite.CopyFrom(new Graphics.Sprite(null, new Color(0.6f, 0.6f, 0.6f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
					p_default.StateHighlightedNineSlice.Borders = new Borders(1, 1, 1, 1);
					p_default.StateHighlightedNineSlice.Bleed = new Borders(0, 0, 0, 0);
					p_default.StateHighlightedNineSlice.Flags = NineSliceFlags.All;
					p_default.StatePressedNineSlice.CopyBordersFrom(new Graphics.Sprite(null, new Color(1.0f, 1.0f, 1.0f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
					p_default.StatePressedNineSlice.CenterSprite.CopyFrom(new Graphics.Sprite(null, new Color(0.8f, 0.8f, 0.8f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
					p_default.StatePressedNineSlice.Borders = new Borders(1, 1, 1, 1);
					p_default.StatePressedNineSlice.Bleed = new Borders(0, 0, 0, 0);
					p_default.StatePressedNineSlice.Flags = NineSliceFlags.All;
					p_default.StateDisabledNineSlice.CopyBordersFrom(new Graphics.Sprite(null, new Color(0.3f, 0.3f, 0.3f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
					p_default.StateDisabledNineSlice.CenterSprite.CopyFrom(new Graphics.Sprite(null, new Color(0.4f, 0.4f, 0.4f, 0.8f), Geometry.Vector2D.Zero, Geometry.Rect.Zero));
					p_default.StateDisabledNineSlice.Borders = new Borders(1, 1, 1, 1);
					p_default.StateDisabledNineSlice.Bleed = new Borders(0, 0, 0, 0);
					p_default.StateDisabledNineSlice.Flags = NineSliceFlags.All;
					p_default.BlocksInput = true;
				}
				return p_default;
			}
			set => p_default = value;
		}

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="copySettingsFrom"></param>
		public DynamicWidget(DynamicWidget copySettingsFrom) : base(null)
		{
			// add base widget components
			this.StateNormalNineSlice = new WidgetNineSlice(this);
			this.Components.Add(this.StateNormalNineSlice);
			this.StateHighlightedNineSlice = new WidgetNineSlice(this);
			this.Components.Add(this.StateHighlightedNineSlice);
			this.StatePressedNineSlice = new WidgetNineSlice(this);
			this.Components.Add(this.StatePressedNineSlice);
			this.StateDisabledNineSlice = new WidgetNineSlice(this);
			this.Components.Add(this.StateDisabledNineSlice);
			this.InputStateController = new WidgetInputStateController();
			this.Components.Add(this.InputStateController);
			this.InputStateAudio = new WidgetInputStateAudio(this.InputStateController);
			this.Components.Add(this.InputStateAudio);
			this.ComponentToggles[this.StateNormalNineSlice] = new InputStateToggle(this.InputStateController, InputState.Normal);
			this.ComponentToggles[this.StateHighlightedNineSlice] = new InputStateToggle(this.InputStateController, InputState.Highlighted);
			this.ComponentToggles[this.StatePressedNineSlice] = new InputStateToggle(this.InputStateController, (InputState.Pressed | InputState.HotkeyPressed));
			this.ComponentToggles[this.StateDisabledNineSlice] = new InputStateToggle(this.InputStateController, InputState.Disabled);

			// if we have a widget to copy settings from, then perform the copy
			if (copySettingsFrom != null)
			{
				this.CopySettingsFrom(copySettingsFrom);
			}
		}

		/// <summary>
		/// Plain ctor, handles default style setup; calls the custom ctor
		/// </summary>
		public DynamicWidget() : this(DynamicWidget.Default)
		{
		}

		/// <summary>
		/// Copy properties of another widget instance to this one; the two widgets will then be equal in settings/features
		/// </summary>
		/// <param name="other">The other widget instance to copy settings from</param>
		/// <exception cref="ArgumentNullException">Argument exception, if the 'other' instance is null</exception>
		public void CopySettingsFrom(DynamicWidget other)
		{
			if (other == null)
				throw new ArgumentNullException("other");

			// copy base widget settings
			DoCopySettingsFrom(base.CopySettingsFrom, other,
							   () =>
							   {
								   // lightweight component copies
								   this.StateNormalNineSlice.CopySettingsFrom(other.StateNormalNineSlice);
								   this.StateHighlightedNineSlice.CopySettingsFrom(other.StateHighlightedNineSlice);
								   this.StatePressedNineSlice.CopySettingsFrom(other.StatePressedNineSlice);
								   this.StateDisabledNineSlice.CopySettingsFrom(other.StateDisabledNineSlice);
								   this.InputStateController.CopySettingsFrom(other.InputStateController);
								   this.InputStateAudio.CopySettingsFrom(other.InputStateAudio);
							   });
		}

		/// <summary>
		/// Immediate after-the-fact handler for when settings are copied; this needs to refresh the dynamic widget component toggle
		/// </summary>
		protected override void OnAfterSettingsCopied()
		{
			// after-the-fact refresh of the toggles
			this.ComponentToggles.RefreshAll();
		}
	}
}
