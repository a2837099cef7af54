/*
 * Shows a bottom-left card for the single selected ship: logo, name, mass, crew count and value,
 * plus a "..." menu for rename, self-destruct and screenshot. The constructor lays out the
 * children at fixed offsets and registers OnUpdatingUIState to run before input while the card is
 * active. Each run points the logo at the current single selected ship and refreshes the labels.
 * It also enables the menu only when such a ship exists. The mass, crew and value labels are
 * reformatted only when their value differs from the cached _prev fields. Every menu action reads
 * the selected ship again when it runs instead of keeping a reference.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Dialogs;
using Halfling.Input;
using Halfling.IO;
using Color = Halfling.Graphics.Color;
using ZennoVik.Game.Cameras;
using System;

namespace ZennoVik.Game.Gui
{
    class ShipInfoCard : SimpleBox
    {
        private readonly GameRoot _game;
        private readonly ShipLogoButton _shipLogo;
        private readonly Label _shipName;
        private readonly Label _shipWeight;
        private readonly Label _shipCrew;
        private readonly Label _shipValue;
        private readonly MenuCategory _shipMenu;

        public MenuCategory ShipMenu => _shipMenu;

        public ShipInfoCard(GameRoot game, Halfling.Gui.Components.Rects.IRectProvider bounds)
        {
            if (game == null) throw new ArgumentNullException(nameof(game));

            _game = game;

            // Translucent black background at 60% alpha.
            NineSlice.CenterSprite.VertexColor = new Color(0, 0, 0, 0.6f);

            AnchorRect = AnchorPresets.BottomLeft;
            X = 10;
            // Relative to the bottom-left anchor, a top at -124 with height 114 leaves a 10-pixel
            // gap below the card.
            Y = -124;
            Width = 350;
            Height = 114;

            // The width grows to fit the labels plus 45 padding, never drops below the initial
            // 350, and is limited by the given bounds.
            AutoSize.AutoWidthMode = AutoSizeMode.AutoGrow;
            AutoSize.WidthPadding = 45;
            AutoSize.MinWidth = Width;
            AutoSize.Bounds = bounds;

            _shipLogo = new ShipLogoButton(null);
            _shipLogo.Location = new Vector2D(10, 10);
            // The logo is a square filling the inner height with 10 pixels above and below. With
            // zero borders that is 114 - 20 = 94.
            _shipLogo.Height = Height - NineSlice.Borders.Top - NineSlice.Borders.Bottom - 20;
            _shipLogo.Width = _shipLogo.Height;
            _shipLogo.ToolTips.Text = "Click to focus.\n\nHotkey: F";
            _shipLogo.StateNormalNineSlice.Flags = NineSliceFlags.None;
            _shipLogo.StateHighlightedNineSlice.Flags = NineSliceFlags.None;
            _shipLogo.StatePressedNineSlice.Flags = NineSliceFlags.None;
            _shipLogo.StateDisabledNineSlice.Flags = NineSliceFlags.None;
            // The logo's Ship is set on each UI update, so the click focuses whatever ship is
            // displayed at that moment.
            _shipLogo.Clicked += (a, b) =>
            {
                _game.Camera.ViewController.FocusOn(_shipLogo.Ship, Inputs.AppendFocus, true);
            };
            // Both left and middle buttons raise Clicked on the logo.
            _shipLogo.InputStateController.MouseButtons = new MouseButton[] { MouseButton.Left, MouseButton.Middle };
            AddChild(_shipLogo);

            _shipName = new Label();
            // The text column starts 10 pixels right of the logo, with rows at y = 10, 44, 62 and
            // 80.
            _shipName.Location = new Vector2D(_shipLogo.Right + 10, 10);
            _shipName.AutoSize.AutoWidthMode = AutoSizeMode.AutoGrow;
            _shipName.AutoSize.AutoHeightMode = AutoSizeMode.AutoGrow;
            _shipName.ToolTips.Text = "Click to rename this ship.";
            _shipName.TextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _shipName.TextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Top;
            _shipName.TextRenderer.AutoWrap = false;
            _shipName.TextRenderer.FontSize = 20;
            _shipName.TextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
            // Clicking the name opens the same rename path as the menu item.
            _shipName.ConfigureAltClick(MouseButton.Left, OnRenameClicked);
            AddChild(_shipName);

            _shipWeight = new Label();
            _shipWeight.Location = new Vector2D(_shipLogo.Right + 10, 44);
            _shipWeight.AutoSize.AutoWidthMode = AutoSizeMode.AutoGrow;
            _shipWeight.AutoSize.AutoHeightMode = AutoSizeMode.AutoGrow;
            _shipWeight.ToolTips.Text = "The total mass of this ship, indicating its approximate size.";
            _shipWeight.TextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _shipWeight.TextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Top;
            _shipWeight.TextRenderer.XmlFormatting = true;
            _shipWeight.TextRenderer.AutoWrap = false;
            _shipWeight.TextRenderer.FontSize = 14;
            AddChild(_shipWeight);
            
            _shipCrew = new Label();
            _shipCrew.Location = new Vector2D(_shipLogo.Right + 10, 62);
            _shipCrew.AutoSize.AutoWidthMode = AutoSizeMode.AutoGrow;
            _shipCrew.AutoSize.AutoHeightMode = AutoSizeMode.AutoGrow;
            _shipCrew.ToolTips.Text = "The number of living crew abord this ship.";
            _shipCrew.TextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _shipCrew.TextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Top;
            _shipCrew.TextRenderer.XmlFormatting = true;
            _shipCrew.TextRenderer.AutoWrap = false;
            _shipCrew.TextRenderer.FontSize = 14;
            AddChild(_shipCrew);

            _shipValue = new Label();
            _shipValue.Location = new Vector2D(_shipLogo.Right + 10, 80);
            _shipValue.AutoSize.AutoWidthMode = AutoSizeMode.AutoGrow;
            _shipValue.AutoSize.AutoHeightMode = AutoSizeMode.AutoGrow;
            _shipValue.ToolTips.Text = "The total monetary value of this ship, as calculated by the cost to build it and hire its crew minus any necessary repairs.";
            _shipValue.TextRenderer.HAlignment = Halfling.Graphics.Text.HAlignment.Left;
            _shipValue.TextRenderer.VAlignment = Halfling.Graphics.Text.VAlignment.Top;
            _shipValue.TextRenderer.XmlFormatting = true;
            _shipValue.TextRenderer.AutoWrap = false;
            _shipValue.TextRenderer.FontSize = 14;
            AddChild(_shipValue);
            
            _shipMenu = new MenuCategory();
            _shipMenu.Text = "...";
            _shipMenu.ToolTips.Text = "Click for more options.";
            _shipMenu.AnchorRect = AnchorPresets.TopRight;
            // Anchored top-right, x = -29 with width 24 leaves the 24x24 button 5 pixels in from
            // the right and top edges.
            _shipMenu.Rect = new Rect(-29, 5, 24, 24);
            _shipMenu.AutoSize.AutoWidthMode = AutoSizeMode.None;
            _shipMenu.StateNormalNineSlice.Flags = NineSliceFlags.All;
            _shipMenu.StateHighlightedNineSlice.Flags = NineSliceFlags.All;
            _shipMenu.StatePressedNineSlice.Flags = NineSliceFlags.All;
            _shipMenu.StateDisabledNineSlice.Flags = NineSliceFlags.All;
            // Kept out of the card's auto-size so the right-anchored menu doesn't push the width.
            _shipMenu.AutoSize.IgnoreForParentAutoSize = true;
            AddChild(_shipMenu);

            MenuItem rename = _shipMenu.AddItem("Rename Ship", null, OnRenameClicked);
            rename.ToolTips.Text = "Change the name of your ship!";

            MenuItem destruct = _shipMenu.AddItem("Self Destruct", null, OnDestructClicked);
            destruct.ToolTips.Text = "Initiates the self-destruct sequence.";

            MenuItem screenshot = _shipMenu.AddItem("Screenshot", null, OnScreenShotClicked);
            screenshot.ToolTips.Text = "Take a screenshot of the ship and save it to a file.";

            // The refresh runs only while the card is active, before input is processed.
            this.BeforeInputWhileActive(OnUpdatingUIState);
        }

        /// <summary>
        /// With no single selected ship, the logo gets null, the labels keep their last text and
        /// the menu is disabled.
        /// </summary>
        private void OnUpdatingUIState(object sender, EventArgs e)
        {
            Ships.Ship ship = _game.PlayerInput.SingleSelectedShip;
            _shipLogo.Ship = ship;

            if (ship != null)
            {
                // A null name is shown as empty.
                _shipName.Text = ship.Metadata.ShipName ?? "";

                float mass = ship.Physics.Body.Mass;
                // Reformats only on change. Because the text depends only on the number, two ships
                // with equal mass can share the cached text safely.
                if (mass != _prevMass)
                {
                    // The custom format ".0" gives one decimal place, e.g. 1234.56 becomes
                    // "1234.6".
                    _shipWeight.Text = string.Format("Mass: <b>{0:.0} Tonnes</b>", mass);
                    _prevMass = ship.Physics.Body.Mass;
                }

                int crew = ship.Crew.Count;
                if (crew != _prevCrew)
                {
                    _shipCrew.Text = string.Format("Crew: <yellow><b>{0} Souls</b></yellow>", crew);
                    _prevCrew = ship.Crew.Count;
                }

                int value = ship.TotalPhysicalValue;
                if (value != _prevValue)
                {
                    // ToMoneyString formats the integer value before it is wrapped in the green
                    // markup.
                    _shipValue.Text = string.Format("Value: <green><b>{0}</b></green>", value.ToMoneyString());
                    _prevValue = value;
                }
            }

            _shipMenu.WidgetActive = ship != null;
        }

        /// <summary>
        /// Sentinels no real reading is expected to equal, so the first refresh with a ship always
        /// formats all three labels.
        /// </summary>
        private float _prevMass = float.MinValue;
        private int _prevCrew = int.MinValue;
        private int _prevValue = int.MinValue;

        /// <summary>
        /// Does nothing when no single ship is selected.
        /// </summary>
        private void OnRenameClicked(object sender, EventArgs e)
        {
            Ships.Ship ship = _game.PlayerInput.SingleSelectedShip;
            ship?.Metadata.ShowRenameDialog();
        }

        private async void OnDestructClicked(object sender, EventArgs e)
        {
            // Holding the suppress input skips the dialog; otherwise only Option1 ("DESTROY!!")
            // confirms.
            bool destroy = Inputs.SuppressSelfDestructConfirmation;
            if (!destroy)
            {
                TwoButtonDialog.DialogResponse response = await TwoButtonDialog.Show($"Destroy the selected ship? This is irreversible!", "DESTROY!!", null);
                destroy = response == TwoButtonDialog.DialogResponse.Option1;
            }

            if (destroy)
            {
                // The ship is read after the dialog closes, so it is whichever ship is singly
                // selected at that moment.
                Ships.Ship ship = _game.PlayerInput.SingleSelectedShip;
                ship?.SelfDestruct(1.5f);
            }
        }

        private async void OnScreenShotClicked(object sender, EventArgs e)
        {
            // Option1 saves the ship image and Option2 the blueprints; any response other than
            // Option3 proceeds.
            ThreeButtonDialog.DialogResponse response = await ThreeButtonDialog.Show("Take a screenshot of the ship or its blueprints?", "Ship", "Blueprints", null);

            if (response != ThreeButtonDialog.DialogResponse.Option3)
            {
                Ships.Ship ship = _game.PlayerInput.SingleSelectedShip;

                // CreateDirectory does nothing when the folder already exists.
                System.IO.Directory.CreateDirectory((string)Paths.ScreenshotsFolder);

                // Falls back to "ship" for a null or blank name, and replaces each character that
                // is invalid in a file name with '_'. For example, "Red/Star" with blueprints
                // becomes "Red_Star_blueprints.png".
                string fileName = string.IsNullOrWhiteSpace(ship?.Metadata.ShipName) ? "ship" : ship.Metadata.ShipName;
                foreach (char invalidChar in System.IO.Path.GetInvalidFileNameChars()) fileName = fileName.Replace(invalidChar, '_');
                if (response == ThreeButtonDialog.DialogResponse.Option2) fileName += "_blueprints";
                string screenshotPath = (string)new AbsolutePath((string)Paths.ScreenshotsFolder, fileName + ".png");

                if (response == ThreeButtonDialog.DialogResponse.Option1)
                {
                    ship?.Renderer.SaveFullSizeScreenShotAs(screenshotPath);
                }
                else
                {
                    ship?.BlueprintRenderer.SaveFullSizeScreenShotAs(screenshotPath);
                }

                // The message is shown without awaiting it.
                OneButtonDialog.Show($"Screenshot saved to {screenshotPath}");
            }
        }
    }
}
