/*
 * Implements IQuickGui by forwarding interface calls to the class's own DeclareWidget,
 * TryRetrieveWidget, PushLayout and related members, and keeps a stack of modifiers. PushModifiers
 * appends modifiers and returns a popper holding their count; PopModifiers removes that many from
 * the end, and derived classes read the current stack through the protected helpers.
 */
using System;
using System.Collections.Generic;

using Halfling.Gui.Components.Children;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick.WidgetTypes;
using Halfling.Gui.Session;

namespace Halfling.Gui.Quick
{
    public abstract partial class QuickGui : IQuickGui
    {
        protected QuickGui()
        {
            _modifierStack = new List<IQuickWidgetModifier>();
            // One popper bound to this GUI is created here and returned by every PushLayout call.
            _layoutPopper = new LayoutPopper(this);
        }

        QuickGuiPhase IQuickGui.Phase => GetPhase();
        
        TWidget IQuickGui.DeclareWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, params IQuickWidgetModifier<TWidget>[] modifiers)
        {
            return DeclareWidget(widgetType, modifiers);
        }
        
        bool IQuickGui.TryRetrieveWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, out TWidget widget, params IQuickWidgetModifier<TWidget>[] modifiers)
        {
            return TryRetrieveWidget(widgetType, out widget, modifiers);
        }
        
        void IQuickGui.InvalidateFutureRetrievals()
        {
            InvalidateFutureRetrievals();
        }

        LayoutPopper IQuickGui.PushLayout(WidgetLayoutChildren<Widget> children, WidgetDockedChildren<Widget> dockedChildren)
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
            if(modifiers != null)
            {
                for(var i = 0; i < modifiers.Length; ++i)
                    _modifierStack.Add(modifiers[i]);
                // The popper records how many were added so popping removes exactly these; a null
                // array gives a popper with no GUI and a count of zero.
                return new ModifiersPopper(this, modifiers.Length);
            }

            return new ModifiersPopper(null, 0);
        }
        
        void IQuickGui.PopModifiers(int count)
        {
            // Removal is from the end, so pushes and pops must nest. For example, with five
            // modifiers stacked, popping two removes the fourth and fifth; zero or negative counts
            // do nothing.
            if(count > 0)
                _modifierStack.RemoveRange(_modifierStack.Count - count, count);
        }

        public QuickVar<T> GetVariable<T>(string variableName, Func<T> initializer)
        {
            return GetVariable(variableName, initializer, default(T));
        }

        public QuickVar<T> GetVariable<T>(string variableName, T defaultValue)
        {
            return GetVariable<T>(variableName, null, defaultValue);
        }

        public QuickVar<T> GetVariable<T>(string variableName)
        {
            return GetVariable<T>(variableName, null, default(T));
        }
        
        protected void AddModifierStackToList(List<IQuickWidgetModifier> modifiers)
        {
            // Modifiers are appended oldest first, in the order they were pushed.
            modifiers.AddRange(_modifierStack);
        }
        
        protected int GetModifierStackCount()
        {
            return _modifierStack.Count;
        }
    }
}
