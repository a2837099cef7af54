using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Collections;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Input;
using Halfling.Gui.Quick.WidgetModifiers;

namespace Halfling.Gui.Quick.Components
{
    /// <summary>
    /// Used to implement quick GUIs on a window.
    /// </summary>
    public class QuickWidgetManager : Halfling.Gui.Components.WidgetComponent
    {
        // ========================================
        // Private Members
        // ========================================
        private readonly QuickGuiImpl _quickGui;
        private Halfling.Gui.Components.Children.WidgetLayoutChildren<Widget> p_children;
        private Halfling.Gui.Components.Children.WidgetDockedChildren<Widget> p_dockedChildren;

        // ========================================
        // Properties
        // ========================================

        /// <summary>
        /// Gets or sets the callback.
        /// </summary>
        public QuickGuiCallback Callback { get; set; }
        
        /// <summary>
        /// Gets or sets the child layout that is updated.
        /// </summary>
        /// <exception cref="ArgumentNullException">value is null.</exception>
        public Halfling.Gui.Components.Children.WidgetLayoutChildren<Widget> Children
        {
            get { return p_children; }
            set
            {
                if (value == null) { throw new ArgumentNullException(nameof(value)); }
                if (value != this.p_children)
                {
                    this.p_children = value;
                    _quickGui.Clear();
                }
            }
        }

        /// <summary>
        /// Gets or sets the docked child layout that is updated.
        /// </summary>
        public Halfling.Gui.Components.Children.WidgetDockedChildren<Widget> DockedChildren
        {
            get { return p_dockedChildren; }
            set
            {
                if (value != this.p_dockedChildren)
                {
                    this.p_dockedChildren = value;
                    _quickGui.Clear();
                }
            }
        }

        // ========================================
        // Constructors
        // ========================================

        /// <summary>
        /// Constructs a QuickWidgetManager.
        /// </summary>
        /// <param name="callback">The callback used to declare widgets.</param>
        /// <param name="children">The child layout that will be updated.</param>
        /// <param name="dockedChildren">The docked child layout that will be updated.</param>
        public QuickWidgetManager(QuickGuiCallback callback
                                , Halfling.Gui.Components.Children.WidgetLayoutChildren<Widget> children
                                , Halfling.Gui.Components.Children.WidgetDockedChildren<Widget> dockedChildren)
        {
            if (children == null) { throw new ArgumentNullException(nameof(children)); }
            _quickGui = new QuickGuiImpl(this);
            this.Callback = callback;
            this.Children = children;
            this.DockedChildren = dockedChildren;
        }

        /// <summary>
        /// Constructs a QuickWidgetManager.
        /// </summary>
        /// <param name="callback">The callback used to declare widgets.</param>
        /// <param name="layoutBox">The child layout that will be updated.</param>
        public QuickWidgetManager(QuickGuiCallback callback
                                , LayoutBox<Widget, Widget> layoutBox)
            : this(callback
                   , layoutBox.Children
                   , layoutBox.DockedChildren)
        {
        }

        // ========================================
        // Event Handlers
        // ========================================

        /// <summary>
        /// Called when the component is detached from its parent.
        /// </summary>
        /// <param name="widget">The widget that the component was detached from.</param>
        protected override void OnComponentDetached(Widget widget)
        {
            _quickGui.Clear();
        }

        /// <summary>
        /// Called when this component is activated.
        /// </summary>
        protected override void OnComponentActivated()
        {
            Widget.BeforeFrameInput += OnBeforeInput;
            Widget.BeforeFrameDraw += OnBeforeFrameDraw;
        }

        /// <summary>
        /// Called when this component is deactivated.
        /// </summary>
        protected override void OnComponentDeactivated()
        {
            Widget.BeforeFrameInput -= OnBeforeInput;
            Widget.BeforeFrameDraw -= OnBeforeFrameDraw;
        }

        /// <summary>
        /// Called before the input cyle of a frame.
        /// </summary>
        /// <param name="sender">The object that called the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnBeforeInput(object sender, EventArgs e)
        {
            Widget.BeforeFrameDraw -= OnBeforeFrameDraw; // Declaration already happened during input

            _quickGui.DoDeclarations();

            Widget.Root.OutputRetrievable += OnOutputRetrievable;
        }

        /// <summary>
        /// Called before the drawing of a frame.
        /// </summary>
        /// <param name="sender">The object that called the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnBeforeFrameDraw(object sender, EventArgs e)
        {
            Widget.BeforeFrameDraw -= OnBeforeFrameDraw;

            _quickGui.DoDeclarations();
        }

        /// <summary>
        /// Called when the output of the fram is retrievable.
        /// </summary>
        /// <param name="sender">The object that called the event.</param>
        /// <param name="e">The event arguments.</param>
        private void OnOutputRetrievable(object sender, EventArgs e)
        {
            _quickGui.DoOutputs();

            IGuiRoot root = (IGuiRoot)sender;
            root.OutputRetrievable -= OnOutputRetrievable;
        }

        // ========================================
        // Private Classes
        // ========================================

        /// <summary>
        /// The implementation of the quick gui.
        /// </summary>
        private class QuickGuiImpl : QuickGui
        {
            // ========================================
            // Private Members
            // ========================================
            private readonly QuickWidgetManager _manager;
            private readonly List<DeclaredWidget> _prevDeclaredWidgets = new List<DeclaredWidget>();
            private readonly List<DeclaredWidget> _newDeclaredWidgets = new List<DeclaredWidget>();
            private readonly Dictionary<Pair<Type, string>, object> _variables = new Dictionary<Pair<Type, string>, object>();
            private readonly Stack<LayoutStackFrame> _layoutStack = new Stack<LayoutStackFrame>();
            private readonly List<Halfling.Gui.Quick.WidgetModifiers.IQuickWidgetModifier> _tempModifiers = new List<Halfling.Gui.Quick.WidgetModifiers.IQuickWidgetModifier>();

            private QuickGuiPhase _phase;
            private int _nextRetrievalIndex;

            // ========================================
            // Implementation
            // ========================================

            /// <summary>
            /// Gets the root of the gui.
            /// </summary>
            public override IGuiRoot Root { get { return _manager.Root; } }

            /// <summary>
            /// Gets or sets the current layout algorithm.
            /// </summary>
            public override Halfling.Gui.Components.Children.ILayoutAlgorithm LayoutAlgorithm
            {
                get { return _manager.Children.LayoutAlgorithm; }
                set { _manager.Children.LayoutAlgorithm = value; }
            }

            /// <summary>
            /// Constructs a QuickGui.
            /// </summary>
            /// <param name="manager">The manager that manages it.</param>
            public QuickGuiImpl(QuickWidgetManager manager)
            {
                _manager = manager;
            }

            /// <summary>
            /// Do initial declaration pass (before update cycle).
            /// </summary>
            public void DoDeclarations()
            {
                _phase = QuickGuiPhase.Declaration;
                PushLayout(_manager.Children, _manager.DockedChildren);
                _manager.Callback?.Invoke(this);
                PopLayout();

                if (_layoutStack.Count > 0)
                {
                    throw new InvalidOperationException("Not all calls to PushLayout() have been balanced by calls to PopLayout().");
                }

                if (GetModifierStackCount() > 0)
                {
                    throw new InvalidOperationException("Not all calls to PushModifiers() have been balanced by calls to PopModifiers().");
                }

                Clear(); // Clear widgets that are no longer declared

                _prevDeclaredWidgets.AddRange(_newDeclaredWidgets);
                _newDeclaredWidgets.Clear();

                _phase = QuickGuiPhase.None;
            }

            /// <summary>
            /// Get output pass (after update cycle).
            /// </summary>
            public void DoOutputs()
            {
                _phase = QuickGuiPhase.Output;
                _nextRetrievalIndex = 0;
                _manager.Callback?.Invoke(this);

                if (GetModifierStackCount() > 0)
                {
                    throw new InvalidOperationException("Not all calls to PushModifiers() have been balanced by calls to PopModifiers().");
                }

                _phase = QuickGuiPhase.None;
            }

            /// <summary>
            /// Clears all previously declared widgets (workaround to remove widgets that are no longer declared).
            /// </summary>
            public void Clear()
            {
                foreach (DeclaredWidget declaredWidget in _prevDeclaredWidgets)
                {
                    Halfling.Gui.Components.Children.WidgetChildren<Widget> parent = (Halfling.Gui.Components.Children.WidgetChildren<Widget>)declaredWidget.Instance.Parent;
                    parent?.Remove(declaredWidget.Instance);
                }
                _prevDeclaredWidgets.Clear();
            }

            /// <summary>
            /// Sets a variable value.
            /// </summary>
            /// <typeparam name="T">The type.</typeparam>
            /// <param name="variableName">The variable name.</param>
            /// <param name="value">The variable value.</param>
            public override void SetVariable<T>(string variableName, T value)
            {
                QuickVar<T> variable = GetVariable<T>(variableName);
                variable.Value = value;
            }

            /// <summary>
            /// Gets the current phase.
            /// </summary>
            protected override QuickGuiPhase GetPhase()
            {
                return _phase;
            }

            /// <summary>
            /// Declares a widget in the next available parent.
            /// </summary>
            /// <typeparam name="TWidget">The type of the widget.</typeparam>
            /// <param name="widgetType">The type.</param>
            /// <param name="modifiers">The modifiers to apply.</param>
            /// <returns>The declared widget.</returns>
            protected override TWidget DeclareWidget<TWidget>(Halfling.Gui.Quick.WidgetTypes.IQuickWidgetType<TWidget> widgetType, params Halfling.Gui.Quick.WidgetModifiers.IQuickWidgetModifier<TWidget>[] modifiers)
            {
                if (widgetType == null) { throw new ArgumentNullException(nameof(widgetType)); }
                if (_phase != QuickGuiPhase.Declaration) { throw new InvalidOperationException("DeclareWidget may only be called while in the Declaration phase."); }

                // Obtain all modifiers
                AddModifierStackToList(_tempModifiers);
                if (modifiers != null) { if (modifiers.Length > 0) { _tempModifiers.AddRange(modifiers); } }

                // Find parent
                TWidget widget;

                Halfling.Gui.Components.Children.WidgetChildren<Widget> parent = GetParentFor(widgetType, _tempModifiers);
                DeclaredWidget declaredWidget = RemoveNextCompatiblePrevDeclaredWidget(widgetType, _tempModifiers, parent);
                
                if (declaredWidget != null)
                {
                    // Found compatible and not-yet-removed
                    widget = (TWidget)declaredWidget.Instance;
                    parent?.RaiseToFront(widget); // For correct sorting based on last declaration
                    _newDeclaredWidgets.Add(declaredWidget);
                }
                else
                {
                    // Not found - create and add new one
                    widget = widgetType.Create();
                    for (int i = 0; i < _tempModifiers.Count; i++)
                    {
                        var m = _tempModifiers[i];
                        m?.Modify(widget);
                    }
                    DeclaredWidget newDeclaredWidget = new DeclaredWidget(widget, widgetType, _tempModifiers);
                    _newDeclaredWidgets.Add(newDeclaredWidget);                    

                    parent?.Add(widget);
                }

                // Clear temp modifiers
                _tempModifiers.Clear();

                return widget;
            }

            /// <summary>
            /// Finds the next compatible previously declared widget, and removes it from the list.
            /// </summary>
            /// <typeparam name="TWidget">The type of the widget.</typeparam>
            /// <param name="widgetType">The widget type.</param>
            /// <param name="modifiers">The widget modifiers.</param>
            /// <param name="parent">The parent to find the widget in. Optional.</param>
            /// <returns>The removed widget; null if no matching widget was found.</returns>
            private DeclaredWidget RemoveNextCompatiblePrevDeclaredWidget<TWidget>(Halfling.Gui.Quick.WidgetTypes.IQuickWidgetType<TWidget> widgetType, List<Halfling.Gui.Quick.WidgetModifiers.IQuickWidgetModifier> modifiers, IWidgetParent parent)
                where TWidget : Widget
            {
                for (int i = 0; i < _prevDeclaredWidgets.Count; i++) 
                {
                    DeclaredWidget declaredWidget = _prevDeclaredWidgets[i];
                    if (declaredWidget.IsCompatible(widgetType, modifiers, parent))
                    {
                        _prevDeclaredWidgets.RemoveAt(i);
                        return declaredWidget;
                    }
                }
                return null;
            }

            /// <summary>
            /// Retrieves a widget with a specified type, optionally apply modifiers, and return whether the widget was retrieved.
            /// </summary>
            /// <returns>Whether a widget of a compatible type is available.</returns>
            protected override bool TryRetrieveWidget<TWidget>(Halfling.Gui.Quick.WidgetTypes.IQuickWidgetType<TWidget> widgetType
                                                             , out TWidget widget
                                                             , params Halfling.Gui.Quick.WidgetModifiers.IQuickWidgetModifier<TWidget>[] modifiers)
            {
                if (widgetType == null) { throw new ArgumentNullException(nameof(widgetType)); }
                if (_phase != QuickGuiPhase.Output) { throw new InvalidOperationException("RetrieveWidget may only be called while in the Output phase."); }

                // Obtain all modifiers
                AddModifierStackToList(_tempModifiers);
                if (modifiers != null) { if (modifiers.Length > 0) { _tempModifiers.AddRange(modifiers); } }

                // Attempt to retrieve (also check the compatibility, since the user might call DeclareWidget an extra time instead)
                if (_nextRetrievalIndex < _prevDeclaredWidgets.Count
                    && _prevDeclaredWidgets[_nextRetrievalIndex].IsCompatible(widgetType, _tempModifiers, null))
                {
                    widget = (TWidget)_prevDeclaredWidgets[_nextRetrievalIndex].Instance;
                    _nextRetrievalIndex++;
                }
                else
                {
                    widget = null;
                    InvalidateFutureRetrievals();
                }

                _tempModifiers.Clear();

                return widget != null;
            }

            protected override void InvalidateFutureRetrievals()
            {
                if (_phase != QuickGuiPhase.Output) { throw new InvalidOperationException("InvalidateFutureRetrievals may only be called while in the Output phase."); }
                _nextRetrievalIndex = int.MaxValue;
            }

            /// <summary>
            /// Pushes a layout, explicitly overriding the current layout.
            /// </summary>
            /// <param name="children">The child layout to push.</param>
            /// <param name="dockedChildren">The docked child layout to push.</param>
            protected override void PushLayout(Halfling.Gui.Components.Children.WidgetLayoutChildren<Widget> children, Halfling.Gui.Components.Children.WidgetDockedChildren<Widget> dockedChildren)
            {
                if (_phase != QuickGuiPhase.Declaration) { throw new InvalidOperationException("PushLayout may only be called while in the Declaration phase."); }
                if (children == null) { throw new ArgumentNullException(nameof(children)); }
                _layoutStack.Push(new LayoutStackFrame(children, dockedChildren));
            }

            /// <summary>
            /// Pops the current layout and restores the previous one.
            /// </summary>
            protected override void PopLayout()
            {
                if (_phase != QuickGuiPhase.Declaration) { throw new InvalidOperationException("PopLayout may only be called while in the Declaration phase."); }
                if (_layoutStack.Count == 0) { throw new InvalidOperationException("Too many calls to PopLayout() for the number of calls that were made to PushLayout()."); }
                _layoutStack.Pop();
            }

            /// <summary>
            /// Gets a variable instance, or create it if it doesn't exist yet.
            /// </summary>
            /// <typeparam name="T">The variable type.</typeparam>
            /// <param name="variableName">The variable name.</param>
            /// <param name="initializer">The initialization function.</param>
            /// <param name="defaultValue">The initialization value, where initializer is null.</param>
            /// <returns>The variable.</returns>
            protected override QuickVar<T> GetVariable<T>(string variableName, Func<T> initializer, T defaultValue)
            {
                Pair<Type, string> key = new Pair<Type, string>(typeof(T), variableName);

                object untypedVar;
                if (_variables.TryGetValue(key, out untypedVar))
                {
                    return (QuickVar<T>)untypedVar;
                }

                T initialValue = initializer != null ? initializer() : defaultValue;
                QuickVar<T> variable = new QuickVar<T>(initialValue);
                _variables.Add(key, variable);
                return variable;
            }

            /// <summary>
            /// Gets a parent for a widget.
            /// </summary>
            /// <typeparam name="TWidget">The widget type.</typeparam>
            /// <param name="widgetType">The widget type.</param>
            /// <param name="modifiers">The modifiers.</param>
            /// <returns>The parent; null if the parent is the windows root, or if the widget should not have a parent.</returns>
            private Halfling.Gui.Components.Children.WidgetChildren<Widget> GetParentFor<TWidget>(Halfling.Gui.Quick.WidgetTypes.IQuickWidgetType<TWidget> widgetType, IEnumerable<Halfling.Gui.Quick.WidgetModifiers.IQuickWidgetModifier> modifiers) where TWidget : Widget
            {
                if (widgetType == Halfling.Gui.Quick.WidgetTypes.ContextMenuType.Instance)
                {
                    return null;
                }

                LayoutStackFrame layoutFrame = _layoutStack.Peek();

                // Is it a docked widget ?
                if (modifiers.Any(m => m is WidgetModifiers.WidgetDockModeModifier))
                {
                    return (Halfling.Gui.Components.Children.WidgetChildren<Widget>)layoutFrame.DockedChildren ?? layoutFrame.Children;
                }
                // Else, not a docked widget
                else
                {
                    return layoutFrame.Children;
                }
            }
        }

        /// <summary>
        /// Used to identify a declared widget.
        /// </summary>
        private class DeclaredWidget
        {
            public readonly Widget Instance;
            private readonly object _type;
            private readonly List<Halfling.Gui.Quick.WidgetModifiers.IQuickWidgetModifier> _modifiers;
            
            /// <summary>
            /// Constructs a DeclaredWidget.
            /// </summary>
            /// <param name="instance">The widget instance.</param>
            /// <param name="type">The widget type.</param>
            /// <param name="modifiers">The widget modifiers.</param>
            public DeclaredWidget(Widget instance, object type, IEnumerable<Halfling.Gui.Quick.WidgetModifiers.IQuickWidgetModifier> modifiers)
            {
                Instance = instance;
                _type = type;
                _modifiers = new List<Halfling.Gui.Quick.WidgetModifiers.IQuickWidgetModifier>(modifiers);
            }

            /// <summary>
            /// Evaluates whether another DeclaredWidget with a different Widget instance can be considered to refer to the same "type of" widget as this DeclaredWidget.
            /// </summary>
            /// <param name="type">The widget type of the potentially same widget.</param>
            /// <param name="modifiers">The widget modifiers of the potentially same widget.</param>
            /// <param name="parent">The widget instance's parent, to restrict the search to a parent. Optional.</param>
            /// <returns>Whether the two DeclaredWidget have the same Type and modifiers.</returns>
            public bool IsCompatible(object type, List<Halfling.Gui.Quick.WidgetModifiers.IQuickWidgetModifier> modifiers, IWidgetParent parent)
            {
                if (_type != type) { return false; }
                if (parent != null && parent != Instance.Parent) { return false; }
                if (_modifiers.Count != modifiers.Count) { return false; }
                for (int i = 0; i < modifiers.Count; i++)
                {
                    if (!object.Equals(_modifiers[i], modifiers[i])) { return false; }
                }
                return true;
            }
        }

        /// <summary>
        /// Contains information about the current layout position.
        /// </summary>
        public struct LayoutStackFrame
        {
            public readonly Halfling.Gui.Components.Children.WidgetLayoutChildren<Widget> Children;
            public readonly Halfling.Gui.Components.Children.WidgetDockedChildren<Widget> DockedChildren;

            /// <summary>
            /// Constructs a LayoutStackFrame.
            /// </summary>
            /// <param name="children">The children.</param>
            /// <param name="dockedChildren">The docked children.</param>
            public LayoutStackFrame(Halfling.Gui.Components.Children.WidgetLayoutChildren<Widget> children, Halfling.Gui.Components.Children.WidgetDockedChildren<Widget> dockedChildren)
            {
                Children = children;
                DockedChildren = dockedChildren;
            }
        }
    }
}
