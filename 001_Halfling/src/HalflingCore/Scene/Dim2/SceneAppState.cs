/*
 * Adapts a two-dimensional scene root so the application's state stack can drive it. The
 * constructor adds a camera node under the root and builds a viewport around that camera. Each
 * explicit interface member forwards to a protected virtual hook, so subclasses change behaviour
 * by overriding the hooks. By default, input and drawing go through the viewport, update runs the
 * scene's own Update, and the push, pop, activate and deactivate hooks do nothing.
 */
using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Scene.Dim2
{
    public class SceneAppState : SceneRoot, Halfling.Application.IAppState {
        public SceneAppState(string name = "unnamed root", float fixedUpdateIntervalSeconds = 0.016666f)
            : base(name, fixedUpdateIntervalSeconds) {
            Node camera = new Node("Camera");
            camera.Components.Add(this.Camera = new Camera());
            this.Root.Children.Add(camera);
            // The viewport is created only after Camera has been assigned, because it is built on
            // that camera.
            this.Viewport = new Viewport(null, this.Camera);
        }

        void Halfling.Application.IAppState.Pushed() {
            this.AppStatePushed();
        }

        void Halfling.Application.IAppState.Popped() {
            this.AppStatePopped();
        }

        void Halfling.Application.IAppState.Activated() {
            this.AppStateActivated();
        }

        void Halfling.Application.IAppState.Deactivated() {
            this.AppStateDeactivated();
        }

        /// <summary>
        /// The default hooks never use the parent invoker argument, so an override decides whether
        /// to call it.
        /// </summary>
        void Halfling.Application.IAppState.Input(Application.StateMethodInvoker inputParent) {
            this.AppStateInput(inputParent);
        }

        void Halfling.Application.IAppState.Draw(Application.StateMethodInvoker drawParent) {
            this.AppStateDraw(drawParent);
        }

        void Halfling.Application.IAppState.Update(Application.StateMethodInvoker updateParent) {
            this.AppStateUpdate(updateParent);
        }

        string Halfling.Application.IAppState.GetDebugText(Application.DebugTextInvoker getParentDebugText) {
            return GetDebugText(getParentDebugText);
        }

        protected virtual void AppStatePushed() {
        }

        protected virtual void AppStatePopped() {
        }

        protected virtual void AppStateActivated() {
        }

        protected virtual void AppStateDeactivated() {
        }

        protected virtual void AppStateInput(Application.StateMethodInvoker inputParent) {
            this.Viewport.Input();
        }

        protected virtual void AppStateDraw(Application.StateMethodInvoker drawParent) {
            this.Viewport.Draw();
        }

        protected virtual void AppStateUpdate(Application.StateMethodInvoker updateParent) {
            Update();
        }

        protected virtual string GetDebugText(Application.DebugTextInvoker getParentDebugText) {
            // By default this state adds no debug text.
            return null;
        }
    }
}
