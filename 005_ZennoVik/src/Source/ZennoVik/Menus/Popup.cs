using Halfling;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Graphics;
using Halfling.Input;

namespace ZennoVik.Menus
{
    /// <summary>
    /// Gui state which is a popup gui.
    /// </summary>
    internal abstract class PopupDialog : GuiMaster
    {
        #region Methods

        protected override void Update(StateMethodInvoker updateParent)
        {
            base.Update(updateParent);

            updateParent.Invoke();
        }

        protected override void Draw(StateMethodInvoker drawParent)
        {
            drawParent.Invoke();

            DrawTranslucentOverlay();

            base.Draw(drawParent);
        }

        /// <summary>
        /// Draws a translucent overlay over the entire screen.
        /// </summary>
        private static void DrawTranslucentOverlay()
        {
            // Save matrices.
            var viewMat = App.Renderer.ViewTransform;
            var projMat = App.Renderer.ProjectionTransform;
            var worldMat = App.Renderer.WorldTransform;

            // Set matrices to Full Screen.
            App.Renderer.ProjectionTransform = Matrix.YFlip;
            App.Renderer.ViewTransform = Matrix.Identity;
            App.Renderer.WorldTransform = Matrix.Identity;

            // Set no shader colors.
            App.Renderer.SetToMaterial(null);

            // Draw.
            var quad = new Quad(Rect.FromEdges(-1, -1, 1, 1), new Color(0, 0, 0, 0.5f));
            App.Renderer.Draw(ref quad);

            // Restore matrices.
            App.Renderer.ProjectionTransform = projMat;
            App.Renderer.ViewTransform = viewMat;
            App.Renderer.WorldTransform = worldMat;
        }

        #endregion
    }
}
