namespace Halfling.Application
{
    /// <summary>
    /// Represests an app state with no data, only invoking the states before/after it.
    /// </summary>
    public class TransparentAppState : AppState
    {
        #region Protected Methods

        protected override void Input(StateMethodInvoker inputParent)
        {
            inputParent.Invoke();
        }

        protected override void Draw(StateMethodInvoker drawParent)
        {
            drawParent.Invoke();
        }

        protected override void Update(StateMethodInvoker updateParent)
        {
            updateParent.Invoke();
        }

        protected override string GetDebugText(DebugTextInvoker getParentDebugText)
        {
            return getParentDebugText.Invoke();
        }

        #endregion Protected Methods
    }
}
