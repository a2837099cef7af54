/*
 * Shows a window of 66x66 icon buttons bound to a saved ship library, one button per saved ship.
 * Tooltips show the ship's name, cost and crew capacity. Each button's placement state is added to
 * the GUI's SelectionStates when the button is parented and removed when it is unparented. That
 * keeps the map in step as the data binding adds and removes buttons. Closing the window deselects
 * every button.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Application;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Selection;
using Halfling.Gui;
using JetBrains.Annotations;
using ZennoVik.Game.CreativeMode.SelectionStates;
using ZennoVik.Game.Gui;
using ZennoVik.Ships;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Game.BountyMode.Gui
{
    class ShipsToolbox : WindowBox<SelectableButton>
    {
        public ShipsToolbox([NotNull] GameRoot game, [NotNull] SavedShipLibrary library)
        {
            if(game == null) throw new ArgumentNullException("game");


            TitleText = library.Name;
            Children.LayoutAlgorithm = LayoutAlgorithms.TileTopLeftHorizontalWrap;
            Children.BorderPadding = new Borders(10);
            Children.WidgetPadding = new Halfling.Geometry.Vector2D(10,10);


            // BindToData calls this factory to build the button for each library entry.
            Children.BindToData(library, savedShip =>
            {
                var btn = new ImageListItem(savedShip.Icon64x64);
                btn.StateNormalNineSlice.Flags = (NineSliceFlags.Bottom | NineSliceFlags.Center | NineSliceFlags.Left | NineSliceFlags.Right | NineSliceFlags.Top);
                btn.StateHighlightedNineSlice.Flags = (NineSliceFlags.Bottom | NineSliceFlags.Center | NineSliceFlags.Left | NineSliceFlags.Right | NineSliceFlags.Top);
                btn.StatePressedNineSlice.Flags = (NineSliceFlags.Bottom | NineSliceFlags.Center | NineSliceFlags.Left | NineSliceFlags.Right | NineSliceFlags.Top);
                btn.StateDisabledNineSlice.Flags = (NineSliceFlags.Bottom | NineSliceFlags.Center | NineSliceFlags.Left | NineSliceFlags.Right | NineSliceFlags.Top);
                btn.Size = new Halfling.Geometry.IntVector2D(66, 66);
                btn.ToolTips.Text = GetTooltipFor(savedShip);
                btn.ImageRectController.InnerRectMode = Halfling.Gui.Components.Rects.InnerRectMode.Stretch;
                btn.SelectionController.SelectionManager = game.Gui.StateSelectionManager;

                // The placer is built once per button from the saved ship's prototype.
                var shipPlacer = new PlaceShipState(game, savedShip.Prototype);

                // Registration follows parenting rather than creation, so a button taken out of
                // the window no longer has an entry in SelectionStates.
                btn.Parented += (a, b) => { game.Gui.SelectionStates.Add(btn, shipPlacer);};
                btn.Unparented += (a, b) => { game.Gui.SelectionStates.Remove(btn); };

                return btn;
            });
        }
      
        private static string GetTooltipFor(SavedShipLibrary.SavedShip savedShip)
        {
            // Only the ship name is XML-escaped for the tooltip markup. The cost and crew values
            // are inserted as they are formatted.
            return string.Format("<b>{0}</b>\n", StringTools.EscapeForXml(savedShip.ShipName)) +
            string.Format("<green>{0}</green>, ", savedShip.Prototype.TotalBlueprintCost.ToMoneyString())+
            string.Format("<yellow>{0} crew</yellow>", savedShip.Prototype.BlueprintParts.TotalCrewCapacity);
        }

        /// <summary>
        /// Base close handling runs first. Then every button is deselected so that no placement
        /// state from this window stays selected.
        /// </summary>
        protected override void OnCloseClicked(object sender, EventArgs args)
        {
            base.OnCloseClicked(sender, args);

            foreach(var btn in Children)
                btn.IsSelected = false;
        }
    }
}
