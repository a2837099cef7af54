/*
 * Shows one saved-ship library as a closable window of 66×66 icon buttons, tiled left to right
 * from the top left and wrapped into rows. The library is bound to the children, and a factory
 * turns each saved ship into a button. Each button joins the game state's selection manager and,
 * while it has a parent, is mapped in the game state's selection states to a PlaceShipState for
 * that ship's prototype. Closing the window deselects every button.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Geometry;
using Halfling.Gui;
using ZennoVik.Ships;

namespace ZennoVik.Game.Sandbox.Gui
{
    class ShipsToolbox : WindowBox<SelectableButton>
    {
        public ShipsToolbox(SandboxEditor editor, SavedShipLibrary library)
        {
            if (editor == null) throw new ArgumentNullException("editor");

            TitleText = library.Name;

            Children.LayoutAlgorithm = LayoutAlgorithms.TileTopLeftHorizontalWrap;
            Children.BorderPadding = new Borders(10);
            Children.WidgetPadding = new Vector2D(10, 10);

            Children.BindToData(library, savedShip =>
            {
                var btn = new ImageListItem(savedShip.Icon64x64)
                {
                    Size = new IntVector2D(66, 66),
                    ToolTips = { Text = GetTooltipFor(savedShip) },
                };
                
                // All four visual states get the same nine-slice flags, so the frame is drawn the
                // same way whether the button is normal, highlighted, pressed or disabled.
                btn.StateNormalNineSlice.Flags =
                    btn.StateHighlightedNineSlice.Flags =
                    btn.StatePressedNineSlice.Flags =
                    btn.StateDisabledNineSlice.Flags = NineSliceFlags.All;

                btn.ImageRectController.InnerRectMode = Halfling.Gui.Components.Rects.InnerRectMode.Fill;
                
                btn.SelectionController.SelectionManager = editor.GameState.StateSelectionManager;

                var shipPlacer = new ZennoVik.Game.Sandbox.SelectionStates.PlaceShipState(
                    editor, savedShip.Prototype);

                // Registration follows parenting, so a button that leaves the window also drops
                // its placement state.
                btn.Parented += (a, b) => editor.GameState.SelectionStates.Add(btn, shipPlacer);
                btn.Unparented += (a, b) => editor.GameState.SelectionStates.Remove(btn);

                return btn;
            });
        }

        private static string GetTooltipFor(SavedShipLibrary.SavedShip savedShip)
        {
            // The name is escaped because the tooltip is markup. The tooltip shows a bold name, a
            // newline, then the green blueprint cost and the yellow crew count.
            var r = String.Format("<b>{0}</b>\n", StringTools.EscapeForXml(savedShip.ShipName));
            
            r += String.Format("<green>{0}</green>, ", savedShip.Prototype.TotalBlueprintCost.ToMoneyString());
            r += String.Format("<yellow>{0} crew</yellow>", savedShip.Prototype.BlueprintParts.TotalCrewToSpawn);

            return r;
        }

        protected override void OnCloseClicked(object sender, EventArgs args)
        {
            base.OnCloseClicked(sender, args);

            // Make sure nothing in the toolbox is still selected.
            foreach (var b in Children)
                b.IsSelected = false;
        }
    }
}
