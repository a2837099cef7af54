using System;
using Halfling.Gui.Components.ToolTips;
using Halfling.Serialization;

namespace Halfling.Gui
{
	/// <summary>
	/// A label widget that displays the text of a tool tip source, driven by a tool tip display controller
	/// </summary>
	[SerializeContent(Explicit = true)]
	public partial class ToolTipLabel : Label, IToolTipDisplay
	{
		/// <summary>
		/// Get or set the default tool tip label; new tool tip labels will copy their settings from this one
		/// </summary>
		public static new ToolTipLabel Default
		{
			get
			{
				// if our current default is null, try to create the built-in basic theme default
				if (p_default == null)
				{
					p_default = new ToolTipLabel(null);
					p_default.CopySettingsFrom(Label.Default);
					p_default.NineSlice.Flags = NineSliceFlags.All;
					p_default.BlocksInput = true;
					p_default.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
					p_default.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
					p_default.AutoSize.MaxWidth = 200;
					p_default.TextRenderer.HAlignment = Graphics.Text.HAlignment.Left;
					p_default.TextRenderer.VAlignment = Graphics.Text.VAlignment.Top;
					p_default.TextRenderer.Padding = new Borders(4);
					p_default.ToolTipDisplayController.ClearTextWhenSourceCleared = false;
					p_default.ToolTipDisplayController.ToggleWidgetActive = true;
					p_default.ToolTipDisplayController.AutoPosition = true;
					p_default.ToolTipDisplayController.AutoRaise = true;
					p_default.ToolTipDisplayController.SourceCorner = Corner.TopRight;
					p_default.ToolTipDisplayController.ToolTipCorner = Corner.TopLeft;
					p_default.ToolTipDisplayController.PreferredHorizontalSpace = 200;
					p_default.ToolTipDisplayController.PreferredVerticalSpace = float.MaxValue;
					p_default.ToolTipDisplayController.Delay = (Timing.Time)0.5f;
					p_default.ToolTipDisplayController.PositionOffset = new Geometry.Vector2D(5, 0);
				}
				return p_default;
			}
			set
			{
				p_default = value;
			}
		}

		/// <summary>
		/// Tool tip display controller, providing access to some key settings of the display
		/// </summary>
		public Components.ToolTips.WidgetToolTipDisplayController ToolTipDisplayController { get; private set; }

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="copySettingsFrom"></param>
		public ToolTipLabel(ToolTipLabel copySettingsFrom) : base(null)
		{
			// add base widget components
			this.ToolTipDisplayController = new Components.ToolTips.WidgetToolTipDisplayController(this);
			this.Components.Add(this.ToolTipDisplayController);

			// if we have a label to copy settings from, then perform the copy
			if (copySettingsFrom != null)
			{
				CopySettingsFrom(copySettingsFrom);
			}
		}

		/// <summary>
		/// Ctor, plain, calls the custom ctor with the default settings
		/// </summary>
		public ToolTipLabel() : this(ToolTipLabel.Default)
		{
		}

		/// <summary>
		/// Copy properties of another widget instance to this one; the two widgets will then be equal in settings/features
		/// </summary>
		/// <param name="other">The other widget instance to copy settings from</param>
		/// <exception cref="ArgumentNullException">Argument exception, if the 'other' instance is null</exception>
		public void CopySettingsFrom(ToolTipLabel other)
		{
			if (other == null)
				throw new ArgumentNullException("other");

			// copy base widget settings
			DoCopySettingsFrom(base.CopySettingsFrom, other,
							   () =>
							   {
								   // lightweight component copies
								   this.ToolTipDisplayController.CopySettingsFrom(other.ToolTipDisplayController);
							   });
		}

		/// <summary>
		/// Assign the given tool tip source to this tip label widget's display controller
		/// </summary>
		/// <param name="source">The new tool tip source</param>
		public void SetToolTipSource(Components.ToolTips.IToolTipSource source)
		{
			// redirect
			this.ToolTipDisplayController.SetToolTipSource(source);
		}

		/// <summary>
		/// Clear the tool tip source, only when the current source matches the given one; NULLs are valid, they can match too
		/// </summary>
		/// <param name="currentSource">The current source expected; NULLs are valid</param>
		public void ClearToolTipSource(Components.ToolTips.IToolTipSource currentSource)
		{
			// redirect
			this.ToolTipDisplayController.ClearToolTipSource(currentSource);
		}
	}
}
