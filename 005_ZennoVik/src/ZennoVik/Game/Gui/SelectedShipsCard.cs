/*
 * Shows a bottom-left, horizontally scrolling strip with one button per ship the player has
 * selected, plus a "..." menu with a self-destruct option. Before each input pass while the card
 * is active, it matches its buttons to the current selection: it drops buttons for ships no longer
 * selected, adds buttons for newly selected ones, and recomputes the width that auto-sizing grows
 * the card to. Clicking a button makes that ship the only selection, and a middle-click focuses
 * the camera on it. Self-destruct asks for confirmation unless that is suppressed, then triggers
 * every selected ship.
 */
using System;
using System.Collections.Generic;
using Halfling.Gui;
using Halfling.Gui.Dialogs;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Children;
using Halfling.Input;
using ZennoVik.Game.Cameras;
using ZennoVik.Ships;

namespace ZennoVik.Game.Gui {
	/// <summary>
	/// Represents the card that gets displayed to the user to indicate what the current selected ship is.
	/// </summary>
	class SelectedShipsCard : ScrollBox {
		private readonly GameRoot _game;
		/// <summary>
		/// Maps each displayed ship to its button; after every update its keys match the selected
		/// ships.
		/// </summary>
		private readonly Dictionary<Ship, ShipLogoButton> _shipButtons;
		/// <summary>
		/// Reused scratch list, because the dictionary cannot be changed while its keys are being
		/// enumerated.
		/// </summary>
		private readonly List<Ship> _toRemove;
		/// <summary>
		/// Holds the strip width computed in OnUpdatingUIState; combined by Max with the nine-slice
		/// and docked sizes, so the card only grows past its 350 minimum when the buttons need it.
		/// </summary>
		private readonly SimpleDesiredSizeProvider _desiredSizeProvider;
		private readonly MenuCategory _shipsMenu;
		public MenuCategory ShipsMenu {
			get {
				return _shipsMenu;
			}
		}

		public SelectedShipsCard (GameRoot game, GameGui gameGui, IRectProvider bounds)  {
			if (game == null) {
				throw new ArgumentNullException(nameof(game));
			}
			_game = game;
			_shipButtons = new Dictionary<Ship, ShipLogoButton>();
			_toRemove = new List<Ship>();
			_desiredSizeProvider = new SimpleDesiredSizeProvider();
			NineSlice.CenterSprite.VertexColor = new Halfling.Graphics.Color(0f, 0f, 0f, 0.6f);
			AnchorRect = AnchorPresets.BottomLeft;
			X = 10;
			Y = -124;
			Height = 114;
			Width = 350;
			AutoSize.AutoWidthMode = AutoSizeMode.GrowToFit;
			AutoSize.MinWidth = Width;
			AutoSize.Bounds = bounds;
			Children.LayoutAlgorithm = LayoutAlgorithms.TileTopLeftHorizontalWrap;
			Children.BorderPadding = new Borders(10);
			Children.WidgetPadding = new Halfling.Geometry.Vector2D(10, 10);
			DockedChildren.BorderPadding = new Borders(0, 0, 34, 0);
			ScrollBarController.ShowHorizontal = ScrollBarShowMode.Automatic;
			ScrollBarController.ShowVertical = ScrollBarShowMode.Never;
			AutoSize.DesiredSizeProvider = new DesiredSizeMultiProvider(
				DesiredSizeMultiOperation.Max,
				NineSlice, DockedChildren, _desiredSizeProvider);
			// Build the ship actions menu.
			_shipsMenu = new MenuCategory() {
				Text = "...",
				ToolTips = { Text = "Click for more options." },
				AnchorRect = AnchorPresets.TopRight,
				Rect = new Halfling.Geometry.Rect(-29, 5, 24, 24),
				AutoSize = {
					AutoWidthMode = AutoSizeMode.Never
				},
				StateNormalNineSlice = {
					Flags = NineSliceFlags.All
				},
				StateHighlightedNineSlice = {
					Flags = NineSliceFlags.All
				},
				StatePressedNineSlice = {
					Flags = NineSliceFlags.All
				},
				StateDisabledNineSlice = {
					Flags = NineSliceFlags.All
				}
			};
			// Keeps the top-right menu button out of the card's own auto-size calculation.
			_shipsMenu.AutoSize.IgnoreForParentAutoSize = true;
			Components.Add(new WidgetSingleChild<Widget>(NineSlice, _shipsMenu));
			var selfDestructOption = _shipsMenu.AddItem("Self Destruct", null, OnDestructClicked);
			selfDestructOption.ToolTips.Text = "Initiates the self-destruct sequence.";
			this.BeforeInputWhileActive(OnUpdatingUIState);
		}

		void OnUpdatingUIState (object sender, System.EventArgs e) {
			// Find all ship buttons that are no longer selected.
			foreach (Ship ship in _shipButtons.Keys) {
				if (!_game.PlayerInput.SelectedShips.Contains(ship)) {
					_toRemove.Add(ship);
				}
			}
			// Remove those ship buttons now.
			foreach (Ship ship in _toRemove) {
				Children.Remove(_shipButtons[ship]);
				_shipButtons.Remove(ship);
			}
			// Emptied so the next pass starts with no stale entries.
			_toRemove.Clear();
			// The 20 matches the 10-pixel top and bottom BorderPadding, so tiles fill the inner
			// height exactly; e.g. with 10-pixel nine-slice borders, 114 - 10 - 10 - 20 = 74.
			float tileHeight = Height - NineSlice.Borders.Top - NineSlice.Borders.Bottom - 20;
			// Now any selected ships without buttons should get them.
			foreach (Ship ship in _game.PlayerInput.SelectedShips) {
				if (!_shipButtons.ContainsKey(ship)) {
					var button = new ShipLogoButton(ship);
					button.Height = tileHeight;
					button.Width = button.Height;
					button.Text = ship.Metadata.ShipName;
					button.ToolTips.Text = "Click to select.";
					button.StateNormalNineSlice.Flags = NineSliceFlags.None;
					button.StateHighlightedNineSlice.Flags = NineSliceFlags.None;
					button.StatePressedNineSlice.Flags = NineSliceFlags.None;
					button.StateDisabledNineSlice.Flags = NineSliceFlags.None;
					// Each closure captures its own loop ship, so every button acts on the ship it
					// was made for.
					button.Clicked += (a, b) => {
						_game.PlayerInput.SelectSingleShip(ship, true);
					};
					button.ConfigureAltClick (MouseButton.Middle, (a,b) => {
						_game.Camera.ViewController.FocusOn (ship, Inputs.AppendShipSelection, true);
					});
					AddChild(button);
					_shipButtons.Add(ship, button);
				}
			}
			// Width is n tiles plus n-1 gaps plus left and right padding; e.g. 3 ships of 74 give
			// 222 + 20 + 20 = 262. With no ships it gives -10 + 20 = 10, and MinWidth keeps the
			// card at 350.
			_desiredSizeProvider.DesiredScreenWidth = tileHeight * _shipButtons.Count +
				Children.WidgetPadding.X * (_shipButtons.Count - 1) +
				Children.BorderPadding.Left + Children.BorderPadding.Right;
		}

		/// <summary>
		/// async void because it is an event handler; the dialog is awaited without blocking input.
		/// </summary>
		async void OnDestructClicked (object sender, System.EventArgs e) {
			// The flag is checked first, and || short-circuits, so with it set the dialog is never
			// shown.
			bool ignoreUI = Inputs.SuppressSelfDestructConfirmation;
			// Get confirmation.
			if (ignoreUI ||
				await TwoButtonDialog.Show("Destroy all of the selected ships? This is irreversible!",
					"DESTROY!!") == TwoButtonDialog.DialogResponse.Option1)
			{
				// Reads the selection after the dialog closes, so it destroys whatever is selected
				// at confirmation time.
				foreach (var ship in _game.PlayerInput.SelectedShips) {
					ship.SelfDestruct ((Halfling.Timing.Time)1.5f);
				}
			}
		}
	}
}
