/*
 * Implements each IAppState member explicitly and forwards it to a protected virtual method of the
 * same name whose default does nothing. Derived states override only the hooks they need, while
 * outside code reaches them only through the interface.
 */
namespace Halfling.Application
{
    public class AppState : IAppState
    {
        void IAppState.Pushed()
        {
            this.Pushed();
        }

        void IAppState.Popped()
        {
            this.Popped();
        }

        void IAppState.Activated()
        {
            this.Activated();
        }

        void IAppState.Deactivated()
        {
            this.Deactivated();
        }

        void IAppState.Input(StateMethodInvoker inputParent)
        {
            this.Input(inputParent);
        }

        void IAppState.Draw(StateMethodInvoker drawParent)
        {
            Draw(drawParent);
        }

        void IAppState.Update(StateMethodInvoker updateParent)
        {
            Update(updateParent);
        }

        string IAppState.GetDebugText(DebugTextInvoker getParentDebugText)
        {
            return GetDebugText(getParentDebugText);
        }

        protected virtual void Pushed()
        {
        }

        protected virtual void Popped()
        {
        }

        protected virtual void Activated()
        {
        }

        protected virtual void Deactivated()
        {
        }

        /// <summary>
        /// The parent invoker is passed along unchanged. The default bodies never call it, so each
        /// override decides whether and when to invoke it.
        /// </summary>
        protected virtual void Input(StateMethodInvoker inputParent)
        {
        }

        protected virtual void Draw(StateMethodInvoker drawParent)
        {
        }

        protected virtual void Update(StateMethodInvoker updateParent)
        {
        }

        protected virtual string GetDebugText(DebugTextInvoker getParentDebugText)
        {
            // Returns null, not an empty string, when a state adds no debug text.
            return default(string);
        }
    }
}
