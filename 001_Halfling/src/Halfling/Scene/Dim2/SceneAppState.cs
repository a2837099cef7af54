using System.Linq;

namespace Halfling.Scene.Dim2
{
    public class SceneAppState : SceneRoot, Application.IAppState
    {
        #region Constructors
        public SceneAppState(
            string name = "unnamed root",
            float fixedUpdateIntervalSeconds = 0.016666f)
            : base(name, fixedUpdateIntervalSeconds)
        {
            // Adding Camera

            Node cameraNode = new Node("Camera");
            {
                cameraNode.Components.Add(Camera = new Halfling.Scene.Dim2.Camera());
            }
            Root.Children.Add(cameraNode);

            // Adding Viewport

            Viewport = new Viewport(null, Camera);
        }
        #endregion
        #region Application.IAppState Implementation
        bool Application.IAppState.KeepInLimbo
        {
            get { return KeepInLimbo(); }
        }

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
        #region Current methods. No need to change them
        /// <summary>
        /// Called when a new state is pushed to the stack.
        /// </summary>
        protected virtual void AppStatePushed()
        { }

        /// <summary>
        /// Called right before the state is removed from the stack.
        /// </summary>
        protected virtual void AppStatePopped()
        { }

        /// <summary>
        /// Called when a state becomes active in the stack
        /// </summary>
        protected virtual void AppStateActivated()
        { }

        /// <summary>
        /// Called when a state is no longer active.
        /// </summary>
        protected virtual void AppStateDeactivated()
        { }

        /// <summary>
        /// Input method.
        /// </summary>
        /// <param name="inputParent">The way to invoke the base state</param>
        protected virtual void AppStateInput(Application.StateMethodInvoker inputParent)
        {
            Viewport.Input();
        }

        /// <summary>
        /// Draw method.
        /// </summary>
        /// <param name="drawParent">The way to invoke the base state</param>
        protected virtual void AppStateDraw(Application.StateMethodInvoker drawParent)
        {
            Viewport.Draw();
        }

        /// <summary>
        /// Update method
        /// </summary>
        /// <param name="updateParent">The way to invoke the base state</param>
        protected virtual void AppStateUpdate(Application.StateMethodInvoker updateParent)
        {
            Update();
        }

        /// <summary>
        /// Debug text to be added to window title.
        /// </summary>
        /// <param name="getParentDebugText">Debug text. Can add to this</param>
        protected virtual string GetDebugText(Application.DebugTextInvoker getParentDebugText)
        {
            return null;
        }

        /// <summary>
        /// If true, this state and all states above will stay in suspended animation
        /// until a state below returns false.
        /// </summary>
        protected virtual bool KeepInLimbo()
        {
            return false;
        }
        #endregion
    }
}
