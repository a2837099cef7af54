/*
 * Runs the creative game mode: a new game starts with the rules' starting money, and state
 * initialization builds the mode's GUI and subscribes to after-frame input and drag-enter events.
 * The GUI adds Remove and allegiance items to both ship menus, a New Ship button, a play-as menu
 * and toggleable toolboxes for each saved ship library, random ships and doodads. Ship removal
 * from the menu or the delete hotkey goes through RemoveSelectedShips. Dragged text is fetched as
 * an image, loaded as a ship and handed to a place-ship selection state so the player can position
 * it.
 */
using System;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Gui.Dialogs;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Windows;
using ZennoVik.Doodads;
using ZennoVik.Game.BountyMode.Gui;
using ZennoVik.Game.CreativeMode.Gui;
using ZennoVik.Game.CreativeMode.SelectionStates;
using ZennoVik.Game.Gui;
using ZennoVik.Ships;
using ZennoVik.Ships.Generators;
using System.Drawing;
using System.IO;
using System.Net;

namespace ZennoVik.Game.CreativeMode
{
	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "CreativeMode")]
	internal class CreativeModeManager : GameModeManager
	{
		/// <summary>
		/// Not added to any widget in this class; it only keys a PlaceShipState in SelectionStates,
		/// and selecting it enters placement after a drag-and-drop load.
		/// </summary>
		private ListItem _loadStateItem;

		public CreativeModeRules Rules
		{
			get { return ZennoVikApp.Rules.CreativeMode; }
		}

		public override bool AllowLastPartDeletion
		{
			get { return true; }
		}

		public CreativeModeManager()
		{
			// This constructor is needed for serialization.
		}

		public CreativeModeManager(GenericSerialReader reader)
			: base(reader)
		{
			// This method left intentionally blank!
		}

		public override bool AllowCullShip(Ship ship)
		{
			if (ship == null) throw new ArgumentNullException("ship");
			// Ships outside a game or not selected may always be culled; a selected ship is kept
			// only while the build toolbox is active, so a selected ship with the toolbox closed
			// can still be culled.
			return ship.Game == null || !ship.IsSelected || !Game.Gui.ShipGui.BuildToolbox.WidgetActive;
		}

		protected override void InitializeNewGame()
		{
			Game.PlayerState.Money = Rules.StartingMoney;
		}

		protected override void InitializeState()
		{
			// Create our user interface.
			CreateModeSpecificGui(Game.Gui);

			// Hook into user input.
			Game.Gui.AfterFrameInput += OnHandlingHotkeys;
			// Both handlers stay subscribed for the life of the GUI, as no unsubscription is done
			// here.
			Game.Gui.DragEnter += OnDragEnter;
		}

		private void CreateModeSpecificGui(GameGui guiRoot)
		{
			// The single-ship and multi-ship menus receive identical items, so both paths end in
			// RemoveSelectedShips.
			AddShipMenuItems(guiRoot.ShipGui.ShipMenu);
			AddShipMenuItems(guiRoot.ShipGui.ShipsMenu);

			Button newShipButton = new Button();
			newShipButton.AutoSize.AutoWidthMode = AutoSizeMode.UseWidthPadding;
			newShipButton.AutoSize.WidthPadding = 16;
			newShipButton.Text = "New Ship";
			newShipButton.ToolTips.Text = "Design a new ship!";
			newShipButton.Clicked += OnNewShipClicked;
			guiRoot.MenuBar.AddChild(newShipButton);

			foreach (SavedShipLibrary library in ZennoVikApp.Assets.SavedShipsLibraries)
				AddShipsToolbox(guiRoot, library);

			AddRandomShipsToolbox(guiRoot);
			AddDoodadsToolbox(guiRoot);

			guiRoot.MenuBar.AddChild(new PlayAsMenu(Game));

			_loadStateItem = new ListItem();
			_loadStateItem.SelectionController.SelectionManager = Game.Gui.StateSelectionManager;
			// The prototype starts null; OnDragEnter casts this entry back to PlaceShipState and
			// sets the loaded ship, so the entry must remain a PlaceShipState.
			Game.Gui.SelectionStates[_loadStateItem] = new PlaceShipState(Game, null);
		}

		private void AddShipMenuItems(MenuCategory shipMenu)
		{
			MenuItem removeShipButton = shipMenu.AddItem("Remove");
			removeShipButton.ToolTips.Text = "Removes the selected ship(s) from the game.\n\nHotkey: Delete\nHold Shift to suppress confirmation.";
			removeShipButton.Clicked +=
				(a, b) =>
				{
					RemoveSelectedShips();
				};

			shipMenu.MenuBox.AddChild(new ShipAllegianceMenu(Game));
		}

		private void AddShipsToolbox(GameGui guiRoot, SavedShipLibrary library)
		{
			// Create a new ships toolbox.
			ShipsToolbox shipsToolbox = new ShipsToolbox(Game, library);
			shipsToolbox.WidgetActive = false;
			shipsToolbox.Rect = new Rect(10, 50, 274, 500);
			guiRoot.RootWidget.AddChild(shipsToolbox);

			// Add a button to the menu bar to toggle the new toolbox.
			Button toolbarButton = new Button();
			toolbarButton.AutoSize.AutoWidthMode = AutoSizeMode.UseWidthPadding;
			toolbarButton.AutoSize.WidthPadding = 16;
			toolbarButton.Text = library.Name;
			toolbarButton.ToolTips.Text = "Place saved ship designs into the game.";
			toolbarButton.Clicked +=
				(a, b) =>
				{
					shipsToolbox.WidgetActive = !shipsToolbox.WidgetActive;
					// Raising after the toggle keeps a newly shown toolbox above the other
					// toolboxes, which share the same starting position.
					guiRoot.RootWidget.Children.RaiseToFront(shipsToolbox);
				};

			guiRoot.MenuBar.AddChild(toolbarButton);
		}

		private void AddRandomShipsToolbox(GameGui guiRoot)
		{
			// Create a new random ships toolbox.
			RandomShipsToolbox shipsToolbox = new RandomShipsToolbox(Game);
			shipsToolbox.WidgetActive = false;
			shipsToolbox.Rect = new Rect(10, 50, 324, 600);
			Game.Gui.RootWidget.AddChild(shipsToolbox);

			// Add a button to the menu bar to toggle the new toolbox.
			Button toolbarButton = new Button();
			toolbarButton.AutoSize.AutoWidthMode = AutoSizeMode.UseWidthPadding;
			toolbarButton.AutoSize.WidthPadding = 16;
			toolbarButton.Text = "Random Ships";
			toolbarButton.Clicked +=
				(a, b) =>
				{
					shipsToolbox.WidgetActive = !shipsToolbox.WidgetActive;
					guiRoot.RootWidget.Children.RaiseToFront(shipsToolbox);
				};

			guiRoot.MenuBar.AddChild(toolbarButton);
		}

		private void AddDoodadsToolbox(GameGui guiRoot)
		{
			// Create a new doodads toolbox.
			DoodadsToolbox doodadsToolbox = new DoodadsToolbox(Game);
			doodadsToolbox.WidgetActive = false;
			doodadsToolbox.Rect = new Rect(10, 50, 324, 600);
			Game.Gui.RootWidget.AddChild(doodadsToolbox);

			// Add a button to the menu bar to toggle the new toolbox.
			Button toolbarButton = new Button();
			toolbarButton.AutoSize.AutoWidthMode = AutoSizeMode.UseWidthPadding;
			toolbarButton.AutoSize.WidthPadding = 16;
			toolbarButton.Text = "Doodads";
			toolbarButton.ToolTips.Text = "Place miscellaneous doodads into the game.";
			toolbarButton.Clicked +=
				(a, b) =>
				{
					doodadsToolbox.WidgetActive = !doodadsToolbox.WidgetActive;
					guiRoot.RootWidget.Children.RaiseToFront(doodadsToolbox);
				};

			guiRoot.MenuBar.AddChild(toolbarButton);
		}

		private void OnHandlingHotkeys(object sender, EventArgs e)
		{
			// The delete hotkey is ignored while HasToolboxBlockingInput is set, so key presses
			// meant for a toolbox do not remove ships.
			if (!Game.Gui.ShipGui.HasToolboxBlockingInput)
			{
				if (Inputs.DeleteShip)
				{
					// Remove the selected ships from the game.
					RemoveSelectedShips();
				}
			}
		}

		/// <summary>
		/// Declared async void so event handlers can call it without awaiting; when
		/// SuppressDeleteShipConfirmation is set the condition short-circuits and no dialog is
		/// shown, otherwise only Option1 proceeds.
		/// </summary>
		private async void RemoveSelectedShips()
		{
			// Confirm the removal.
			if (Inputs.SuppressDeleteShipConfirmation ||
				await TwoButtonDialog.Show("Remove selected ship(s) from the game? This cannot be undone.", "Remove") == TwoButtonDialog.DialogResponse.Option1)
			{
				// The selection is read after the dialog completes, so it reflects what is
				// selected at confirmation time.
				foreach (Ship ship in Game.PlayerInput.SelectedShips)
					Game.Ships.Remove(ship, true);
			}
		}

		private void OnDragEnter(object sender, DragEventArgs e)
		{
			// Do we have a file  we can load?
			if (e.Text == null) return;

			try
			{
				// The dragged text is passed to WebRequest.Create as a URI, so the scheme of the
				// text decides how the image bytes are fetched.
				WebRequest web = WebRequest.Create(e.Text);
				using (WebResponse response = web.GetResponse())
				using (Stream stream = response.GetResponseStream())
				{
					Bitmap image = new Bitmap(stream);
					string name = Ship.GetNameFromFilename(e.Text);

					Ship ship = Ship.Load(ShipRules.Player, image, name, 0, true, false, false);

					((PlaceShipState)Game.Gui.SelectionStates[_loadStateItem]).SetShipPrototype(ship, true);
					_loadStateItem.IsSelected = true;

					// Accept is set only after the ship has loaded and placement has started.
					e.Accept = true;
				}
			}
			catch
			{
				// Any failure, whether a bad URI, a failed request, unreadable image data or a
				// failed ship load, lands here and leaves the drop unaccepted.
				OneButtonDialog.Show("There was an error loading the requested ship.");
			}
		}

		private void OnNewShipClicked(object sender, EventArgs e)
		{
			int playerIndex = Game.PlayerState.LocalPlayerIndex;

			// A negative local player index falls back to player 0; for example, -1 gives 0.
			Ship ship = new Ship(ShipRules.Player, "Unnamed Ship", playerIndex >= 0 ? playerIndex : 0);
			// The empty ship appears at the camera, is selected alone and the build toolbox is
			// opened so it can be designed immediately.
			ship.Location = Game.Camera.Location;
			Game.Ships.Add(ship);

			Game.PlayerInput.SelectSingleShip(ship, false);
			Game.Gui.ShipGui.BuildToolbox.WidgetActive = true;
		}
	}
}
