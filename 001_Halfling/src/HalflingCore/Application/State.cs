/*
 * Gives every IState callback an empty default. Each interface member is implemented explicitly
 * and forwards to a matching protected virtual hook, so outside code reaches the hooks only
 * through IState. Subclasses override only the hooks they need.
 */
namespace Halfling.Application
{
    public class State : IState
    {
        void IState.Pushed() { Pushed(); }
        void IState.Popped() { Popped(); }
        void IState.Activated() { Activated(); }
        void IState.Deactivated() { Deactivated(); }
        /// <summary>
        /// The parent invoker is passed through untouched, and the default Input never calls it.
        /// </summary>
        void IState.Input(StateMethodInvoker inputParent) { this.Input(inputParent); }
        void IState.Draw(StateMethodInvoker drawParent) { Draw(drawParent); }
        void IState.Update(StateMethodInvoker updateParent) { Update(updateParent); }
        string IState.GetDebugText(DebugTextInvoker getParentDebugText) { return GetDebugText(getParentDebugText); }
        protected virtual void Pushed() { }
        protected virtual void Popped() { }
        protected virtual void Activated() { }
        protected virtual void Deactivated() { }
        protected virtual void Input(StateMethodInvoker inputParent) { }
        protected virtual void Draw(StateMethodInvoker drawParent) { }
        protected virtual void Update(StateMethodInvoker updateParent) { }
        /// <summary>
        /// By default there is no debug text: this returns null, not an empty string.
        /// </summary>
        protected virtual string GetDebugText(DebugTextInvoker getParentDebugText) { return null; }
    }
}
