/*
 * Wraps a value in a mutable reference object; the Value field converts implicitly to T.
 */
using Halfling.Gui.DataBinding;

namespace Halfling.Gui.Quick
{
    public class QuickVar<T>
    {
        public T Value;

        public QuickVar(T value)
        {
            Value = value;
        }

        public static implicit operator T(QuickVar<T> qv)
        {
            return qv.Value;
        }
    }
}
