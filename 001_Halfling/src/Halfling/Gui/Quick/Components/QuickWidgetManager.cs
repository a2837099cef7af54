/*
 * Runs a user callback against a retained widget tree. Each input frame the callback runs twice:
 * first in a declaration pass that creates widgets or reuses those from the previous pass and
 * removes any not declared again, then, once the root raises OutputRetrievable, in an output pass
 * that hands the same widgets back in declaration order. QuickWidgetManager hooks the host
 * widget's frame events and owns one QuickGuiImpl, which holds the phase, the layout stack, the
 * declared-widget lists and the persistent variables. DeclaredWidget records how each widget was
 * declared so that a later call can match it.
 */
namespace Halfling.Gui.Quick.Components
{
    #region Using Directives

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using Halfling.Geometry;
    using Halfling.Gui.Components;
    using Halfling.Gui.Components.Children;
    using Halfling.Gui.Components.Hierarchy;
    using Halfling.Gui.Components.Visual;
    using Halfling.Gui.Quick.WidgetModifiers;
    using Halfling.Gui.Quick.WidgetTypes;
    using Halfling.Pooling;

    #endregion

    /// <summary>
    /// Manages and updates a collection of Quick Widgets in a Widget hierarchy.
    /// </summary>
    public partial class QuickWidgetManager : WidgetComponent
    {
        /// <summary>
        /// The child collection widgets will be declared directly into by default.
        /// </summary>
        public WidgetLayoutChildren<Widget> Children
        {
            get { return this.p_children; }
            set
            {
                // Null is rejected, so the bottom layout frame always has a collection to fall
                // back to.
                if (value == null) throw new ArgumentNullException("value");
                // Switching to another collection removes every widget of the last pass from its
                // parent, so the next declaration pass creates them all anew in the new
                // collection. Assigning the same collection again does nothing.
                if (value != this.p_children)
                {
                    this.p_children = value;
                    this._quickGui.Clear();
                }
            }
        }



        /// <summary>
        /// The child collection widgets will be declared into when they use a dock mode modifier.
        /// </summary>
        public WidgetDockedChildren<Widget> DockedChildren
        {
            get { return this.p_dockedChildren; }
            set
            {
                // Null is allowed here; docked declarations then go to Children instead (see
                // GetParentFor).
                if (value != this.p_dockedChildren)
                {
                    this.p_dockedChildren = value;
                    this._quickGui.Clear();
                }
            }
        }



        /// <summary>
        /// Creates a new <see cref="QuickWidgetManager" />.
        /// </summary>
        /// <param name="children">
        /// The widget children to declare widgets into by default.
        /// </param>
        /// <param name="dockedChildren">
        /// The docked children to declare widgets into when they specify a dock mode modifier.
        /// </param>
        public QuickWidgetManager(QuickGuiCallback callback, WidgetLayoutChildren<Widget> children, WidgetDockedChildren<Widget> dockedChildren)
        {
            if (children == null) throw new ArgumentNullException("children");
            // _quickGui must exist before the Children and DockedChildren setters below run,
            // because each of them calls its Clear.
            this._quickGui = new QuickGuiImpl(this);
            this.Callback = callback;
            this.Children = children;
            this.DockedChildren = dockedChildren;
        }



        /// <summary>
        /// Creates a new <see cref="QuickWidgetManager" />.
        /// </summary>
        /// <param name="layoutBox">
        /// The layout box to declare widgets into.
        /// </param>
        public QuickWidgetManager(QuickGuiCallback callback, LayoutBox<Widget, Widget> layoutBox)
            : this(callback, layoutBox.Children, layoutBox.DockedChildren)
        {
        }



        /// <summary>
        /// Called when the component detaches from a widget.
        /// </summary>
        /// <param name="widget">
        /// The widget.
        /// </param>
        protected override void OnComponentDetached(Widget widget)
        {
            // Removes the last pass's widgets from their parents; stored variables are kept.
            this._quickGui.Clear();
        }
        
        /// <summary>
        /// Called when the component is activated.
        /// </summary>
        protected override void OnComponentActivated()
        {
            this.Widget.BeforeFrameInput += this.OnBeforeInput;
            this.Widget.BeforeFrameDraw += this.OnBeforeFrameDraw;
        }

        /// <summary>
        /// Called when the component is deactivated.
        /// </summary>
        protected override void OnComponentDeactivated()
        {
            // Removing a handler that is not attached is a no-op for events, so this does not fail
            // after a handler has already unhooked itself.
            this.Widget.BeforeFrameInput -= this.OnBeforeInput;
            this.Widget.BeforeFrameDraw -= this.OnBeforeFrameDraw;
        }



        private void OnBeforeInput(object sender, EventArgs e)
        {
            // Once input arrives, the draw hook is dropped until the component is reactivated, so
            // later frames declare only here. The draw hook only serves a frame that is drawn
            // before any input has been seen.
            this.Widget.BeforeFrameDraw -= this.OnBeforeFrameDraw;
            this._quickGui.DoDeclarations();
            // One-shot subscription: OnOutputRetrievable unsubscribes itself after its output
            // pass, so each declaration pass here is followed by at most one output pass.
            this.Widget.Root.OutputRetrievable += this.OnOutputRetrievable;
        }

        private void OnBeforeFrameDraw(object sender, EventArgs e)
        {
            // Unsubscribes itself, so this declares at most once per activation and is not
            // followed by an output pass.
            this.Widget.BeforeFrameDraw -= this.OnBeforeFrameDraw;
            this._quickGui.DoDeclarations();
        }

        private void OnOutputRetrievable(object sender, EventArgs e)
        {
            // Works on the list that the last DoDeclarations left in _prevDeclaredWidgets.
            this._quickGui.DoOutputs();
            ((IGuiRoot)sender).OutputRetrievable -= this.OnOutputRetrievable;
        }

        #region QuickGuiImpl Class

        private partial class QuickGuiImpl : QuickGui
        {
            public override IGuiRoot Root
            {
                get { return this._manager.Root; }
            }



            public override ILayoutAlgorithm LayoutAlgorithm
            {
                // Forwards to the manager's default Children, not to the collection on top of the
                // layout stack.
                get { return this._manager.Children.LayoutAlgorithm; }
                set { this._manager.Children.LayoutAlgorithm = value; }
            }



            public QuickGuiImpl(QuickWidgetManager manager)
            {
                this._manager = manager;
                this._prevDeclaredWidgets = new List<DeclaredWidget>();
                this._newDeclaredWidgets = new List<DeclaredWidget>();
                // Keyed by value type and name, so one name used with two types gives two separate
                // variables.
                this._variables = new Dictionary<(Type, string), object>();
                this._layoutStack = new Stack<LayoutStackFrame>();
            }



            public void DoDeclarations()
            {
                // _phase decides which calls are allowed; it returns to None only if the pass
                // finishes without throwing.
                this._phase = QuickGuiPhase.Declaration;
                // The manager's own collections form the bottom frame, so the callback starts with
                // a frame for GetParentFor to peek.
                this.PushLayout(this._manager.Children, this._manager.DockedChildren);
                this._manager.Callback?.Invoke(this);
                // If the callback left a frame pushed, this pops that frame instead; the bottom
                // frame remains and the check below throws.
                this.PopLayout();
                if (this._layoutStack.Count > 0)
                    throw new InvalidOperationException("Not all calls to PushLayout() have been balanced by calls to PopLayout().");
                if (this.GetModifierStackCount() > 0)
                    throw new InvalidOperationException("Not all calls to PushModifiers() have been balanced by calls to PopModifiers().");
                // Each reused widget was already taken out of _prevDeclaredWidgets, so only
                // unmatched ones are removed here. Example: the last pass declared [Button, Label]
                // and this one only Button; Label is removed from its parent, and the list becomes
                // [Button].
                this.Clear();
                // This pass's declarations become what the output pass and the next declaration
                // pass match against.
                this._prevDeclaredWidgets.AddRange(this._newDeclaredWidgets);
                this._newDeclaredWidgets.Clear();
                this._phase = QuickGuiPhase.None;
            }



            public void DoOutputs()
            {
                this._phase = QuickGuiPhase.Output;
                // Retrieval restarts at the first widget of the last declaration pass and advances
                // one step per successful match.
                this._nextRetrievalIndex = 0;
                // The same callback runs again, so its retrieval calls must follow the order of
                // its declarations.
                this._manager.Callback?.Invoke(this);
                if (this.GetModifierStackCount() > 0)
                    throw new InvalidOperationException("Not all calls to PushModifiers() have been balanced by calls to PopModifiers().");
                this._phase = QuickGuiPhase.None;
            }



            public void Clear()
            {
                foreach (DeclaredWidget declaredWidget in this._prevDeclaredWidgets)
                {
                    // Only parents that are WidgetChildren<Widget> are removed from; any other
                    // widget is just dropped from the list.
                    WidgetChildren<Widget> parentCollection = declaredWidget.Instance.Parent as WidgetChildren<Widget>;
                    parentCollection?.Remove(declaredWidget.Instance);
                }
                this._prevDeclaredWidgets.Clear();
            }



            /// <summary>
            /// Gets or creates the variable through GetVariable, then overwrites its value.
            /// </summary>
            public override void SetVariable<T>(string variableName, T value)
            {
                QuickVar<T> variable = this.GetVariable<T>(variableName);
                variable.Value = value;
            }



            protected override QuickGuiPhase GetPhase()
            {
                return this._phase;
            }



            protected override TWidget DeclareWidget<TWidget>(IQuickWidgetType<TWidget> widgetType, params IQuickWidgetModifier<TWidget>[] modifiers)
            {
                if (widgetType == null) throw new ArgumentNullException("widgetType");
                if (this._phase != QuickGuiPhase.Declaration)
                    throw new InvalidOperationException("DeclareWidget may only be called while in the Declaration phase.");

                // Stack modifiers come first and the call's own modifiers follow; IsCompatible
                // compares this order.
                using (TempList<IQuickWidgetModifier> totalModifiers = TempList<IQuickWidgetModifier>.Alloc())
                {
                    this.AddModifierStackToList(totalModifiers);
                    if (modifiers != null && modifiers.Length > 0)
                        totalModifiers.AddRange(modifiers);

                    TWidget widget;
                    WidgetChildren<Widget> parentCollection = this.GetParentFor(widgetType, totalModifiers);
                    // Takes the first earlier widget with the same type, modifiers and parent,
                    // wherever it stands, so declarations that change order still reuse widgets.
                    DeclaredWidget prevDeclaredWidget = this.RemoveNextCompatiblePrevDeclaredWidget(widgetType, totalModifiers, parentCollection);
                    if (prevDeclaredWidget != null)
                    {
                        widget = (TWidget)prevDeclaredWidget.Instance;
                        // Raising each reused widget as it is declared makes its place among its
                        // siblings follow this pass's declaration order.
                        parentCollection?.RaiseToFront(widget);
                        this._newDeclaredWidgets.Add(prevDeclaredWidget);
                    }
                    else
                    {
                        // Modifiers run only when a widget is created. A reused widget is not
                        // modified again; reuse already requires an equal modifier list.
                        widget = widgetType.Create();
                        foreach (IQuickWidgetModifier modifier in totalModifiers)
                            modifier?.Modify(widget);
                        // DeclaredWidget builds its own list, because totalModifiers is disposed
                        // when the using block ends.
                        DeclaredWidget declaredWidget = new DeclaredWidget(widget, widgetType, totalModifiers);
                        this._newDeclaredWidgets.Add(declaredWidget);
                        parentCollection?.Add(widget);
                    }
                    return widget;
                }
            }



            /// <summary>
            /// Linear search. A match is removed from _prevDeclaredWidgets so it cannot be handed
            /// out twice in one pass; null means nothing matched.
            /// </summary>
            private DeclaredWidget RemoveNextCompatiblePrevDeclaredWidget<TWidget>(
                IQuickWidgetType<TWidget> widgetType,
                List<IQuickWidgetModifier> modifiers,
                Gui.Components.Hierarchy.IWidgetParent parent
            ) where TWidget : Widget
            {
                for (int i = 0; i < this._prevDeclaredWidgets.Count; i++)
                {
                    DeclaredWidget widget = this._prevDeclaredWidgets[i];
                    if (widget.IsCompatible(widgetType, modifiers, parent))
                    {
                        this._prevDeclaredWidgets.RemoveAt(i);
                        return widget;
                    }
                }
                return null;
            }



            protected override bool TryRetrieveWidget<TWidget>(
                IQuickWidgetType<TWidget> widgetType,
                out TWidget widget,
                params IQuickWidgetModifier<TWidget>[] modifiers
            )
            {
                if (widgetType == null) throw new ArgumentNullException("widgetType");
                if (this._phase != QuickGuiPhase.Output)
                    throw new InvalidOperationException("RetrieveWidget may only be called while in the Output phase.");

                using (TempList<IQuickWidgetModifier> totalModifiers = TempList<IQuickWidgetModifier>.Alloc())
                {
                    this.AddModifierStackToList(totalModifiers);
                    if (modifiers != null && modifiers.Length > 0)
                        totalModifiers.AddRange(modifiers);

                    // Only the widget at the current index is checked, and the null parent skips
                    // the parent comparison.
                    if ((this._nextRetrievalIndex < this._prevDeclaredWidgets.Count)
                        && (this._prevDeclaredWidgets[this._nextRetrievalIndex].IsCompatible(widgetType, totalModifiers, null)))
                    {
                        widget = (TWidget)this._prevDeclaredWidgets[this._nextRetrievalIndex].Instance;
                        this._nextRetrievalIndex++;
                    }
                    else
                    {
                        widget = null;
                        // One miss ends retrieval for the pass. With declarations [Button, Label],
                        // asking for the Label first fails and sets the index to int.MaxValue, so
                        // the following request for the Button fails too.
                        this.InvalidateFutureRetrievals();
                    }
                    return widget != null;
                }
            }



            protected override void InvalidateFutureRetrievals()
            {
                if (this._phase != QuickGuiPhase.Output)
                    throw new InvalidOperationException("InvalidateFutureRetrievals may only be called while in the Output phase.");
                // int.MaxValue is never below the list count, so every later retrieval fails until
                // DoOutputs resets the index.
                this._nextRetrievalIndex = int.MaxValue;
            }



            /// <summary>
            /// Later declarations go into these collections until the matching PopLayout. Children
            /// must be non-null; docked children may be null.
            /// </summary>
            protected override void PushLayout(WidgetLayoutChildren<Widget> children, WidgetDockedChildren<Widget> dockedChildren)
            {
                if (this._phase != QuickGuiPhase.Declaration)
                    throw new InvalidOperationException("PushLayout may only be called while in the Declaration phase.");
                if (children == null) throw new ArgumentNullException("children");
                this._layoutStack.Push(new LayoutStackFrame(children, dockedChildren));
            }



            protected override void PopLayout()
            {
                if (this._phase != QuickGuiPhase.Declaration)
                    throw new InvalidOperationException("PopLayout may only be called while in the Declaration phase.");
                if (this._layoutStack.Count == 0)
                    throw new InvalidOperationException("Too many calls to PopLayout() for the number of calls that were made to PushLayout().");
                this._layoutStack.Pop();
            }



            /// <summary>
            /// The initializer or default applies only when the variable is first created; later
            /// calls return the stored QuickVar. Clear leaves variables alone, so values persist
            /// across passes.
            /// </summary>
            protected override QuickVar<T> GetVariable<T>(string variableName, Func<T> initializer, T defaultValue)
            {
                (Type, string) key = (typeof(T), variableName);
                object variableObj;
                if (this._variables.TryGetValue(key, out variableObj))
                    return (QuickVar<T>)variableObj;
                QuickVar<T> variable = new QuickVar<T>(initializer != null ? initializer() : defaultValue);
                this._variables.Add(key, variable);
                return variable;
            }



            private WidgetChildren<Widget> GetParentFor<TWidget>(IQuickWidgetType<TWidget> widgetType, IEnumerable<IQuickWidgetModifier> modifiers)
                where TWidget : Widget
            {
                // Context menus get no parent collection, so DeclareWidget never adds them to a
                // layout or raises them in one.
                if ((object)widgetType == ContextMenuType.Instance) return null;
                LayoutStackFrame frame = this._layoutStack.Peek();
                // A dock mode modifier from either the stack or the call sends the widget to the
                // top frame's docked children, or to its Children when that frame has none.
                bool hasDockModeModifier = modifiers
                    .Any(m => m is WidgetDockModeModifier);
                if (hasDockModeModifier)
                {
                    WidgetChildren<Widget> dockedChildren = frame.DockedChildren;
                    return dockedChildren ?? frame.Children;
                }
                return frame.Children;
            }

        }

        #endregion
        #region LayoutStackFrame Struct

        /// <summary>
        /// Represents a quick GUIs stack frame.
        /// </summary>
        public struct LayoutStackFrame
        {
            /// <summary>
            /// The children collection that non-docked widgets will be added to in this frame of the stack.
            /// </summary>
            public WidgetLayoutChildren<Widget> Children;

            /// <summary>
            /// The children collection that docked widgets will be added to in this frame of the stack.
            /// </summary>
            public WidgetDockedChildren<Widget> DockedChildren;



            /// <summary>
            /// Creates a new <see cref="LayoutStackFrame" />.
            /// </summary>
            public LayoutStackFrame(WidgetLayoutChildren<Widget> children, WidgetDockedChildren<Widget> dockedChildren)
            {
                this.Children = children;
                this.DockedChildren = dockedChildren;
            }
        }

        #endregion
        #region DeclaredWidget Class

        private partial class DeclaredWidget
        {
            public DeclaredWidget(Widget instance, object type, IEnumerable<IQuickWidgetModifier> modifiers)
            {
                this.Instance = instance;
                this._type = type;
                this._modifiers = new List<IQuickWidgetModifier>(modifiers);
            }



            /// <summary>
            /// Checks whether <see cref="Instance" /> can be treated as another a widget with given type and modifiers.
            /// </summary>
            public bool IsCompatible(object type, List<IQuickWidgetModifier> modifiers, Gui.Components.Hierarchy.IWidgetParent parent)
            {
                // Types are compared by reference, as each widget type is a single instance. A
                // null parent skips the parent check. Modifiers must match pairwise in the same
                // order, so a widget recorded with [A, B] does not match a request for [B, A].
                if (this._type != type) return false;
                if (parent != null && parent != this.Instance.Parent) return false;
                if (this._modifiers.Count != modifiers.Count) return false;
                for (int i = 0; i < modifiers.Count; i++)
                {
                    if (!object.Equals(this._modifiers[i], modifiers[i])) return false;
                }
                return true;
            }
        }

        #endregion
    }
}
