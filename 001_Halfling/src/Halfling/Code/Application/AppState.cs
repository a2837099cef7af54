/*
 * Routes each explicit IAppState member to a protected virtual hook, so subclasses override only
 * the hooks they need while the interface stays hidden from ordinary callers. Every base hook does
 * nothing, GetDebugText returns null and KeepInLimbo returns false. The invoker parameters let an
 * override call into the neighbouring state, but the base hooks never invoke them, so a state that
 * keeps a default stops that chain.
 */
namespace Halfling.Application
{
    /// <summary>
    /// Represets a scalar unit of execution and data in applications.
    /// </summary>
    public class AppState : IAppState
    {
        #region Explicit Interface Properties

        /// <summary>
        /// Exposed as a property on the interface but backed by an overridable method, since C#
        /// properties here cannot be declared protected virtual separately.
        /// </summary>
        bool IAppState.KeepInLimbo { get { return KeepInLimbo(); } }

        #endregion Explicit Interface Properties

        #region Explicit Interface Methods

        void IAppState.Pushed()
        {
            Pushed();
        }

        void IAppState.Popped()
        {
            Popped();
        }

        void IAppState.Activated()
        {
            Activated();
        }

        void IAppState.Deactivated()
        {
            Deactivated();
        }

        /// <summary>
        /// The invoker is forwarded unchanged; whether the parent's Input runs is decided solely by
        /// the override.
        /// </summary>
        void IAppState.Input(StateMethodInvoker inputParent)
        {
            Input(inputParent);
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

        #endregion Explicit Interface Methods

        #region Protected virtual Methods

        //Pace Notification
        protected virtual void Pushed() { }

        protected virtual void Popped() { }

        protected virtual void Activated() { }

        protected virtual void Deactivated() { }

        // Top of Chain

        protected virtual void Input(StateMethodInvoker inputParent) { }

        protected virtual void Draw(StateMethodInvoker drawParent) { }

        protected virtual void Update(StateMethodInvoker updateParent) { }

        /// <summary>
        /// Null rather than an empty string, so a state that overrides nothing contributes no text.
        /// </summary>
        protected virtual string GetDebugText(DebugTextInvoker getParentDebugText) { return null; }

        // Bottom of Chain

        protected virtual bool KeepInLimbo() { return false; }

        #endregion Protected virtual Methods

    }
}
