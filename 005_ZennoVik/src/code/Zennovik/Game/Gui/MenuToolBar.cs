namespace ZennoVik.Game.Gui
{
    using Halfling;
    using Halfling.Geometry;
    using Halfling.Gui;

    /// <summary>
    ///   A <see cref="GameState" />'s in-game tool bar.
    /// </summary>
    internal class MenuToolBar : ListBox
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="MenuToolBar" /> class.
        /// </summary>
        public MenuToolBar()
        {
            this.DockMode = DockMode.Top;
            this.AutoHeight = true;
            this.MinSize = new IntVector2D(0, 50);
            this.DrawFlags = DrawFlags.None;
            this.LayoutMode = LayoutMode.Tiled;
            this.LayoutTiledMode = LayoutTiledMode.AutoAll;
            this.ControlPadding = new ControlPadding(10, 10);
            this.BorderPadding = new BorderPadding(20, 0, 10, 0);
            this.InputTransparent = true;
            this.MinSelected = 0;
            this.MaxSelected = 1;
        }
    }
}
