/*
 * Bundles several modifiers for one widget type so they can be applied or compared as a single
 * modifier. The typed Modify runs each entry in array order. The untyped Modify casts an object
 * widget and then delegates to the typed one. Equals and GetHashCode compare the arrays entry by
 * entry.
 */
using System;

namespace Halfling.Gui.Quick.WidgetModifiers
{
    public class QuickWidgetModifierArray<TWidget> : IQuickWidgetModifier<TWidget>, IQuickWidgetModifier where TWidget : class
    {
        private readonly IQuickWidgetModifier<TWidget>[] _modifiers;

        /// <summary>
        /// The array reference is kept as given, not copied. A null array is rejected, but null
        /// entries are allowed.
        /// </summary>
        public QuickWidgetModifierArray(params IQuickWidgetModifier<TWidget>[] modifiers)
        {
            if (modifiers == null)
                throw new ArgumentNullException(nameof(modifiers));
            _modifiers = modifiers;
        }

        void IQuickWidgetModifier.Modify(object widget)
        {
            // A widget that is not a TWidget gives null here, which leads to the
            // InvalidOperationException naming this modifier and the widget's type.
            TWidget typedWidget = widget as TWidget;
            if (typedWidget != null)
                Modify(typedWidget);
            else
                throw new InvalidOperationException(string.Format("Cannot specify a {0} on a widget of type {1}.", GetType().Name, widget.GetType()));
        }

        public void Modify(TWidget widget)
        {
            // Runs in array order and skips null entries, so when two entries write the same
            // property the later one wins.
            for (int i = 0; i < _modifiers.Length; i++)
                _modifiers[i]?.Modify(widget);
        }

        public override bool Equals(object obj)
        {
            QuickWidgetModifierArray<TWidget> other = obj as QuickWidgetModifierArray<TWidget>;
            if (other != null)
                return Equals(other);
            return false;
        }

        public bool Equals(QuickWidgetModifierArray<TWidget> other)
        {
            // For a null other, the lengths cannot match and this returns false. Otherwise entries
            // must match position by position, with object.Equals counting two null entries as
            // equal.
            if (_modifiers.Length != other?._modifiers.Length)
                return false;
            for (int i = 0; i < _modifiers.Length; i++)
            {
                if (!object.Equals(_modifiers[i], other._modifiers[i]))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // Example: entries with hashes 5 and null give 17*23+2 = 393, then 393*29+5 = 11402,
            // then 11402*29+0 = 330658. Null entries add 0, matching how Equals treats them.
            int hash = 17;
            hash = hash * 23 + _modifiers.Length.GetHashCode();
            for (int i = 0; i < _modifiers.Length; i++)
                hash = hash * 29 + (_modifiers[i]?.GetHashCode() ?? 0);
            return hash;
        }
    }

}
