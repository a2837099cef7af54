/*
 * Adds sandbox editing to a GameState: a Sandbox menu that opens the editor, saved-ship and doodad
 * toolboxes, hotkeys that delete or repair the selected ships, extra game and ship context menu
 * entries, and loading a ship image from text dropped on the game. The constructor subscribes to
 * the game state's events and runs OnShipAdded for ships already present, so each ship gets a
 * contiguity check and the game pauses when one is split. Dropped ships go through a hidden list
 * item mapped to a PlaceShipState, and the selection of that item is what IsShipDragStateSelected
 * reports.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Halfling;
using Halfling.Application;
using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Dialogs;
using Halfling.Input;
using Halfling.Windows;
using ZennoVik.Doodads;
using ZennoVik.Game.Gui;
using ZennoVik.Game.Sandbox.Gui;
using ZennoVik.Game.Sandbox.SelectionStates;
using ZennoVik.Menus;
using ZennoVik.Ships;
using ZennoVik.Ships.Generators;
using Rect = Halfling.Geometry.Rect;

namespace ZennoVik.Game.Sandbox
{
    class SandboxEditor
    {
        /// <summary>
        /// Not added to any widget; it only serves as the selection key for the drag-and-drop
        /// PlaceShipState set up in CreateGUI.
        /// </summary>
        Halfling.Gui.ListItem _loadStateBtn;

        public GameState GameState{get;}
        public SandboxRules Rules => ZennoVikApp.Rules.Sandbox;
        /// <summary>
        /// Valid once the constructor has run CreateGUI; before that _loadStateBtn is null.
        /// </summary>
        public bool IsShipDragStateSelected => _loadStateBtn.IsSelected;
        
        public SandboxEditor(GameState gameState)
        {
            if(gameState == null) throw new ArgumentNullException(nameof(gameState));

            GameState = gameState;
            GameState.Viewport.AfterDraw += OnAfterDrawViewport;
            GameState.HandlingHotkeys += OnHandlingHotkeys;
            GameState.GameRoot.ShipAdded += OnShipAdded;
            GameState.DragEnter += OnDragEnter;
            GameState.ShowingMenu += OnShowingMenu;
            GameState.ShowingShipContextMenu += OnShowingShipContextMenu;

            // The loop covers ships that were already in the root when the ShipAdded subscription
            // was made.
            CreateGUI();
            foreach(Ship s in gameState.GameRoot.Ships)
                OnShipAdded(s);
        }

        public async void ShowRepairOrResetDialog(Ship ship)
        {
            if(ship == null) throw new ArgumentNullException(nameof(ship));
            
            // Because the dialog is awaited, the ship is changed only after the user picks a
            // button.
            var dialogResult = await ThreeButtonDialog.Show("The ship's physical state doesn't match its blueprints and was probably damaged. Before modifying the ship, you should either match it to its blueprints or reset its blueprints to match the ship.", "Match to Blueprints", "Reset Blueprints");
            // Any other response leaves both the ship and its blueprints unchanged.
            switch(dialogResult)
            {
            case ThreeButtonDialog.DialogResponse.ButtonOne: 
                MatchToBlueprints(ship); break;
            case ThreeButtonDialog.DialogResponse.ButtonTwo: 
                ship.BlueprintHistory.ClearAllHistory();
                ship.MatchBlueprintsToPhysical(snapshot: false); 
                break;
            }
        }

        public void PauseIfNotContiguous(Ship ship)
        {
            if(ship == null) throw new ArgumentNullException(nameof(ship));
            
            // Contiguity is recomputed before it is read, so the check reflects the ship's current
            // parts.
            ship.StructureContiguity.UpdateContiguity();
            if(!ship.StructureContiguity.IsContiguous)
                GameState.Paused = true;
        }

        public void MatchToBlueprints(Ship ship)
        {
            if(ship == null) throw new ArgumentNullException(nameof(ship));
            
            // Parts are matched and then repaired, doors are matched, and the crew is adjusted to
            // the result; contiguity is checked last, so any pause reflects the restored ship.
            ship.Parts.MatchToBlueprints(snapshot: false);
            ship.Parts.RepairAllParts();
            ship.Doors.MatchToBlueprints();
            ship.Crew.AdjustCrewPopulation();
            PauseIfNotContiguous(ship);
        }

        void CreateGUI()
        {
            MenuBar menu = new MenuBar {
                AnchorRect = AnchorPresets.TopLeft,
                Location = new Vector2D(10, 10),
                AutoSize = { AutoWidthMode = AutoSizeMode.Shrink },
            };
            GameState.GameGui.RootWidget.AddChild(menu);

            MenuCategory shipsMenu = menu.AddCategory("Sandbox");
            shipsMenu.MenuBox.AddChild(new Gui.PlayAsMenu(this));
            shipsMenu.AddSeparator();

            // Toolboxes start hidden; each menu item shows its box and raises it to the front, so
            // choosing an item for a box that is already open just brings it forward.
            Gui.ShipEditorToolbox editorBtn = new Gui.ShipEditorToolbox(this) {
                WidgetActive = false,
                Rect = new Rect(10, 50, 324, 600)
            };
            GameState.GameGui.RootWidget.AddChild(editorBtn);
            MenuItem editorMenuItem = shipsMenu.AddItem("Ship Editor", null, (a,b) =>{
                editorBtn.WidgetActive = true;
                GameState.GameGui.RootWidget.Children.RaiseToFront(editorBtn);
            });
            editorMenuItem.ToolTips.Text = "Modify existing ships or design new ships from scratch.";

            // Adds one menu item and one toolbox per saved-ship library.
            foreach(SavedShipLibrary library in ZennoVikApp.Assets.SavedShipsLibraries)
                AddShipsToolbox(shipsMenu, library);

            DoodadsToolbox doodadsToolbox = new DoodadsToolbox(this) {
                WidgetActive = false,
                Rect = new Rect(10, 50, 274, 500)
            };
            GameState.GameGui.RootWidget.AddChild(doodadsToolbox);

            MenuItem asteroidsMenuItem = shipsMenu.AddItem("Doodads", null, (a,b) => {
                doodadsToolbox.WidgetActive = true;
                GameState.GameGui.RootWidget.Children.RaiseToFront(doodadsToolbox);
            });
            asteroidsMenuItem.ToolTips.Text = "Place miscellaneous doodads into the sandbox.";

            _loadStateBtn = new Halfling.Gui.ListItem {
                SelectionController = { SelectionManager = GameState.StateSelectionManager }
            };
            // The state starts with no prototype; OnDragEnter supplies one when a ship is dropped.
            GameState.SelectionStates[_loadStateBtn] = new PlaceShipState(this, null);
        }

        void AddShipsToolbox(MenuCategory sandboxMenu, SavedShipLibrary library)
        {
            Gui.ShipsToolbox widget = new Gui.ShipsToolbox(this, library) {
                WidgetActive = false,
                Rect = new Rect(10, 50, 274, 500)
            };
            GameState.GameGui.RootWidget.AddChild(widget);
            
            MenuItem libraryMenuItem = sandboxMenu.AddItem(library.Name, null, (a, b) => {
                widget.WidgetActive = true;
                GameState.GameGui.RootWidget.Children.RaiseToFront(widget );
            });
            libraryMenuItem.ToolTips.Text = "Place saved ship designs into the sandbox.";
        }

        void OnAfterDrawViewport(object sender, Halfling.Scene.Dim2.DrawEventArgs e)
        {
            // When ShowBlueprints is set, nothing more is drawn here; otherwise blueprints are
            // drawn only over on-screen ships whose structure is not contiguous, which marks the
            // split ships.
            if(GameState.ShowBlueprints)
                return;
            
            foreach(Ship ship in GameState.GetOnScreenShips().Where(s => !s.StructureContiguity.IsContiguous))
                ship.BlueprintRenderer.DrawBlueprints(1f, true);
        }

        void OnHandlingHotkeys(object sender, EventArgs e)
        {
            // The second check covers Shift with Delete; RemoveShips reads LeftShift to skip its
            // confirmation dialog.
            if(App.Keyboard.KeysWerePressed(Key.Delete) || App.Keyboard.KeysWerePressed(Key.LeftShift, Key.Delete))  
                RemoveShips(GameState.SelectedShips);

            // Ctrl+R repairs every selected ship, just like the context menu's Match to
            // Blueprints.
            if(App.Keyboard.KeysWerePressed(Key.LeftCtrl, Key.R))
            {
                foreach(Ship s in GameState.SelectedShips)
                    MatchToBlueprints(s);
            }
        }

        void OnDragEnter(object sender, DragEventArgs e)
        {
            // Only text drops are handled; the text is used as a URI and fetched with WebRequest.
            if(e.Text == null) return;

            try 
            {
                var request = WebRequest.Create(e.Text);
                using(var response = request.GetResponse())
                using(var stream = response.GetResponseStream())
                {
                     // The response is decoded as a bitmap and loaded as a player ship named after
                     // the dropped text. It then becomes the drag state's prototype, disposing the
                     // previous one, and selecting the hidden item starts placement.
                     var image = new System.Drawing.Bitmap(stream);
                     string name = Ship.GetNameFromFilename((string)e.Text);
                     var ship = Ship.Load(ShipRules.Player, image, name, 0, true, false, false);
                     ((PlaceShipState)GameState.SelectionStates[_loadStateBtn]).SetShipPrototype(ship, true);
                     _loadStateBtn.IsSelected = true;
                     // The drop is accepted only after the load succeeds.
                     e.Accept = true;
                }
            }
            catch
            {
                // Any failure, whether in the request, the image decode or the ship load, lands
                // here and leaves the drop unaccepted.
                OneButtonDialog.Show("There was an error loading the requested ship.");
            }
        }

        void OnShipAdded(Ship ship)
        {
            PauseIfNotContiguous(ship);
        }

        void OnShowingMenu(GameMenu menu)
        {
            Button newSandboxBtn = new Button {
                Height = 50,
                Text = "New Sandbox"
            };
            // Index 0 puts the button first in the game menu.
            menu.InsertWidget(0, newSandboxBtn);

            newSandboxBtn.Clicked += async (a, b) => {
                var result = await TwoButtonDialog.Show("Start a new Sandbox? Any unsaved progress to the current game will be lost.");
                if(result == TwoButtonDialog.DialogResponse.ButtonOne)
                {
                    // Both the menu and the current game state are popped before the new state is
                    // pushed, and sandbox mode is enabled on the new state only after the push.
                    App.Director.PopState(menu);
                    App.Director.PopState(GameState);

                    var gameMode = new GameModeManager();
                    var state = new GameState(gameMode);
                    App.Director.PushState(state);
                    state.EnableSandbox();
                }
            };
        }

        void OnShowingShipContextMenu(ShipContextMenu contextMenu)
        {
            Ship ship = contextMenu.Ship;
            contextMenu.AddSeparator();

            var saveBtn = contextMenu.AddItem("Save Blueprints");
            saveBtn.ToolTips.Text = "Saves the ship's design blueprint to a file.";
            saveBtn.ToolTips.InputDisabledText = "The ship's blueprint is currently invalid and cannot be saved.";
            // Enablement is refreshed every frame before input, so the button tracks
            // CanSaveBlueprints as the ship changes.
            saveBtn.BeforeFrameInput += (sender, args) => 
                saveBtn.WidgetInputEnabled = ship.CanSaveBlueprints;
            saveBtn.Clicked += async (a, b) => {
                string filepath = await ShipDialog.Show(ShipDialogMode.Save, ship.Metadata.ShipName);
                // Nothing is saved when the dialog returns null.
                if(filepath != null)
                    ship.SaveBlueprintsAs(filepath, true);
            };

            var repairBtn = contextMenu.AddItem("Match to Blueprints");
            repairBtn.ToolTips.Text = "Instantly forces the ship's physical state to match its blueprints.\n\nHotkey: Ctrl-R";
            repairBtn.ToolTips.InputDisabledText = "Nothing to do.";
            repairBtn.Clicked += (a, b) =>
                MatchToBlueprints(ship);

            var removeBtn = contextMenu.AddItem("Remove");
            removeBtn.ToolTips.Text = "Removes the selected ship from the sandbox.\n\nHotkey: Delete\nHold Shift to suppress confirmation.";
            // A one-item list lets the context menu share the confirmation and Shift behaviour of
            // the Delete hotkey.
            removeBtn.Clicked += (a, b) =>
                RemoveShips(new List<Ship>{ ship });

            contextMenu.AddChild(new ShipAllegianceMenu(ship, this));

            // Repair is enabled only when there is work to do: the physical ship differs from its
            // blueprints or some part is damaged.
            contextMenu.BeforeFrameInput += (a, b) => 
                repairBtn.WidgetInputEnabled = !ship.PhysicalMatchesBlueprints || ship.Parts.DamagedParts.Count > 0;
        }

        async void RemoveShips(ICollection<Ship> ships)
        {
            // An empty collection returns before any dialog is shown.
            if(ships.Count == 0) 
                return;

            // Holding LeftShift short-circuits the await, so no dialog appears; otherwise only the
            // first button confirms.
            bool confirmed = App.Keyboard.KeyIsDown(Key.LeftShift) || 
                (await TwoButtonDialog.Show("Remove selected ship(s) from the sandbox? This cannot be undone.", "Remove", null)) == TwoButtonDialog.DialogResponse.ButtonOne;
            if(confirmed)
            {
                // Ships that no longer exist by the time confirmation arrives are skipped, since
                // the game can keep running during the awaited dialog.
                foreach(Ship ship in ships.Where(s => s.Exists))
                    GameState.GameRoot.RemoveShip(ship, setSunkenState: true);
            }
        }
    }
}
