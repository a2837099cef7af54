using System;
using Halfling.Geometry;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Droppers;
using Halfling.Gui.Components.Focus;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Toggles;
using Halfling.Serialization;

namespace Halfling.Gui
{
	/// <summary>
	/// A button that opens a list box under it: clicking the button opens the list, clicking outside closes it, and
	/// selecting an item can close the list and put the item's text on the button. An arrow at the right of the button
	/// shows whether the list is open.
	/// </summary>
	[ReflectiveSerialization(Explicit = true)]
	public class DropList<TChild> : Button where TChild : Widget, ISelectableWidget
	{
		#region Fields

		private static DropList<TChild> p_default;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a drop list, copying the settings of the given one if it is not null.
		/// </summary>
		public DropList(DropList<TChild> copySettingsFrom)
			: base(null)
		{
			ArrowRectController = new InnerRectProvider(StateNormalNineSlice);
			StateNormalTextRenderer.RectProvider = ArrowRectController.RemainderRectProvider;
			StateHighlightedTextRenderer.RectProvider = ArrowRectController.RemainderRectProvider;
			StatePressedTextRenderer.RectProvider = ArrowRectController.RemainderRectProvider;
			StateDisabledTextRenderer.RectProvider = ArrowRectController.RemainderRectProvider;

			ListBox = new ListBox<TChild>((ListBox<TChild>)null);
			ListBoxRectController = new WidgetRelativeRectController(this);
			ListBox.Components.Add(ListBoxRectController);

			FocusController = new WidgetMenuFocusController(new FocusedWidgetManager(), ListBox.Children);
			FocusController.ToggleTrigger = this;
			FocusController.Focused += OnListShown;
			Components.Add(FocusController);

			DropTargetController = new WidgetDropTargetController(FocusController);
			DropTargetController.DropTarget = ListBox;
			Components.Add(DropTargetController);

			ListShownNineSlice = new WidgetNineSlice(ArrowRectController);
			Components.Add(ListShownNineSlice);
			ListHiddenNineSlice = new WidgetNineSlice(ArrowRectController);
			Components.Add(ListHiddenNineSlice);
			ListHiddenDisabledNineSlice = new WidgetNineSlice(ArrowRectController);
			Components.Add(ListHiddenDisabledNineSlice);

			const InputState disabled = InputState.Disabled | InputState.InactiveDisabled;
			ComponentToggles[ListShownNineSlice] = new FocusStateToggle(FocusController, true);
			ComponentToggles[ListHiddenNineSlice] = new AndToggle(
				new FocusStateToggle(FocusController, false),
				new InputStateToggle(InputStateController, ~disabled));
			ComponentToggles[ListHiddenDisabledNineSlice] = new AndToggle(
				new FocusStateToggle(FocusController, false),
				new InputStateToggle(InputStateController, disabled));

			ListBox.SelectionManager.WidgetSelected += OnWidgetSelected;

			if (copySettingsFrom != null)
				CopySettingsFrom(copySettingsFrom);
		}

		/// <summary>
		/// Creates a drop list with the settings of <see cref="Default"/>.
		/// </summary>
		public DropList()
			: this(Default)
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the drop list whose settings new drop lists copy.
		/// </summary>
		public static new DropList<TChild> Default
		{
			get
			{
				if (p_default == null)
				{
					p_default = new DropList<TChild>(null);
					p_default.CopySettingsFrom(Button.Default);
				}
				return p_default;
			}
			set { p_default = value; }
		}

		/// <summary>Gets the rect provider that places the arrow at the right of the button; the text gets the remainder.</summary>
		public InnerRectProvider ArrowRectController { get; private set; }

		/// <summary>Gets the arrow shown while the list is open.</summary>
		public WidgetNineSlice ListShownNineSlice { get; private set; }

		/// <summary>Gets the arrow shown while the list is closed.</summary>
		public WidgetNineSlice ListHiddenNineSlice { get; private set; }

		/// <summary>Gets the arrow shown while the list is closed and the button disabled.</summary>
		public WidgetNineSlice ListHiddenDisabledNineSlice { get; private set; }

		/// <summary>Gets the list of items.</summary>
		public ListBox<TChild> ListBox { get; private set; }

		/// <summary>Gets the rect controller that places the list under the button.</summary>
		public WidgetRelativeRectController ListBoxRectController { get; private set; }

		/// <summary>Gets the controller of the button's focus: the list is open while the button has it.</summary>
		public WidgetMenuFocusController FocusController { get; private set; }

		/// <summary>Gets the controller that shows the list above the GUI while it is open.</summary>
		public WidgetDropTargetController DropTargetController { get; private set; }

		/// <summary>Gets or sets whether the button shows the text of the selected item.</summary>
		[Serialize(Optional = true)]
		public bool MatchTextToSelection { get; set; }

		/// <summary>Gets or sets whether selecting an item closes the list.</summary>
		[Serialize(Optional = true)]
		public bool HideListWhenSelected { get; set; }

		/// <summary>Gets or sets whether opening the list scrolls the selected item into the middle of the list.</summary>
		[Serialize(Optional = true)]
		public bool AutoCenterOnSelected { get; set; }

		/// <summary>Gets or sets the selected item of the list (null if none).</summary>
		public TChild SelectedWidget
		{
			get { return ListBox.SelectedWidget; }
			set { ListBox.SelectedWidget = value; }
		}

		#endregion

		#region Methods

		public void CopySettingsFrom(DropList<TChild> other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			DoCopySettingsFrom(base.CopySettingsFrom, other, delegate
			{
				ArrowRectController.CopySettingsFrom(other.ArrowRectController);
				ListShownNineSlice.CopySettingsFrom(other.ListShownNineSlice);
				ListHiddenNineSlice.CopySettingsFrom(other.ListHiddenNineSlice);
				ListHiddenDisabledNineSlice.CopySettingsFrom(other.ListHiddenDisabledNineSlice);
				FocusController.CopySettingsFrom(other.FocusController);
				DropTargetController.CopySettingsFrom(other.DropTargetController);
				ListBox.CopySettingsFrom(other.ListBox);
				ListBoxRectController.CopySettingsFrom(other.ListBoxRectController);
				MatchTextToSelection = other.MatchTextToSelection;
				HideListWhenSelected = other.HideListWhenSelected;
				AutoCenterOnSelected = other.AutoCenterOnSelected;
			});
		}

		/// <summary>Adds an item to the end of the list.</summary>
		public void AddChild(TChild child)
		{
			ListBox.Children.Add(child);
		}

		private void OnWidgetSelected(object sender, WidgetEventArgs e)
		{
			if (MatchTextToSelection && e.Widget is Button button)
				Text = button.Text;
			if (HideListWhenSelected)
				FocusController.RelinquishFocus();
		}

		private void OnListShown(object sender, EventArgs e)
		{
			if (!AutoCenterOnSelected)
				return;

			TChild selected = ListBox.SelectionManager.SelectedCount == 1 ? ListBox.SelectedWidget : null;
			if (selected == null)
				return;

			// Scroll so that the item is in view with half a view of margin above and below: it ends up in the middle.
			Rect itemRect = selected.LocalRect;
			float margin = Math.Max(0f, (ListBox.ScreenRect.Height - itemRect.Height) / 2f);
			ListBox.ScrollBarController.ScrollTo(itemRect, 0f, margin);
		}

		#endregion
	}
}
