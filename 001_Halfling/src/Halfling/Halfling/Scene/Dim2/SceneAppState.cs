/*
 * Adapts a 2D scene root to the application's state stack. Each IAppState call is implemented
 * explicitly and forwarded to a protected virtual hook, so subclasses override the hooks rather
 * than the interface. The constructor builds a camera node under Root and a viewport bound to that
 * camera. The default input and draw hooks go through that viewport, and the update hook runs the
 * inherited scene Update.
 */
namespace Halfling.Scene.Dim2
{
    public class SceneAppState : SceneRoot, Application.IAppState
    {
        /// <summary>
        /// The default fixed update interval of 0.016666 seconds gives about 60 fixed steps per
        /// second.
        /// </summary>
        public SceneAppState(string name = "unnamed root", float fixedUpdateIntervalSeconds = 0.016666f)
            : base(name, fixedUpdateIntervalSeconds)
        {
            SceneNode cameraNode = new SceneNode("Camera");
            cameraNode.Components.Add(Camera = new SceneCamera());
            Root.Children.Add(cameraNode);

            // Camera must already be assigned when this runs, because the viewport is built with
            // it.
            Viewport = new SceneViewport(null, Camera);
        }

        #region App State

        bool Application.IAppState.KeepInLimbo => KeepInLimbo();

        void Application.IAppState.Pushed()
        {
            AppStatePushed();
        }

        void Application.IAppState.Popped()
        {
            AppStatePopped();
        }

        void Application.IAppState.Activated()
        {
            AppStateActivated();
        }

        void Application.IAppState.Deactivated()
        {
            AppStateDeactivated();
        }

        void Application.IAppState.Input(Application.StateMethodInvoker inputParent)
        {
            AppStateInput(inputParent);
        }

        void Application.IAppState.Draw(Application.StateMethodInvoker drawParent)
        {
            AppStateDraw(drawParent);
        }

        void Application.IAppState.Update(Application.StateMethodInvoker updateParent)
        {
            AppStateUpdate(updateParent);
        }

        string Application.IAppState.GetDebugText(Application.DebugTextInvoker getParentDebugText)
        {
            return GetDebugText(getParentDebugText);
        }
        #endregion

        protected virtual void AppStatePushed()
        {

        }

        protected virtual void AppStatePopped()
        {

        }

        protected virtual void AppStateActivated()
        {

        }

        protected virtual void AppStateDeactivated()
        {

        }

        protected virtual void AppStateInput(Application.StateMethodInvoker inputParent)
        {
            // The default never calls inputParent; an override decides whether to use it.
            Viewport.Input();
        }

        protected virtual void AppStateDraw(Application.StateMethodInvoker drawParent)
        {
            Viewport.Draw();
        }

        protected virtual void AppStateUpdate(Application.StateMethodInvoker updateParent)
        {
            Update();
        }

        protected virtual string GetDebugText(Application.DebugTextInvoker getParentDebugText)
        {
            // Returns null by default and never calls getParentDebugText.
            return null;
        }

        protected virtual bool KeepInLimbo()
        {
            return false;
        }
    }
}
