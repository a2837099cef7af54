/*
 * Provides the base of an immediate-style GUI builder whose explicit interface members forward to
 * protected abstract hooks that subclasses implement for declaring and retrieving widgets, nesting
 * layouts, reading variables and reporting the phase. It also keeps one shared stack of widget
 * modifiers. PushModifiers appends a batch, and PopModifiers removes that many entries from the
 * top, so pushes and pops must nest. Subclasses read the active stack through
 * AddModifierStackToList and GetModifierStackCount.
 */
using System;
using System.Collections.Generic;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick.WidgetTypes;
using Halfling.Gui.Quick.Widgets;

namespace Halfling.Gui.Quick
{
    public abstract class QuickGui : IQuickGui
    {
        /// <summary>
        /// Holds modifiers in push order, with the newest at the end; because pops trim from the
        /// end, batches have to be removed in the reverse order of pushing.
        /// </summary>
        private readonly List<IQuickWidgetModifier> _modifierStack = new List<IQuickWidgetModifier>();

        private readonly LayoutPopper _layoutPopper;

        protected QuickGui()
        {
            // This single popper is created once and reused: PushLayout hands back this same
            // instance on every call.
            _layoutPopper = new LayoutPopper(this);
        }


        public abstract IGuiRoot Root { get; }

        public abstract ILayoutAlgorithm LayoutAlgorithm { get; set; }

        public abstract void SetVariable<T>(string variableName, T value);

        QuickGuiPhase IQuickGui.Phase
        {
            get { return GetPhase(); }
        }

        void IQuickGui.InvalidateFutureRetrievals()
        {
            InvalidateFutureRetrievals();
        }

        TWidget IQuickGui.DeclareWidget<TWidget>(IQuickWidgetType<TWidget> widgetType,
            params IQuickWidgetModifier<TWidget>[] modifiers)
        {
            return DeclareWidget(widgetType, modifiers);
        }

        bool IQuickGui.TryRetrieveWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, out TWidget widget,
            params IQuickWidgetModifier<TWidget>[] modifiers)
        {
            return TryRetrieveWidget(widgetType, out widget, modifiers);
        }

        LayoutPopper IQuickGui.PushLayout(WidgetLayoutChildren<Widget> children,
                                          WidgetDockedChildren<Widget> dockedChildren)
        {
            PushLayout(children, dockedChildren);
            return _layoutPopper;
        }

        void IQuickGui.PopLayout()
        {
            PopLayout();
        }

        public ModifiersPopper PushModifiers(params IQuickWidgetModifier[] modifiers)
        {
            if (modifiers != null)
            {
                // Each modifier is appended in array order, and the popper records the batch size.
                // For example, pushing three modifiers onto a stack of two gives five entries, and
                // popping 3 removes indexes 2 to 4.
                for (var i = 0; i < modifiers.Length; ++i)
                    _modifierStack.Add(modifiers[i]);

                return new ModifiersPopper(this, modifiers.Length);
            }

            // A null array pushes nothing, so the popper gets no GUI and a zero count.
            return new ModifiersPopper(null, 0);
        }

        void IQuickGui.PopModifiers(int count)
        {
            // Zero or negative counts leave the stack alone; a count larger than the stack makes
            // RemoveRange throw.
            if (count > 0)
                _modifierStack.RemoveRange(_modifierStack.Count - count, count);
        }

        public QuickVar<T> GetVariable<T>(string variableName, Func<T> initializer)
        {
            // Only this overload supplies an initializer, with default(T) as its fallback; the
            // other two pass a null initializer.
            return GetVariable(variableName, initializer, default(T));
        }

        public QuickVar<T> GetVariable<T>(string variableName, T defaultValue)
        {
            return GetVariable(variableName, null, defaultValue);
        }

        public QuickVar<T> GetVariable<T>(string variableName)
        {
            return GetVariable(variableName, null, default(T));
        }

        protected abstract TWidget DeclareWidget<TWidget>(IQuickWidgetType<TWidget> widgetType,
            params IQuickWidgetModifier<TWidget>[] modifiers)
            where TWidget : Widget;

        protected abstract bool TryRetrieveWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, out TWidget widget,
            params IQuickWidgetModifier<TWidget>[] modifiers)
            where TWidget : Widget;

        protected abstract void InvalidateFutureRetrievals();

        protected void AddModifierStackToList(List<IQuickWidgetModifier> modifiers)
        {
            // Appends the whole stack, oldest first, without clearing whatever the target list
            // already holds.
            modifiers.AddRange(_modifierStack);
        }

        protected abstract void PushLayout(WidgetLayoutChildren<Widget> children,
            WidgetDockedChildren<Widget> dockedChildren);

        protected abstract void PopLayout();

        protected abstract QuickVar<T> GetVariable<T>(string variableName, Func<T> initializer, T defaultValue);

        protected abstract QuickGuiPhase GetPhase();

        protected int GetModifierStackCount()
        {
            return _modifierStack.Count;
        }
    }
}
