/*
 * Base for popup dialogs shown over a parent state: the parent is updated and drawn along with the
 * dialog, a half-transparent black quad dims it, and the dialog's GUI is drawn last, on top.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;


namespace ZennoVik.Menus
{
    abstract class PopupDialog : GuiRoot
    {
        protected PopupDialog()
            : base(null, true)
        {
            AutoClear = false;
        }

        protected override void Update(Halfling.Application.StateMethodInvoker updateParent)
        {
            base.Update(updateParent);
            // Calling the parent's update as well lets the state beneath keep running while the
            // popup is open.
            updateParent();
        }

        protected override void Draw(Halfling.Application.StateMethodInvoker drawParent)
        {
            // The parent is drawn first so the dimming quad and then the dialog's GUI land on top
            // of it.
            drawParent();

            DrawTranslucentOverlay();

            base.Draw(drawParent);
        }

        private static void DrawTranslucentOverlay()
        {
            // The caller's transform is saved and restored at the end so later drawing is
            // unaffected.
            Matrix prevTx = App.Graphics.Transform;

            App.Graphics.Transform = Matrix.YFlip;
            App.Graphics.SetToMaterial(null);

            Quad dimmer = new Quad(
                Rect.FromEdges(-1,-1,1,1),
                new Color(0, 0, 0, 0.5f));
            App.Graphics.Draw<Quad>(ref dimmer);

            App.Graphics.Transform = prevTx;
        }
    }
}
