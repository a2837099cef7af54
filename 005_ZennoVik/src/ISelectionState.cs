using Halfling.Scene.Dim2;

namespace ZennoVik.Game.Gui
{
    /// <summary>
    /// Interface used for when the player is interacting with the game area.
    /// </summary>
    interface ISelectionState
    {
        /// <summary>
        /// Draws any underlays before the ships and commands.
        /// </summary>
        void DrawUnderlay(DrawEventArgs e);
        /// <summary>
        /// Draws any overlays after the ships and commands.
        /// </summary>
        void DrawOverlay(DrawEventArgs e);
        /// <summary>
        /// Handles game input.
        /// </summary>
        void Input(InputEventArgs e);
    }
}
