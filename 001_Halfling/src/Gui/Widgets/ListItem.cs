/*
 * Builds a list row from a selectable button by adding a nine-slice drawn only while the item is
 * selected. The constructor inserts that nine-slice ahead of the normal-state text renderer and
 * rewires component toggles so the normal, highlighted and pressed backgrounds also require the
 * item to be unselected. The lazily built Default starts from the button default and sets row
 * height, left-aligned unwrapped padded text and a colored selected background, and disables
 * deselect on its selection controller.
 */
namespace Halfling.Gui
{
	using Components.Graphics;
	using Components.Selection;
	using Components.Toggles;
	using Geometry;
	using Graphics;
	using Graphics.Text;

	public partial class ListItem : SelectableButton
	{
		// PROPERTIES =========================================================
		#region Properties

		public static new ListItem Default
		{
			get
			{
				if (p_default == null)
				{
					// Passing null skips copying, since copying from Default here would recurse
					// into this getter.
					p_default = new ListItem(null);
					p_default.CopySettingsFrom(Button.Default);

					p_default.Height = 28;

					p_default.StateNormalNineSlice.Flags = NineSliceFlags.Center;
					p_default.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
					p_default.StatePressedNineSlice.Flags = NineSliceFlags.Center;
					p_default.StateDisabledNineSlice.Flags = NineSliceFlags.Center;

					p_default.StateNormalTextRenderer.HAlignment = HAlignment.Left;
					p_default.StateNormalTextRenderer.AutoWrap = false;
					p_default.StateNormalTextRenderer.Padding = new Borders(3);

					p_default.StateHighlightedTextRenderer.HAlignment = HAlignment.Left;
					p_default.StateHighlightedTextRenderer.AutoWrap = false;
					p_default.StateHighlightedTextRenderer.Padding = new Borders(3);

					p_default.StatePressedTextRenderer.HAlignment = HAlignment.Left;
					p_default.StatePressedTextRenderer.AutoWrap = false;
					p_default.StatePressedTextRenderer.Padding = new Borders(3);

					p_default.StateDisabledTextRenderer.HAlignment = HAlignment.Left;
					p_default.StateDisabledTextRenderer.AutoWrap = false;
					p_default.StateDisabledTextRenderer.Padding = new Borders(3);

					// The selected background starts as a copy of the normal one, then takes its
					// own border and center sprites with a null texture and separate colors; the
					// center color has half alpha.
					p_default.SelectedNineSlice.CopySettingsFrom(p_default.StateNormalNineSlice);
					p_default.SelectedNineSlice.CopyBordersFrom(new Sprite(null, new Color(1, 1, 0, 1), Vector2D.Zero, Rect.Zero));
					p_default.SelectedNineSlice.CenterSprite.CopyFrom(new Sprite(null, new Color(1, 1, 0, 0.5f), Vector2D.Zero, Rect.Zero));
					p_default.SelectedNineSlice.Flags = NineSliceFlags.Center;

					p_default.SelectionController.EnableDeselect = false;
				}

				return p_default;
			}

			set { p_default = value; }
		}

		#endregion

		// CONSTRUCTOR ========================================================
		#region Constructor

		public ListItem(ListItem copySettingsFrom)
			: base(null)
		{
			// Created first because the toggles and the settings copy below both refer to it.
			SelectedNineSlice = new WidgetNineSlice(this);

			this.Components.Insert(this.Components.IndexOf(StateNormalTextRenderer), SelectedNineSlice);

			this.ComponentToggles[SelectedNineSlice] = new SelectionStateToggle(SelectionController, true);
			// Each wrapper reads the existing toggle before replacing it, so the earlier state
			// condition still applies alongside the unselected check; the disabled background
			// keeps its original toggle.
			this.ComponentToggles[StateNormalNineSlice] = new AndToggle(
																	new SelectionStateToggle(SelectionController, false),
																	this.ComponentToggles[StateNormalNineSlice]);
			this.ComponentToggles[StateHighlightedNineSlice] = new AndToggle(
																	new SelectionStateToggle(SelectionController, false),
																	this.ComponentToggles[StateHighlightedNineSlice]);
			this.ComponentToggles[StatePressedNineSlice] = new AndToggle(
																	new SelectionStateToggle(SelectionController, false),
																	this.ComponentToggles[StatePressedNineSlice]);
			if (copySettingsFrom != null)
				CopySettingsFrom(copySettingsFrom);
		}

		public ListItem()
			: this(ListItem.Default)
		{
		}

		#endregion

		// METHODS ============================================================
		#region Methods

		public void CopySettingsFrom(ListItem other)
		{
			if (other == null)
				throw new System.ArgumentNullException("other");

			this.DoCopySettingsFrom(
				base.CopySettingsFrom,
				other,
				delegate
				{
					this.Height = other.Height; // the default's item height (Widget.CopySettingsFrom copies no rect)
					// Copies the selected background's settings so items built from a template
					// share its look.
					this.SelectedNineSlice.CopySettingsFrom(other.SelectedNineSlice);
				});
		}

		#endregion
	}
}
