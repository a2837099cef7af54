/*
 * Pops one layout from the stored quick GUI when PopLayout is called or the handle is disposed;
 * NoOp holds a null GUI, so popping it does nothing.
 */
namespace Halfling.Gui.Quick
{
    public class LayoutPopper : System.IDisposable
    {
        private readonly IQuickGui _quickGui;

        public LayoutPopper(IQuickGui quickGui)
        {
            _quickGui = quickGui;
        }

        public static readonly LayoutPopper NoOp = new LayoutPopper(null);

        public void PopLayout()
        {
            _quickGui?.PopLayout();
        }

        void System.IDisposable.Dispose()
        {
            PopLayout();
        }
    }
}
