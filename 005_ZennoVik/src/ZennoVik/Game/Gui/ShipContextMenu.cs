/*
 * Context menu for one ship with three entries: rename, self-destruct and screenshot. The
 * self-destruct and screenshot handlers are async and wait for a modal dialog before acting,
 * though holding left shift skips the destroy confirmation. Screenshots are saved as PNG files in
 * the screenshots folder, named after the ship.
 */
using System;
using System.IO;
using Halfling;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Dialogs;
using Halfling.Gui.Quick;
using Halfling.Input;
using Halfling.Timing;
using ZennoVik.Ships;
using ZennoVikShip = ZennoVik.Ships.Ship;
using AbsolutePath = Halfling.IO.AbsolutePath;

namespace ZennoVik.Game.Gui
{
    class ShipContextMenu : ContextMenu
    {
        public ZennoVikShip Ship { get; }

        public ShipContextMenu(ZennoVikShip ship)
        {
            if (ship == null)
                throw new ArgumentNullException("ship");

            Ship = ship;

            AddSeparator();

            MenuItem renameItem = AddItem("Rename Ship", null, OnRenameClicked);
            renameItem.ToolTips.Text = "Change the name of your ship!";

            MenuItem destructItem = AddItem("Self Destruct", null, OnDestructClicked);
            destructItem.ToolTips.Text = "Initiates the self-destruct sequence.";

            MenuItem screenShotItem = AddItem("Screenshot", null, OnScreenShotClicked);
            screenShotItem.ToolTips.Text = "Take a screenshot of the ship and save it to a file.";
        }

        private void OnRenameClicked(object sender, EventArgs e)
        {
            Ship.Metadata.ShowRenameDialog();
        }

        private async void OnDestructClicked(object sender, EventArgs e)
        {
            // The shift check runs first, so with shift held the confirmation dialog is never
            // shown; otherwise only an Option1 response destroys the ship.
            if (App.Keyboard.KeyIsDown(Key.LeftShift) ||
                        await TwoButtonDialog.Show("Destroy the selected ship? This is irreversible!", "DESTROY!!") == TwoButtonDialog.DialogResponse.Option1)
            {
                // Starts the self-destruct with a 1.5 duration.
                Ship.SelfDestruct((Time)1.5f);
            }
        }

        /// <summary>
        /// The "Ship" button comes back as Yes and "Blueprints" as No; Cancel does nothing.
        /// </summary>
        private async void OnScreenShotClicked(object sender, EventArgs e)
        {
            ThreeButtonDialog.DialogResponse response =
                        await ThreeButtonDialog.Show("Take a screenshot of the ship or its blueprints?", "Ship", "Blueprints");
            if (response != ThreeButtonDialog.DialogResponse.Cancel)
            {
                // Creating the folder does nothing if it already exists, so this can run on every
                // save.
                Directory.CreateDirectory(Paths.ScreenshotsFolder);

                // A blank name falls back to "ship", and each invalid file name character becomes
                // an underscore, so "Red/Fox" is saved as "Red_Fox.png".
                string filename = !String.IsNullOrWhiteSpace(Ship.Metadata.ShipName) ? Ship.Metadata.ShipName : "ship";
                foreach (char invalidChar in Path.GetInvalidFileNameChars())
                    filename = filename.Replace(invalidChar, '_');
                // The suffix keeps blueprint shots apart from ship shots of the same name; repeat
                // shots of the same kind share one path.
                if (response == ThreeButtonDialog.DialogResponse.No)
                    filename += "_blueprints";
                string path = new AbsolutePath(Paths.ScreenshotsFolder, String.Format("{0}.png", filename));

                if (response == ThreeButtonDialog.DialogResponse.Yes)
                    Ship.Renderer.SaveFullSizeScreenShotAs(path);
                else
                    Ship.BlueprintRenderer.SaveFullSizeScreenShotAs(path);

                // Not awaited, so the handler finishes while the notice is still showing.
                OneButtonDialog.Show(String.Format("Screenshot saved to {0}", path));
            }
        }
    }
}
