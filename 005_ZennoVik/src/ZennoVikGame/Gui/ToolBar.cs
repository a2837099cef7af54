/*
 * A list box docked on the right and sized to its content, with no frame drawn, tiled row first
 * with padding, holding at most one selected item or none.
 */
using Halfling.Gui;
using Halfling.Geometry;

namespace ZennoVik.Game.Gui
{
    class ToolBar : ListBox
    {
        public ToolBar()
        {
            DockMode = DockMode.Right;
            AutoSize = true;
            MinSize = new IntVector2D(50, 0);

            DrawFlags = DrawFlags.None;
            
            LayoutMode = LayoutMode.Tiled;
            LayoutTiledMode = LayoutTiledMode.RowFirst;
            ControlPadding = new ControlPadding(10, 10);
            BorderPadding = new BorderPadding(10, 0, 10, 10);

            MinSelected = 0;
            MaxSelected = 1;
        }
    }
}
