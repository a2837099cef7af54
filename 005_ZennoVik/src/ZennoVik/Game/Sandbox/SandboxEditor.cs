/*
 * Adds sandbox editing to an existing game state: an Editor drop menu, four toolboxes with
 * matching toolbar buttons, and a hidden button that selects ship placement when a ship is dragged
 * in. The constructor subscribes to the game state's events, builds the GUI, registers this
 * object's RPCs and then opens the ship-interface channel. Each ship gets a SandboxShipInterface
 * on its own sub-channel, created when the ship is added and closed when it is removed. Removing a
 * ship sends an RPC to the ship's owner, and only the owner removes it from the game root.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Drawing;
using System.IO;
using Halfling;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Input;
using Halfling.Network;
using Halfling.Network.Rpc;
using Halfling.Scene.Dim2;
using Halfling.Utilities;
using Halfling.Windows;
using ZennoVik.Game.Sandbox.Gui;
using ZennoVik.Game.Gui;
using ZennoVik.Game.Sandbox.SelectionStates;
using ZennoVik.Menus;
using ZennoVik.Networking;
using ZennoVik.Ships;

namespace ZennoVik.Game.Sandbox
{
	/// <summary>
	/// Holds no per-frame logic of its own; all behaviour runs from game-state events, GUI
	/// callbacks and incoming RPCs wired up in the constructor.
	/// </summary>
	class SandboxEditor
	{
		public GameState GameState { get; private set; }

		public SandboxRules Rules => ZennoVikApp.Rules.Sandbox;

		ListButton _buildTool, _shipsTool, _generatedShipsTool, _doodadsTool;
		BuildToolbox _buildToolbox;
		ShipsToolbox _shipsToolbox;
		GeneratedShipsToolbox _generatedShipsToolbox;
		DoodadsToolbox _doodadsToolbox;
		ListButton _loadStateBtn;

		/// <summary>
		/// True while the hidden loader button is selected, meaning a ship loaded by drag and drop
		/// is being placed rather than one of the four toolbar tools being in use.
		/// </summary>
		public bool IsShipDragStateSelected => _loadStateBtn.Selected;

		/// <summary>
		/// Splits the SandboxShipInterfaces channel into one sub-channel per ship, keyed by the
		/// ship's parts object ID; ThrowIfChannelNotOpen is turned off on it.
		/// </summary>
		readonly ChannelObjectIDSplitter _shipInterfacesChannel;
		/// <summary>
		/// Exactly one entry per ship present in the game root: added in OnShipAdded, removed in
		/// OnShipRemoving. GetSandboxInterfaceFor relies on this and throws for any ship missing
		/// from it.
		/// </summary>
		readonly Dictionary<Ship, SandboxShipInterface> _shipInterfaces = new Dictionary<Ship, SandboxShipInterface>();

		public SandboxEditor(GameState gameState)
		{
			if (gameState == null) { throw new ArgumentNullException(nameof(gameState)); }

			GameState = gameState;
			this.GameState.Viewport.AfterDraw += OnAfterDrawViewport;
			this.GameState.HandlingHotkeys += OnHandlingHotkeys;
			this.GameState.GameRoot.ShipAdded += OnShipAdded;
			this.GameState.GameRoot.ShipRemoving += OnShipRemoving;
			this.GameState.UpdatingUIState += OnUpdatingUIState;
			this.GameState.DragEnter += OnDragEnter;
			this.GameState.ShowingMenu += OnShowingMenu;
			this.GameState.ShowingShipContextMenu += OnShowingShipContextMenu;

			CreateGUI();

			// Binds this object's [Rpc] methods to the SandboxEditorRpcs channel and fills the
			// [RpcInvoker] fields, which is how _requestRemoveShipRpc gets a value despite being
			// declared null.
			var rpc = new RpcReflector(this.GameState.Messenger,
				this.GameState.Messenger.GetMulticastSplitter().OpenChannel(ZennovikMessageType.SandboxEditorRpcs),
				this.GameState.GameRoot.RpcSerializer, gameState.IsServer);
			rpc.RegisterRpcsFor(this);

			_shipInterfacesChannel = new ChannelObjectIDSplitter(this.GameState.Messenger.GetMulticastSplitter().OpenChannel(ZennovikMessageType.SandboxShipInterfaces))
			{
				ThrowIfChannelNotOpen = false
			};
			// Ships that already exist are passed through OnShipAdded so they get interfaces too.
			// This must run after _shipInterfacesChannel is assigned, because OnShipAdded opens a
			// sub-channel on it.
			foreach (var ship in gameState.GameRoot.Ships)
			{
				OnShipAdded(ship);
			}
		}

		/// <summary>
		/// Option1 repairs the ship to its blueprints and Option2 rewrites the blueprints from the
		/// ship's physical state; Cancel matches no case and changes nothing.
		/// </summary>
		public async void ShowRepairOrResetDialog(Ship ship)
		{
			if (ship == null) throw new ArgumentNullException(nameof(ship));

			var result = await ThreeOptionDialog.Show("The ship's physical state doesn't match its blueprints and was probably damaged. Before modifying the ship, you should either repair it to match its blueprints or reset its blueprints to match the ship.",
				"Repair", "Reset", "Cancel");
			switch (result)
			{
				case ThreeOptionDialog.DialogResponse.Option1:
					GetSandboxInterfaceFor(ship).RequestRepair();
					break;
				case ThreeOptionDialog.DialogResponse.Option2:
					GetSandboxInterfaceFor(ship).RequestMatchBlueprintsToPhysical();
					break;
			}
		}

		public void PauseIfNotContiguous(Ship ship)
		{
			if (ship == null) { throw new ArgumentNullException(nameof(ship)); }

			// If the ship isn't contiguous, pause the game
			ship.StructureContiguity.UpdateContiguity();
			// UpdateContiguity runs first so this check sees the current structure. A contiguous
			// ship never unpauses the game; this can only request a pause.
			if (!ship.StructureContiguity.IsContiguous)
			{
				GameState.Paused.RequestChange(true);
			}
		}

		public void RequestRemoveShip(Ship ship)
		{
			if (ship == null) { throw new ArgumentNullException(nameof(ship)); }

			// Let the ship's owner know we want to remove it
			_requestRemoveShipRpc.Invoke(ship,
				RpcReceivers.Single((int)ship.OwnerID));
		}

		public SandboxShipInterface GetSandboxInterfaceFor(Ship ship)
		{
			if (ship == null) { throw new ArgumentNullException(nameof(ship)); }

			// The dictionary indexer throws KeyNotFoundException for a ship that was never added
			// or has already been removed.
			return _shipInterfaces[ship];
		}

		void CreateGUI()
		{
			// Editor button
			var editorButton = new DropButton
			{
				DockMode = DockMode.Top,
				Size = new IntVector2D(70, 0),
				Text = "Editor",
				DrawFlags = DrawFlags.Fill | DrawFlags.Border | DrawFlags.Raised | DrawFlags.HoverHighlight,
				TargetPositionMode = DropTargetPositionMode.RightOfOwner,
			};
			GameState.AddMenuControl(editorButton);

			// Editor window
			var editorMenu = new Gui.EditorMenu(this);
			editorButton.Target = editorMenu;
			GameState.AddDropTarget(editorMenu);


			// Toolbars
			_buildToolbox = new BuildToolbox(this);
			GameState.AddDockedControl(_buildToolbox);
			_shipsToolbox = new ShipsToolbox(this);
			GameState.AddDockedControl(_shipsToolbox);
			_generatedShipsToolbox = new GeneratedShipsToolbox(this);
			GameState.AddDockedControl(_generatedShipsToolbox);
			_doodadsToolbox = new DoodadsToolbox(this);
			GameState.AddDockedControl(_doodadsToolbox);

			// Toolbar buttons
			_buildTool = new ListButton
			{
			    Size = new IntVector2D(50, 50),
			    DrawFlags = DrawFlags.Fill | DrawFlags.Border | DrawFlags.Raised | DrawFlags.HoverHighlight,
				ToolTipText = "Build Tool: Design &amp; build a new ship from scratch, or modify an existing ship.\n\nHotkey: F2",
				ToolTip = GameState.ToolTipLabel,
				Hotkey = Key.F2,
			};
			_buildTool.SelectedChanged += OnBuildToolSelectedChanged;
			GameState.AddToolBarButton(_buildTool);

			_shipsTool = new ListButton
			{
				Size = new IntVector2D(50, 50),
				DrawFlags = DrawFlags.Fill | DrawFlags.Border | DrawFlags.Raised | DrawFlags.HoverHighlight,
				ToolTipText = "Ships Tool: Place previously-designed ships into space.\n\nHotkey: F3",
				ToolTip = GameState.ToolTipLabel,
                Hotkey = Key.F3,
			};
			_shipsTool.SelectedChanged += OnShipsToolSelectedChanged;
			GameState.AddToolBarButton(_shipsTool);

			_generatedShipsTool = new ListButton
			{
				Size = new IntVector2D(50, 50),
				DrawFlags = DrawFlags.Fill | DrawFlags.Border | DrawFlags.Raised | DrawFlags.HoverHighlight,
				Text = "?",
				ToolTipText = "Random Ship Generator: Place randomly-generated ships into space.\n\nHotkey: F4",
				ToolTip = GameState.ToolTipLabel,
                Hotkey = Key.F4,
			};
			_generatedShipsTool.SelectedChanged += OnGeneratedShipsToolSelectedChanged;
			GameState.AddToolBarButton(_generatedShipsTool);

			_doodadsTool = new ListButton
			{
				Size = new IntVector2D(50, 50),
                DrawFlags = DrawFlags.Fill | DrawFlags.Border | DrawFlags.Raised | DrawFlags.HoverHighlight,
				ToolTipText = "Doodads Tool: Place miscellaneous objects such as asteroids into space.\n\nHotkey: F5",
				ToolTip = GameState.ToolTipLabel,
                Hotkey = Key.F5,
			};
			_doodadsTool.SelectedChanged += OnDoodadsToolSelectedChanged;
			GameState.AddToolBarButton(_doodadsTool);

			// Ship tool state-loader: loading a ship changes it to this state in a
			// selection group with the above tools and unselects all of them.
			_loadStateBtn = new ListButton
			{
				DrawFlags = DrawFlags.None,
				Size = IntVector2D.Zero,
				InputTransparent = true,
			};
			// Because it shares the state selection group with the tool buttons, selecting it
			// deselects all four tools. Its PlaceShipState starts with a null prototype until a
			// dropped ship supplies one.
			GameState.StateSelectionGroup.Add(_loadStateBtn);
			GameState.SelectionStates[_loadStateBtn] = new PlaceShipState(this, null);
		}

		/// <summary>
		/// The four SelectedChanged handlers follow the same pattern: visibility tracks Selected on
		/// every change, but the default tool is picked only when the button becomes selected, not
		/// when it is deselected.
		/// </summary>
		void OnBuildToolSelectedChanged(object sender, PropertyChangedEventArgs e)
		{
			_buildToolbox.Visible = _buildTool.Selected;
			if (_buildTool.Selected)
			{
				_buildToolbox.SelectDefaultTool();
			}
		}

		void OnShipsToolSelectedChanged(object sender, PropertyChangedEventArgs e)
		{
			_shipsToolbox.Visible = _shipsTool.Selected;
			if (_shipsTool.Selected)
			{
				_shipsToolbox.SelectDefaultTool();
			}
		}

		void OnGeneratedShipsToolSelectedChanged(object sender, PropertyChangedEventArgs e)
		{
			_generatedShipsToolbox.Visible = _generatedShipsTool.Selected;
			if (_generatedShipsTool.Selected)
			{
				_generatedShipsToolbox.SelectDefaultTool();
			}
		}

		void OnDoodadsToolSelectedChanged(object sender, PropertyChangedEventArgs e)
		{
			_doodadsToolbox.Visible = _doodadsTool.Selected;
			if (_doodadsTool.Selected)
			{
				_doodadsToolbox.SelectDefaultTool();
			}
		}

		/// <summary>
		/// On each UI state update, each toolbar button's sprite is set from its toolbox's current
		/// tool.
		/// </summary>
		void OnUpdatingUIState(object sender, EventArgs e)
		{
			// Update tool button sprites
			_buildToolbox.SetSpriteToCurrentTool(_buildTool);
			_shipsToolbox.SetSpriteToCurrentTool(_shipsTool);
			_generatedShipsToolbox.SetSpriteToCurrentTool(_generatedShipsTool);
			_doodadsToolbox.SetSpriteToCurrentTool(_doodadsTool);
		}

		/// <summary>
		/// Runs after the viewport has drawn, so every ship's editor overlay is drawn over the
		/// scene.
		/// </summary>
		void OnAfterDrawViewport(object sender, DrawEventArgs e)
		{
			// Render editor overlays for ships
			foreach (var ship in GameState.GameRoot.Ships)
			{
				ship.Renderer.DrawEditorOverlay(this.Rules);
			}
		}

		void OnHandlingHotkeys(object sender, EventArgs e)
		{
			// Shift+Delete also matches here; the Shift key is checked again inside RemoveShips,
			// where it skips the confirmation dialog. Ctrl+R repairs every selected ship without
			// asking.
			if (App.Keyboard.KeysWerePressed(Key.Delete) ||
				App.Keyboard.KeysWerePressed(Key.Shift, Key.Delete))
			{
				RemoveShips(GameState.SelectedShips);
			}
			if (App.Keyboard.KeysWerePressed(Key.Control, Key.R))
			{
				foreach (var ship in GameState.SelectedShips)
				{
					GetSandboxInterfaceFor(ship).RequestRepair();
				}
			}
		}

		/// <summary>
		/// The dropped text is treated as a URI, fetched with WebRequest and decoded as a bitmap,
		/// which Ship.Load turns into a ship owned by the local messenger's unique ID. The loaded
		/// ship becomes the placement prototype and the hidden loader button is selected. Any
		/// failure along the way (bad URI, failed request, data that is not an image, or a failed
		/// load) shows an error dialog, and e.Accept stays false.
		/// </summary>
		void OnDragEnter(object sender, DragEventArgs e)
		{
			if (e.Text == null)
				return;
			try
			{
				var request = WebRequest.Create(e.Text);
				using (var response = request.GetResponse())
				using (var stream = response.GetResponseStream())
				{
					var bitmap = new Bitmap(stream);
					var name = Ship.GetNameFromFilename(e.Text);
					var ship = Ship.Load(ShipRules.Player, name, (OwnerID)GameState.Messenger.UniqueID, 0, bitmap, true);

					((PlaceShipState)GameState.SelectionStates[_loadStateBtn]).SetShipPrototype(ship);
					_loadStateBtn.Selected = true;
					e.Accept = true;
				}
			}
			catch
			{
				MessageDialog.Show("There was an error loading the requested ship.", "Okay");
			}
		}

		/// <summary>
		/// The pause check comes first, so a broken ship pauses the game as soon as it appears.
		/// Dictionary.Add throws if the same ship is added twice.
		/// </summary>
		void OnShipAdded(Ship ship)
		{
			PauseIfNotContiguous(ship);

			var shipInterface = new SandboxShipInterface(this, ship, _shipInterfacesChannel.OpenChannel(ship.Parts.ObjectID), GameState.Messenger);
			_shipInterfaces.Add(ship, shipInterface);
		}

		/// <summary>
		/// The ship's RPC channel is closed before its entry is dropped from the dictionary. A ship
		/// with no entry makes the indexer throw.
		/// </summary>
		void OnShipRemoving(Ship ship)
		{
			var shipInterface = _shipInterfaces[ship];
			shipInterface.RpcChannel.Close();
			_shipInterfaces.Remove(ship);
		}

		/// <summary>
		/// The button is inserted at index 0, which puts it first in the menu. Confirming pops the
		/// menu and then this game state, waits for any multiplayer disconnect to finish, and only
		/// then pushes a fresh state with sandbox enabled.
		/// </summary>
		void OnShowingMenu(GameMenu menu)
		{
			var newButton = new Button
			{
				Size = new IntVector2D(0, 50),
				Text = "New Sandbox",
			};
			menu.InsertControl(0, newButton);
			newButton.Clicked += async (param0, param1) =>
			{
				var response = await OkayCancelDialog.Show("Start a new Sandbox? Any unsaved progress to the current game will be lost.", "Okay", "Cancel");
				if (response == OkayCancelDialog.DialogResponse.Okay)
				{
					// Destroy GUI
					App.Controller.PopState(menu);
					App.Controller.PopState(GameState);

					// Do we need to disconnect from multiplayer?
					if (GameState.Messenger.NetworkingInitialized)
					{
						await GameState.Disconnect();
					}

					// Create new Sandbox mode
					var gameState = new GameState();
					App.Controller.PushState(gameState);
					gameState.EnableSandbox();
				}
			};
		}

		/// <summary>
		/// Adds a separator, then Repair, Remove and an Allegiance submenu to the ship's context
		/// menu. All three buttons act on the single ship the menu was opened for.
		/// </summary>
		void OnShowingShipContextMenu(ShipContextMenu contextMenu)
		{
			var ship = contextMenu.Ship;

			// Separator
			var spacer = new Control
			{
				Size = new IntVector2D(0, 2),
				DrawFlags = DrawFlags.Fill | DrawFlags.Border,
				Static = true,
			};
			contextMenu.Add(spacer);

			// Repair button
			var repairBtn = new Button
			{
				Size = new IntVector2D(0, 24),
				Text = "Repair",
				ToolTipText = "Repairs all damage taken by the selected ship, forcing its physical state to match its blueprints.\n\nHotkey: Ctrl-R",
				DisabledToolTipText = "Nothing to repair.",
				ToolTip = GameState.ToolTipLabel,
				DrawFlags = DrawFlags.HoverHighlight,
			};
			contextMenu.Add(repairBtn);
			repairBtn.Clicked += (param0, param1) =>
			{
				GetSandboxInterfaceFor(ship).RequestRepair();
			};

			// Remove button
			var removeBtn = new Button
			{
				Size = new IntVector2D(0, 24),
				Text = "Remove",
				ToolTipText = "Removes the selected ship from the sandbox.\n\nHotkey: Delete\nHold Shift to suppress confirmation.",
				ToolTip = GameState.ToolTipLabel,
				DrawFlags = DrawFlags.HoverHighlight,
			};
			contextMenu.Add(removeBtn);
			removeBtn.Clicked += (param0, param1) =>
			{
				RemoveShips(new[] { ship });
			};

			// Allegiance button
			var allegianceBtn = new DropButton
			{
				Size = new IntVector2D(0, 24),
				Text = "Allegiance >",
				DrawFlags = DrawFlags.HoverHighlight,
				ShowOnMouseOver = true,
				TargetPositionMode = DropTargetPositionMode.RightAbove,
				ToolTip = GameState.ToolTipLabel,
			};
			contextMenu.Add(allegianceBtn);

			// Allegiance window
			var allegianceMenu = new Gui.AllegianceMenu(ship, this);
			allegianceBtn.Target = allegianceMenu;
			contextMenu.AddDropTarget(allegianceMenu);

			// Each time the context menu receives a frame's input, update whether the ship can be repaired.
			contextMenu.BeforeInput += (param0, param1) =>
			{
				// Repair is enabled when the ship differs from its blueprints or has at least one
				// damaged part; this is rechecked on every input frame while the menu is open.
				repairBtn.Enabled = !ship.PhysicalMatchesBlueprints || ship.Parts.DamagedParts.Count > 0;
			};
		}

		/// <summary>
		/// Shift is read when the method is called, before any dialog. Only ships with
		/// IsSignificant set are sent for removal. For example, selecting three ships where one is
		/// not significant sends two removal requests, each to that ship's owner.
		/// </summary>
		async void RemoveShips(ICollection<Ship> ships)
		{
			// Not removing anything?  Then there's nothing to do.
			if (ships.Count == 0) { return; }

			// Holding shift?  Then suppress the confirm dialog
			if (!App.Keyboard.KeyIsDown(Key.Shift))
			{
				var response = await OkayCancelDialog.Show("Remove selected ship(s) from the sandbox? This cannot be undone.", "Remove", "Cancel");
				if (response != OkayCancelDialog.DialogResponse.Okay)
				{
					return;
				}
			}

			foreach (var ship in ships.Where(s => s.IsSignificant))
			{
				RequestRemoveShip(ship);
			}
		}

		/// <summary>
		/// Filled in by RegisterRpcsFor in the constructor; calling Invoke runs
		/// RequestRemoveShipRpc on the chosen receivers.
		/// </summary>
		[RpcInvoker("RequestRemoveShipRpc")]
		readonly RpcActionInvoker<Ship> _requestRemoveShipRpc = null;

		/// <summary>
		/// Runs on the receiving side. A null ship means the receiver could not resolve it and the
		/// message is ignored. Any receiver that is not the owner throws instead of removing the
		/// ship.
		/// </summary>
		[Rpc]
		void RequestRemoveShipRpc(Ship ship)
		{
			// If this ship doesn't exist for the RPC's receiver, ignore the message
			if (ship == null) { return; }

			// Only the ship's owner may remove it.
			if (ship.OwnerID != (OwnerID)GameState.Messenger.UniqueID)
			{
				throw new InvalidOperationException("Received a request to remove a non-owned ship.");
			}

			// Remove the ship from the sandbox normally
			GameState.GameRoot.RemoveShip(ship, true, false);
		}
	}
}
