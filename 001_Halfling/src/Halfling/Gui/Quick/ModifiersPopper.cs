/*
 * Value-type disposable that pops the stored count of modifiers from the quick GUI when disposed;
 * a default instance has a null GUI and a zero count, so it does nothing.
 */
namespace Halfling.Gui.Quick
{
    public struct ModifiersPopper : System.IDisposable
    {
        private readonly IQuickGui _quickGui;
        private readonly int _count;

        public ModifiersPopper(IQuickGui quickGui, int count)
        {
            _quickGui = quickGui;
            _count = count;
        }

        public void PopModifiers()
        {
            _quickGui?.PopModifiers(_count);
        }

        void System.IDisposable.Dispose()
        {
            PopModifiers();
        }
    }
}
