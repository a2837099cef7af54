namespace ZennoVik.Game.Gui
{
    using System;
    using Halfling;
    using Halfling.Geometry;
    using Halfling.Gui;
    using Halfling.Input;

    /// <summary>
    ///   A <see cref="GameState" />'s MenuBar.
    /// </summary>
    internal class MenuBar : Box
    {
        /// <summary>
        ///   Initializes a new instance of the <see cref="MenuBar" /> class.
        /// </summary>
        public MenuBar(GameState gameState)
        {
            if (gameState == null)
                throw new ArgumentNullException("gameState");

            this._gameState = gameState;

            this.DockMode = DockMode.Top;
            this.Size = new IntVector2D(0, 36);
            this.LayoutMode = LayoutMode.LeftToRight;
            this.DrawFlags = DrawFlags.None;
            this.BorderPadding = new BorderPadding(10, 10, 0, 0);
            this.ControlPadding = new ControlPadding(10, 10);
            this.InputTransparent = true;

            var menu = new Button
            {
                DockMode = DockMode.Right,
                Size = new IntVector2D(50, 0),
                Text = "Menu",
                Hotkey = Key.Escape,
                DrawFlags = ZennoVik.GuiRenderer.AbstractButtonRenderer.DrawBackground | ZennoVik.GuiRenderer.AbstractButtonRenderer.DrawBorder | ZennoVik.GuiRenderer.AbstractButtonRenderer.DrawForeground | ZennoVik.GuiRenderer.AbstractButtonRenderer.DrawLabel | ZennoVik.GuiRenderer.AbstractButtonRenderer.DrawShadow,
                ToolTip = gameState.ToolTipLabel,
                ToolTipText = "Hotkey: Escape",
            };

            this.Add(menu);
            menu.Clicked += (sender, e) => this.ShowMenu();
        }

        /// <summary>
        ///   Occurs when the menu is shown. The event argument contains the shown menu state.
        /// </summary>
        public event Action<GameMenu> ShowingMenu;

        /// <summary>
        ///   Shows the menu.
        /// </summary>
        /// <returns>Returns the shown menu state.</returns>
        public GameMenu ShowMenu()
        {
            var menu = new GameMenu(_gameState);
            this.InvokeShowingMenu(menu);
            App.Controller.PushState(menu);
            return menu;
        }

        /// <summary>
        ///   Invokes the <see cref="ShowingMenu" /> event.
        /// </summary>
        /// <param name="menu">The shown menu state.</param>
        private void InvokeShowingMenu(GameMenu menu)
        {
            if (this.ShowingMenu != null)
                this.ShowingMenu(menu);
        }

        /// <summary>
        ///   Gets the game state.
        /// </summary>
        private readonly GameState _gameState;
    }
}
