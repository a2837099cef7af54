/*
 * Builds a 200-pixel-wide panel for one ship. It stacks a rename field, cost and crew labels, a
 * divider line, and buttons to save blueprints, self-destruct and take a screenshot. Renaming and
 * self-destruct go through the game state's ship interface as requests, while saving and
 * screenshots act on the ship directly. Drop targets added through AddDropTarget are recorded so
 * that Close can unregister them from the game state after removing the panel from its parent. On
 * each input pass the panel closes itself once the ship is no longer significant, or when a mouse
 * button is pressed that the panel did not react to.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Input;
using Halfling.Network.Rpc;
using Halfling.Timing;
using ZennoVik.Menus;
using ZennoVik.Ships;
using FontStyle = System.Drawing.FontStyle;

namespace ZennoVik.Game.Gui
{
    /// <summary>
    /// A context menu for editing ships.
    /// </summary>
    class ShipContextMenu : Box
    {
        /// <summary>
        /// The settings of the input button for changing the ship's name.
        /// </summary>
        private static readonly InputButton.InputButtonSettings _shipNameSettings;

        /// <summary>
        /// The game state owning this menu.
        /// </summary>
        private readonly GameState _gameState;
        
        /// <summary>
        /// The list of all drop targets that are registered to an instantiated <see cref="ShipContextMenu"/>.
        /// </summary>
        private readonly List<IGui> _dropTargets = new List<IGui>();

        /// <summary>
        /// Gets the associated ship of this context menu.
        /// </summary>
        public Ship Ship { get; private set; }

        /// <summary>
        /// Constructs static members of the <see cref="ZennoVik.Game.Gui.ShipContextMenu"/> class.
        /// </summary>
        static ShipContextMenu()
        {
            // One text appearance is shared by all four button states, so the ship name looks the
            // same whether idle, hovered, pressed or disabled.
            var textAppearance = new GuiTextSettings
            {
                XmlFormatting = false,
                Font = DynamicFont.Default,
                Color = Color.White,
                BackColor = Color.Zero,
                FontSize = 20,
                FontStyle = FontStyle.Bold | FontStyle.Italic,
                HAlignment = HAlignment.Center,
                VAlignment = VAlignment.Middle,
                AutoWrap = true,
            };

            // The click and mouse-enter sounds are null, and every state reuses the appearance
            // built above.
            var buttonSettings = new Button.ButtonSettings
            {
                ControlSettings = Control.ControlSettings.Default, 
                StateNoneTextAppearance = textAppearance,
                StateOverTextAppearance = textAppearance,
                StateDownTextAppearance = textAppearance,
                StateDisabledTextAppearance = textAppearance,
                HoldIntervalInit = 0.30f,
                HoldIntervalNorm = 0.05f,
                DoubleClickInterval = 0.50f,
                MouseOverCursor = Button.ButtonSettings.DefaultInput.MouseOverCursor,
                ClickSound = null,
                MouseEnterSound = null,
            };

            // A single caret sprite object is shared by every caret state below.
            var caretSprite = new Halfling.Graphics.Sprite(null);

            // These settings are built once in the static constructor and shared by every instance
            // of this menu.
            _shipNameSettings = new InputButton.InputButtonSettings
            {
                ButtonSettings = buttonSettings,
                StateNoneCaretSprite = caretSprite,
                StateOverCaretSprite = caretSprite,
                StateDownCaretSprite = caretSprite,
                StateDisabledCaretSprite = caretSprite,
                CaretWidth = 3,
                CaretBlinkInterval = 0.50f,
            };
        }

        /// <summary>
        /// Constructs a new <see cref="ZennoVik.Game.Gui.ShipContextMenu"/> instance.
        /// </summary>
        /// <param name="ship">The ship this context menu references.</param>
        /// <param name="gameState">The game state owning this menu.</param>
        /// <exception cref="System.ArgumentNullException">
        /// <paramref name="ship"/> is a null reference.
        /// </exception>
        public ShipContextMenu(Ship ship, GameState gameState)
        {
            // The ship is required because the constructor reads its name, cost and crew count
            // immediately below.
            if (ship == null)
                throw new ArgumentNullException("ship");

            this.Ship = ship;
            this._gameState = gameState;
            this.DrawFlags =
                ZennoVik.GuiRenderer.GuiRectangleRenderer.DrawBackground |
                ZennoVik.GuiRenderer.GuiRectangleRenderer.DrawBorder |
                ZennoVik.GuiRenderer.GuiRectangleRenderer.DrawForeground |
                ZennoVik.GuiRenderer.GuiRectangleRenderer.DrawLabel |
                ZennoVik.GuiRenderer.GuiRectangleRenderer.DrawShadow;
            // The width is fixed at 200 and the height is 0 with AutoHeight, so the panel grows to
            // fit its children stacked top to bottom.
            this.AutoHeight = true;
            this.Size = new IntVector2D(200, 0);
            this.LayoutMode = LayoutMode.TopToBottom;
            this.LayoutStretchedMode = LayoutStretchedMode.Height;
            this.UseStencil = true;

            // The field starts with the ship's current name and accepts at most 32 characters,
            // limited by the FileName character filter.
            var nameBox = new InputButton(_shipNameSettings)
            {
                Text = this.Ship.Metadata.ShipName,
                AutoHeight = true,
                MinSize = new IntVector2D(0, 32),
                DrawFlags = ZennoVik.GuiRenderer.InputButtonRenderer.DrawCaret,
                Static = true,
                ToolTipText = "Click to rename the ship.",
                ToolTip = gameState.ToolTipLabel,
                CharFilter = new CharFilter(CharFilters.FileName),
                MaxLength = 32,
            };

            this.Add(nameBox);
            // Every text change sends a rename request through OnShipNameChanged.
            nameBox.TextChanged += this.OnShipNameChanged;

            var infoBox = new Box
            {
                DrawFlags = DrawFlags.None,
                Size = new IntVector2D(0, 24),
            };

            this.Add(infoBox);

            // The two labels split the info row into halves, spanning 0–50 and 50–100 percent.
            // Their text is set once here, so it shows the cost and crew count at the moment the
            // menu was built.
            var scrapLabel = new Label
            {
                Text = "$" + ship.TotalPhysicalCost,
                PercentilePosition = new Rect(0, 0, 50, 100),
                ToolTipText = "The total cost to build the ship and hire its crew.",
                ToolTip = gameState.ToolTipLabel,
                TextRenderer = { Color = Color.Green }
            };

            infoBox.Add(scrapLabel);

            var crewLabel = new Label
            {
                Text = ship.Crew.Count + " crew",
                PercentilePosition = new Rect(50, 0, 50, 100),
                ToolTipText = "The number of crew on the ship.",
                ToolTip = gameState.ToolTipLabel,
                TextRenderer = { Color = Color.Yellow },
            };

            infoBox.Add(crewLabel);

            // This 2-pixel-high static control acts as a divider between the info row and the
            // buttons.
            var top = new Control
            {
                Size = new IntVector2D(0, 2),
                DrawFlags = ZennoVik.GuiRenderer.GuiRectangleRenderer.DrawBorder | ZennoVik.GuiRenderer.GuiRectangleRenderer.DrawLabel,
                Static = true,
            };

            this.Add(top);

            var saveButton = new Button
            {
                Text = "Save Blueprint",
                Size = new IntVector2D(0, 24),
                ToolTipText = "Saves the design blueprint of the ship to a file.",
                DisabledToolTipText = "The ship's blueprints are currently invalid and cannot be saved.",
                ToolTip = gameState.ToolTipLabel,
                DrawFlags = ZennoVik.GuiRenderer.AbstractButtonRenderer.DrawShadow,
            };

            this.Add(saveButton);
            saveButton.Clicked += this.OnSaveClicked;

            var destructButton = new Button
            {
                Text = "Self Destruct",
                Size = new IntVector2D(0, 24),
                ToolTipText = "Initiates the auto-destruct sequence.",
                ToolTip = gameState.ToolTipLabel,
                DrawFlags = ZennoVik.GuiRenderer.AbstractButtonRenderer.DrawShadow,
            };

            this.Add(destructButton);
            destructButton.Clicked += this.OnDestructClicked;

            // The screenshot button starts hidden and only appears while F2 is held; see the
            // BeforeInput handler.
            var screenshotButton = new Button
            {
                Text = "Screenshot",
                Size = new IntVector2D(0, 24),
                ToolTipText = "Take a screenshot of a ship and save it to a file.",
                ToolTip = gameState.ToolTipLabel,
                DrawFlags = ZennoVik.GuiRenderer.AbstractButtonRenderer.DrawShadow,
                Visible = false,
            };

            this.Add(screenshotButton);
            screenshotButton.Clicked += OnScreenShotClicked;
            // Before every input pass, the save button's enabled state is refreshed from
            // CanSaveBlueprints, which lets its disabled tooltip explain why saving is
            // unavailable. The screenshot button's visibility is refreshed from the F2 key in the
            // same pass.
            this.BeforeInput +=
                (sender, e) =>
                {
                    saveButton.Enabled = Ship.CanSaveBlueprints;
                    screenshotButton.Visible = App.Keyboard.KeyIsDown(Key.F2);
                };
        }

        /// <summary>
        /// Closes the context menu, making it invisible.
        /// </summary>
        public void Close()
        {
            ((Box)this.Parent).Remove(this);

            // Every target registered through AddDropTarget is unregistered from the game state,
            // then the list is cleared so no stale entries remain. The cast above requires the
            // parent to be a Box.
            foreach (var item in _dropTargets)
                _gameState.RemoveDropTarget(item);

            _dropTargets.Clear();
        }

        /// <summary>
        /// Adds a new drop target to this context menu.
        /// </summary>
        /// <param name="gui">Gui.</param>
        public void AddDropTarget(IGui gui)
        {
            // The target is registered with the game state and also recorded here, so that Close
            // can undo the registration.
            _gameState.AddDropTarget(gui);
            _dropTargets.Add(gui);
        }

        /// <summary>
        /// Inputs this instance.
        /// </summary>
        public override void Input(Vector2D scale, float volume)
        {
            // Base input runs first so that Reacted reflects this frame's input before the close
            // decision.
            base.Input(scale, volume);

            // The menu stays open only while the ship is significant and either the menu reacted
            // or no mouse button was pressed. For example, a left click outside the menu gives
            // Reacted false with a press, so the menu closes. A ship that is not significant
            // closes the menu regardless of input.
            if (this.Ship.IsSignificant &&
                (this.Reacted ||
                !(
                    App.Mouse.ButtonWasPressed(MouseButton.Left) ||
                    App.Mouse.ButtonWasPressed(MouseButton.Right) ||
                    App.Mouse.ButtonWasPressed(MouseButton.Middle)
                )))
                    return;

            this.Close();
        }

        /// <summary>
        /// Input method for changing the name of the ship.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void OnShipNameChanged(object sender, PropertyChangedEventArgs e)
        {
            // The cast holds because this handler is attached only to the name field.
            var inputButton = (InputButton)sender;
            string name = inputButton.Text;

            // The new name is sent as a request through the ship interface rather than written to
            // the ship's metadata here.
            _gameState
                .GetShipInterfaceFor(this.Ship)
                .RequestSetShipName(name);
        }

        /// <summary>
        /// Input method for saving the ship blueprints.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void OnSaveClicked(object sender, EventArgs e)
        {
            // A null path means no file was chosen, so nothing is saved. In both cases the menu is
            // hidden rather than closed.
            string file = await ShipDialog.Show(ShipDialogMode.Save, this.Ship.Metadata.ShipName);

            if (file != null)
                this.Ship.SaveBlueprintsAs(file);

            this.Visible = false;
        }

        /// <summary>
        /// Input method for self-destructing the ship.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void OnDestructClicked(object sender, EventArgs e)
        {
            // Holding left Ctrl skips confirmation; because of short-circuiting, the dialog is not
            // shown at all in that case. Otherwise only the Okay response sends the self-destruct
            // request.
            if (Halfling.App.Keyboard.KeyIsDown(Key.LeftCtrl) || await OkayCancelDialog.Show(
                "Destroy the selected ship? This is irreversible!",
                "DESTROY!!",
                "Cancel") == OkayCancelDialog.DialogResponse.Okay)
                _gameState.GetShipInterfaceFor(this.Ship).RequestSelfDestruct();

            this.Visible = false;
        }

        /// <summary>
        /// Input method for taking a screenshot of the ship.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private async void OnScreenShotClicked(object sender, EventArgs e)
        {
            // Option1 is the ship, Option2 the blueprints and Option3 cancel; any response other
            // than cancel takes a screenshot.
            var result = await ThreeOptionDialog.Show(
                "Take a screenshot of the ship or its blueprints?",
                "Ship",
                "Blueprints",
                "Cancel");

            if (result != ThreeOptionDialog.DialogResponse.Option3)
            {
                // The folder is created first so that saving works on a fresh install; the call
                // does nothing if the folder already exists.
                System.IO.Directory.CreateDirectory(Paths.ScreenshotsFolder);
                // The file name is the ship name, or "ship" when that name is blank, with invalid
                // file-name characters replaced by '_'. For example, "My/Ship" becomes "My_Ship",
                // and "My_Ship_blueprints" in blueprint mode.
                string file = !string.IsNullOrWhiteSpace(this.Ship.Metadata.ShipName.Value) ? this.Ship.Metadata.ShipName.Value : "ship";
                foreach (char invalidChar in System.IO.Path.GetInvalidFileNameChars())
                    file = file.Replace(invalidChar, '_');
                if (result == ThreeOptionDialog.DialogResponse.Option2)
                    file += "_blueprints";

                // The name is joined with the screenshots folder and given a .png extension.
                file = new AbsolutePath(Paths.ScreenshotsFolder, file + ".png");

                // Option1 saves from the ship's renderer; the only other case here is Option2,
                // which saves from the blueprint renderer.
                if (result == ThreeOptionDialog.DialogResponse.Option1)
                    this.Ship.Renderer.SaveFullSizeScreenShotAs(file);
                else
                    this.Ship.BlueprintRenderer.SaveFullSizeScreenShotAs(file);

                // The message shows the full saved path and is not awaited.
                MessageDialog.Show(
                    "Screenshot saved to " + file,
                    "Okay");
            }
        }
    }
}
