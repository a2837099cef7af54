/*
 * Modal ship picker for loading, saving and buying ships. Show pushes the dialog onto App.Director
 * and, once that await returns, yields the chosen file path only when the response is Confirmed,
 * otherwise null. Each saved-ship library becomes a tab with a tiled list of ship icons.
 * _shipsLists and _saveFolders are filled in the same order as the tabs, so the selected tab index
 * picks both a list and its folder. The name field and the list selection update each other, and
 * the name text decides whether the okay button is enabled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using Halfling;
using Halfling.Application;
using Halfling.Collections;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.DataBinding;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.ToolTips;
using Halfling.Gui.Dialogs;
using Halfling.Input;
using Halfling.IO;
using Halfling.Network;
using Halfling.Platforms;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Bullets;
using ZennoVik.Ships;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Menus {
	class ShipDialog : DialogBase {
		const int DEFAULT_WIDTH = 800;
		const int DEFAULT_HEIGHT = 600;

		public enum DialogResponse { None, Confirmed, Canceled }

		readonly ShipDialogMode _mode;
		readonly List<ListBox<ImageListItem>> _shipsLists = new List<ListBox<ImageListItem>>();
		readonly List<AbsolutePath> _saveFolders = new List<AbsolutePath>();
		readonly WindowBox _window;
		readonly TabBox _tabBox;
		readonly Button _okayBtn;
		readonly TextEditField _shipName;
		/// <summary>
		/// Cost limit for Buy mode and for the green or red price on each tile; the default
		/// int.MaxValue makes every ship affordable.
		/// </summary>
		readonly int _maxCost;

		public DialogResponse Response { get; private set; }
		/// <summary>
		/// Combines the selected tab's folder with the typed name plus ".ship.png", so "Scout"
		/// becomes Scout.ship.png in that library's folder.
		/// </summary>
		public string ShipFilename => _saveFolders[GetSelectedTabIndex()] / (_shipName.Text + ".ship.png");
		public event EventHandler<EventArgs> Canceled;
		public event EventHandler<EventArgs> Confirmed;

		public static async Task<string> Show(ShipDialogMode mode, string defaultShipName = null, int maxCost = int.MaxValue) {
			var sd = new ShipDialog(mode, defaultShipName, maxCost);
			await App.Director.PushState(sd);
			return (sd.Response == DialogResponse.Confirmed) ? sd.ShipFilename : null;
		}

		public ShipDialog(ShipDialogMode mode, string defaultShipName = null, int maxCost = int.MaxValue) {
			_mode = mode;
			_maxCost = maxCost;

			var toolTipLabel = new ToolTipLabel { TextRenderer = { XmlFormatting = true } };
			AddDropTarget(toolTipLabel);
			ToolTipDisplay = toolTipLabel;

			_window = new WindowBox {
				Size = new IntVector2D(DEFAULT_WIDTH, DEFAULT_HEIGHT),
				TitleText = GetTitleText(mode),
			};
			_window.CloseButton.Hotkey = App.Keyboard.CreateHotkey(ViKey.Escape);
			_window.CloseButton.Clicked += OnCanceled;
			AddChild(_window);

			var mainLayout = new LayoutBox { AnchorRect = AnchorPresets.Fill, NineSlice = { Flags = NineSliceFlags.None } };
			mainLayout.Children.BorderPadding = new Borders(0, 0, 0, 10);
			mainLayout.DockedChildren.BorderPadding = new Borders(10);
			mainLayout.DockedChildren.WidgetPadding = new Vector2D(10, 10);
			_window.AddChild(mainLayout);

			var cancelConfirmLayout = new LayoutBox { DockMode = DockMode.Bottom, Height = 48, NineSlice = { Flags = NineSliceFlags.None } };
			cancelConfirmLayout.Children.BorderPadding = new Borders(0, 0, 10, 0);
			cancelConfirmLayout.DockedChildren.WidgetPadding = new Vector2D(10, 10);
			mainLayout.DockedChildren.Add(cancelConfirmLayout);

			// Starts disabled. Only the name field's TextChanged handler enables it, and
			// OnConfirmed checks the same flag.
			_okayBtn = new Button {
				DockMode = DockMode.Right,
				Width = 128,
				Text = GetOkayBtnText(mode),
				StateNormalTextRenderer = { XmlFormatting = true },
				StateHighlightedTextRenderer = { XmlFormatting = true },
				StatePressedTextRenderer = { XmlFormatting = true },
				StateDisabledTextRenderer = { XmlFormatting = true },
				Hotkey = App.Keyboard.CreateHotkey(ViKey.Enter),
				WidgetInputEnabled = false,
			};
			_okayBtn.Clicked += OnConfirmed;
			cancelConfirmLayout.DockedChildren.Add(_okayBtn);

			// The name field is active only in Save mode. It is limited to file-name characters
			// and at most 32 characters.
			_shipName = new TextEditField(TextEditField.Style.SingleLine) {
				AnchorRect = AnchorPresets.Fill,
				WidgetActive = (mode == ShipDialogMode.Save),
				StateEnabledTextRenderer = { FontSize = 32 },
			};
			_shipName.TextEditController.CharFilter = new CharFilter(CharFilters.FileName);
			_shipName.MaxTextLength = 32;
			cancelConfirmLayout.AddChild(_shipName);
			// ReSharper disable AccessToModifiedClosure
			_shipName.TextChanged += (a, b) => {
				// Keeps the list selection in step with the typed name: a matching tile in the
				// current tab is selected, otherwise the selection is cleared.
				SelectShipWithNameInCurrentTab(_shipName.Text);
				if (_mode == ShipDialogMode.Buy) {
					// In Buy mode the ship is looked up by its full file name. The button is
					// enabled only for a non-empty name whose prototype exists and costs no more
					// than _maxCost, and the cost is added as a second line of the button text.
					Ship p = SavedShipLibrary.GetSavedShip(ShipFilename)?.Prototype;
					_okayBtn.WidgetInputEnabled = (_shipName.Text.Length > 0) && (p != null) && (p.TotalBlueprintCost <= _maxCost);
					_okayBtn.Text = GetOkayBtnText(_mode) + ((p != null) ? "\n" + p.TotalBlueprintCost.ToXmlCostString(_maxCost) : "");
				}
				else _okayBtn.WidgetInputEnabled = (_shipName.Text.Length > 0);
			};
			// ReSharper restore AccessToModifiedClosure

			_tabBox = new TabBox { AnchorRect = AnchorPresets.Fill, NineSlice = { Flags = NineSliceFlags.None } };
			mainLayout.AddChild(_tabBox);

			foreach (SavedShipLibrary l in ZennoVikApp.Assets.SavedShipsLibraries) AddLibraryTab(l);
			_tabBox.TabsListBox.SelectionManager.WidgetSelected += OnSelectedTabChanged;
			if (_shipsLists.Count <= 1) {
				// If there is only 1 library, we don't need a tab bar.
				_tabBox.TabsListBox.WidgetActive = false;
			}
			// ReSharper disable once AccessToModifiedClosure
			if (defaultShipName != null) {
				// The field shows the name derived from defaultShipName, and the tab switches to
				// the first library with a tile whose text matches defaultShipName.
				_shipName.Text = Ship.GetNameFromFilename(defaultShipName);
				SelectShipWithNameInAnyTab(defaultShipName);
			}
		}

		void AddLibraryTab(SavedShipLibrary library) {
			ScrollBox tabBody = _tabBox.AddTab(library.Name);
			var shipsList = new ListBox<ImageListItem> {
				AnchorRect = AnchorPresets.Fill,
				NineSlice = { Flags = NineSliceFlags.None },
			};
			// Tiles run left to right from the top and wrap onto new rows.
			shipsList.Children.LayoutAlgorithm = LayoutAlgorithms.TileTopLeftHorizontalWrap;
			shipsList.Children.WidgetPadding = new Vector2D(5, 5);
			// Creates one 130x130 tile per saved ship in the library, showing its 128x128 icon and
			// its name.
			shipsList.Children.BindToData(library,
				(SavedShipLibrary.SavedShip savedShip) => {
					var widget = new ImageListItem(savedShip.Icon128x128) {
						Size = new Vector2D(130, 130),
						Text = savedShip.ShipName,
						StateNormalNineSlice = { Flags = NineSliceFlags.Mid | NineSliceFlags.TL |
							NineSliceFlags.TR | NineSliceFlags.BL | NineSliceFlags.BR },
						StateHighlightedNineSlice = { Flags = NineSliceFlags.Mid | NineSliceFlags.TL | NineSliceFlags.TR |
							NineSliceFlags.BL | NineSliceFlags.BR | NineSliceFlags.Border },
						StatePressedNineSlice = { Flags = NineSliceFlags.Mid | NineSliceFlags.TL | NineSliceFlags.TR |
							NineSliceFlags.BL | NineSliceFlags.BR | NineSliceFlags.Border },
						StateDisabledNineSlice = { Flags = NineSliceFlags.Mid | NineSliceFlags.TL |
							NineSliceFlags.TR | NineSliceFlags.BL | NineSliceFlags.BR | NineSliceFlags.Border },
						StateNormalTextRenderer = { HAlignment = HAlignment.Center, VAlignment = VAlignment.Bottom, AutoWrap = true },
						StateHighlightedTextRenderer = { HAlignment = HAlignment.Center, VAlignment = VAlignment.Bottom, AutoWrap = true },
						StatePressedTextRenderer = { HAlignment = HAlignment.Center, VAlignment = VAlignment.Bottom, AutoWrap = true },
						StateDisabledTextRenderer = { HAlignment = HAlignment.Center, VAlignment = VAlignment.Bottom, AutoWrap = true },
						ImageRectController = { InnerRectMode = InnerRectMode.Match },
					};
					// ReSharper disable once AccessToModifiedClosure
					widget.DoubleClicked += OnConfirmed;
					// Both price tags are green when the blueprint cost is within _maxCost and red
					// otherwise; with maxCost 1000, a ship costing 1200 shows in red.
					// Double-clicking a tile goes through OnConfirmed, just like the okay button.
					var priceLabel = new WidgetTextRenderer(widget.StateNormalNineSlice) {
						Text = string.Format("<{0}>{1}</{2}>\n<yellow>{3} crew</yellow>",
							(savedShip.Prototype.TotalBlueprintCost <= _maxCost) ? "green" : "red",
							savedShip.Prototype.TotalBlueprintCost.ToMoneyString(),
							(savedShip.Prototype.TotalBlueprintCost <= _maxCost) ? "green" : "red",
							savedShip.Prototype.BlueprintParts.TotalCrewCapacity),
						XmlFormatting = true,
						HAlignment = HAlignment.Left,
						VAlignment = VAlignment.Top,
						FontSize = 12
					};
					widget.Components.Add(priceLabel);
					return widget;
				});
			shipsList.SelectionManager.WidgetSelected += OnSelectedShipChanged;
			tabBody.AddChild(shipsList);

			// Both lists are added together, so index i of _shipsLists and of _saveFolders belongs
			// to the tab added here.
			_shipsLists.Add(shipsList);
			_saveFolders.Add(library.Folder);
		}

		void OnSelectedShipChanged(object sender, WidgetEventArgs e) {
			ListBox<ImageListItem> lb = _shipsLists[GetSelectedTabIndex()];
			// Copying the tile's name into the field drives the TextChanged handler, which updates
			// the okay button; deselecting clears the name.
			if (lb.SelectedWidget != null) _shipName.Text = lb.SelectedWidget.Text;
			else _shipName.Text = "";
		}

		void OnSelectedTabChanged(object sender, WidgetEventArgs e) {
			// Re-applies the current name to the newly shown tab, selecting a tile of the same
			// name there or clearing the selection.
			SelectShipWithNameInCurrentTab(_shipName.Text);
		}

		int GetSelectedTabIndex() {
			// Position of the selected tab among the tab widgets; both parallel lists are indexed
			// with it.
			return _tabBox.TabsListBox.Children.IndexOf(_tabBox.TabsListBox.SelectedWidget);
		}

		protected override void Pushed() {
			base.Pushed();
			// Centers the window on screen; an 800x600 window on a 1920x1080 screen is placed at
			// (560, 240).
			_window.Location = ScaledBoundsProvider.ScreenRect.Center - (_window.Size / 2);
		}

		void OnCanceled(object sender, EventArgs e) {
			// Response is set before popping, so it already reads Canceled when the dialog leaves
			// the director.
			Response = DialogResponse.Canceled;
			App.Director.PopState(this);
			Canceled?.Invoke(this, EventArgs.Empty);
		}

		async void OnConfirmed(object sender, EventArgs e) {
			// Double-clicking a tile reaches this handler without going through the button, so the
			// button's enabled state is checked here.
			if (!_okayBtn.WidgetInputEnabled) return;
			// Prompt the user to overwrite a file if required
			if ((_mode == ShipDialogMode.Save) && System.IO.File.Exists(ShipFilename)) {
				// Any answer but Okay in the overwrite prompt leaves the dialog open with no
				// response set.
				if (await TwoButtonDialog.Show("Overwrite existing ship?") != TwoButtonDialog.DialogResponse.Okay) return;
			}
			Response = DialogResponse.Confirmed;
			App.Director.PopState(this);
			Confirmed?.Invoke(this, EventArgs.Empty);
		}

		static string GetTitleText(ShipDialogMode mode) {
			switch(mode) {
				case ShipDialogMode.Load: return "Load Ship";
				case ShipDialogMode.Save: return "Save Ship";
				case ShipDialogMode.Buy: return "Buy Ship";
				// An unknown mode throws NotSupportedException, which makes the constructor fail.
				default: throw new NotSupportedException(string.Format("ShipDialogMode '{0}' is not supported.", mode));
			}
		}

		static string GetOkayBtnText(ShipDialogMode mode) {
			switch(mode) {
				case ShipDialogMode.Load: return "Load Ship";
				case ShipDialogMode.Save: return "Save Ship";
				case ShipDialogMode.Buy: return "Buy Ship";
				default: throw new NotSupportedException(string.Format("ShipDialogMode '{0}' is not supported.", mode));
			}
		}

		void SelectShipWithNameInCurrentTab(string name) {
			ListBox<ImageListItem> lb = _shipsLists[GetSelectedTabIndex()];
			// Matches tile text ignoring case under the current culture, so "scout" selects
			// "Scout"; with no match the selection becomes null.
			ImageListItem widget = lb.Children.FirstOrDefault(ili => ili.Text.Equals(name, StringComparison.CurrentCultureIgnoreCase));
			lb.SelectedWidget = widget;
		}

		void SelectShipWithNameInAnyTab(string name) {
			for(int i = 0; i < _shipsLists.Count; i++) {
				ListBox<ImageListItem> lb = _shipsLists[i];
				ImageListItem widget = lb.Children.FirstOrDefault(ili => ili.Text.Equals(name, StringComparison.CurrentCultureIgnoreCase));
				if (widget != null) {
					// Only the tab is switched, to the first library with a match; the tile itself
					// is not selected here.
					_tabBox.TabsListBox.SelectedWidget = _tabBox.TabsListBox.Children[i];
					break;
				}
			}
		}
	}
}
