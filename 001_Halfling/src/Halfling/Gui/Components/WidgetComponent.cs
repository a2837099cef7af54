/*
 * Base for components that live on a Widget. A component counts as active only while both its own
 * flag and the widget's cached activity are true, and it raises Activated or Deactivated only when
 * that combined value changes. The widget drives attachment through the internal Invoke methods:
 * attaching subscribes to the widget's root and activation events, and detaching unsubscribes from
 * them. One-time pre-draw and pre-input callbacks are kept in linked lists and registered with the
 * root as wrappers. A wrapper removes its entry before running the callback, so each callback runs
 * at most once even after repeated re-registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Halfling.Geometry;
using Halfling.Graphics.RenderTrees;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Toggles;
using Halfling.Serialization;

namespace Halfling.Gui.Components
{
    [ReflectiveSerialization(Explicit = true)]
    public abstract partial class WidgetComponent : IActiveStateToggled
    {
        /// <summary>
        /// Read by the Widget property; the setter below does not write it.
        /// </summary>
        private Widget _widget;

        // this is used for updating render tree nodes
        // whenever the render tree node is controlled by a composite component
        // or maybe if special handling on updating is needed.
        protected readonly InternalNode _renderNode;

        /// <summary>
        /// Cached copy of the parent widget's IsActive, kept current by the widget's events; false
        /// while detached.
        /// </summary>
        private bool _widgetIsActive = false;
        /// <summary>
        /// Starts true, so a new component becomes active as soon as its widget is active.
        /// </summary>
        private bool p_selfActive = true;

        public event EventHandler<WidgetEventArgs> Attaching;
        public event EventHandler<WidgetEventArgs> Attached;
        public event EventHandler<WidgetEventArgs> Detaching;
        public event EventHandler<WidgetEventArgs> Detached;

        public event EventHandler<EventArgs> Activated;
        public event EventHandler<EventArgs> Deactivated;

        public event EventHandler<EventArgs> SelfActivated;
        public event EventHandler<EventArgs> SelfDeactivated;

        // This is mostly just used for algorithms that need to search for the widget's
        // parent (virtual) scope.
        // Without this field there would be no way to tell apart the case of the component being
        // inactive because it's self active is false and the case of the component being inactive
        // because parent widget is inactive.
        public bool IsActive
        {
            // For example, widget active with SelfActive false gives false, and the same is true
            // the other way round.
            get { return _widgetIsActive && SelfActive; }
        }

        /// <summary>
        /// Whether this component is active, disregarding both input activation and activation of the parent widget and any other
        /// components other than this one.
        /// </summary>
        [Serialize(Optional = true)]
        public bool SelfActive
        {
            get => p_selfActive;
            set
            {
                // Setting the same value returns early, so nothing below runs twice.
                if (value != p_selfActive)
                {
                    p_selfActive = value;
                    // The render node follows only the component's own flag, not the widget's.
                    _renderNode.IsEnabled = value;

                    if (value)
                    {
                        // Runs before any event so that active-only draw callbacks are
                        // re-registered while the widget renders without being active.
                        OnComponentActiveBecomesTrue();
                    }

                    // While the widget is inactive, IsActive is false both before and after the
                    // change, so no combined event is raised.
                    if (_widgetIsActive)
                    {
                        if (value)
                        {
                            InvokeActivated();
                        }
                        else
                        {
                            InvokeDeactivated();
                        }
                    }

                    // The self events fire after the combined ones and regardless of the widget's
                    // state.
                    if (value)
                    {
                        SelfActivated?.Invoke(this, EventArgs.Empty);
                    }
                    else
                    {
                        SelfDeactivated?.Invoke(this, EventArgs.Empty);
                    }
                }
            }
        }

        bool IActiveStateToggled.Active
        {
            get { return SelfActive; }
            set { SelfActive = value; }
        }

        /// <summary>
        /// The setter does not store the value itself; it moves the component between the widgets'
        /// Components collections. It skips the move when the widget is unchanged, to avoid a
        /// needless remove and re-add.
        /// </summary>
        public Widget Widget
        {
            get { return _widget; }
            set
            {
                if (_widget != value)
                {
                    _widget?.Components.Remove(this);
                    value?.Components.Add(this);
                }
            }
        }

        public IGuiRoot Root
        {
            // Null whenever there is no widget, which makes the callback registrations below skip
            // the root.
            get { return Widget?.Root; }
        }

        protected WidgetComponent()
        {
            _renderNode = new InternalNode();
            // Named after the runtime type, so each subclass's node carries its own class name.
            _renderNode.Name = GetType().Name;
        }

        /// <summary>
        /// Sets the settings of this component to be the same as another, except for the parent widget.
        /// </summary>
        /// <param name="other"></param>
        public void CopySettingsFrom(WidgetComponent other)
        {
            // Copies only SelfActive, and goes through the setter so the render node and the
            // events are updated too.
            if(other == null)
            {
                throw new ArgumentNullException("other");
            }

            this.SelfActive = other.SelfActive;
        }

        /// <summary>
        /// Gets all the widgets that are chained off of this one's input or rendering.
        /// This search is recursive through "chained" widgets.
        /// </summary>
        /// <returns></returns>
        protected internal virtual IEnumerable<Widget> GetChainedWidgets()
        {
            // Default: no chained widgets; subclasses override this.
            return Enumerable.Empty<Widget>();
        }

        /// <summary>
        /// Default: no hits, whatever the point or filters.
        /// </summary>
        protected internal virtual IEnumerable<Widget> GetWidgetsUnderPoint(Vector2D uiPoint, bool inputActiveOnly = false, bool frontOccludesBack = false, Predicate<Widget> condition = null)
        {
            return Enumerable.Empty<Widget>();
        }

        /// <summary>
        /// Default reports false; overrides return their own result.
        /// </summary>
        protected internal virtual bool OnMouseEntered()
        {
            return false;
        }

        protected internal virtual bool OnMouseStayed()
        {
            return false;
        }

        protected internal virtual void OnMouseLeft()
        {
        }

        protected internal virtual void OnUIScaleChanged(float newScale)
        {
        }

        /// <summary>
        /// Whether this component should force rendering by its widget
        /// to continue even if the widget is otherwise inactive.
        /// </summary>
        /// <returns>Whether the component constraints the widget to render even if it's inactive otherwise.</returns>
        protected internal virtual bool ShouldForceWidgetRenderingWhenInactive()
        {
            // Default is false, so rendering is not forced.
            return false;
        }

        #region One-Time Callbacks

        /// <summary>
        /// Active-only draw callbacks still waiting to run. An entry stays until a wrapper runs it,
        /// and the whole list is re-registered on each activation.
        /// </summary>
        private LinkedList<(Action, int)> _preActiveGuiDrawCallbacks; // callbacks added while BEFORE_GUI_ACTIVE_ONLY
        /// <summary>
        /// The entry is recorded in its list before the root wrapper is made, because the wrapper
        /// only runs the callback if it can still remove it. If there is no root yet, the entry
        /// waits: plain entries are registered again on the next root change, and active-only
        /// entries on the next activation.
        /// </summary>
        protected void AddOneTimePreGuiDrawCallback(Action callback, bool onlyWhenActive, int callOrder = 0)
        {
            if (onlyWhenActive)
            {
                AddToList(ref _preActiveGuiDrawCallbacks, (callback, callOrder));
                AddOneTimeActiveOnlyPreGuiDrawCallbackToRoot(callback, callOrder);
            }
            else
            {
                AddToList(ref _preGuiDrawCallbacks, (callback, callOrder));
                AddOneTimePreGuiDrawCallbackToRoot(callback, callOrder);
            }
        }

        private void AddOneTimeActiveOnlyPreGuiDrawCallbackToRoot(Action callback, int callOrder)
        {
            // The r == Root check makes a wrapper left on a previous root do nothing.
            // LinkedList.Remove takes out the first equal (callback, callOrder) tuple, so of
            // several wrappers for one entry only the first to remove it runs the callback.
            Root?.AddOneTimePreDrawCallback(r =>
            {
                if (r == Root)
                {
                    // This also counts a component whose own flag is true while the widget renders
                    // without being active, for example when rendering is forced.
                    bool isActive = IsActive || (SelfActive && Widget != null && Widget.IsRenderingActive);

                    if (isActive)
                    {
                        // make sure the callback was not executed some other way before executing it in here
                        if (_preActiveGuiDrawCallbacks?.Remove((callback, callOrder)) ?? false)
                        {
                            callback();
                        }
                    }
                }
            }, callOrder);
        }

        /// <summary>
        /// Plain draw callbacks still waiting to run; they are re-registered whenever the widget's
        /// root changes.
        /// </summary>
        private LinkedList<(Action, int)> _preGuiDrawCallbacks; // callbacks added while BEFORE_GUI
        private void AddOneTimePreGuiDrawCallbackToRoot(Action callback, int callOrder)
        {
            // assume _preGuiDrawCallbacks already is updated with new element
            Root?.AddOneTimePreDrawCallback(r =>
            {
                // Removal happens before the call, so a callback that throws is not run again by
                // another wrapper.
                if (r == Root && (_preGuiDrawCallbacks?.Remove((callback, callOrder)) ?? false))
                {
                    callback();
                }
            }, callOrder);
        }

        /// <summary>
        /// Active-only input callbacks still waiting to run; re-registered on each activation.
        /// </summary>
        private LinkedList<(Action, int)> _preActiveGuiInputCallbacks; // callbacks added while BEFORE_GUI_ACTIVE_ONLY
        protected void AddOneTimePreGuiInputCallback(Action callback, bool onlyWhenActive, int callOrder = 0)
        {
            if (onlyWhenActive)
            {
                AddToList(ref _preActiveGuiInputCallbacks, (callback, callOrder));
                AddOneTimeActiveOnlyPreGuiInputCallbackToRoot(callback, callOrder);
            }
            else
            {
                AddToList(ref _preGuiInputCallbacks, (callback, callOrder));
                AddOneTimePreGuiInputCallbackToRoot(callback, callOrder);
            }
        }

        /// <summary>
        /// Unlike the draw variants, this requires IsActive strictly; a widget that only renders
        /// does not count.
        /// </summary>
        private void AddOneTimeActiveOnlyPreGuiInputCallbackToRoot(Action callback, int callOrder)
        {
            Root?.AddOneTimePreInputCallback(r =>
            {
                if (r == Root && IsActive)
                {
                    // make sure the callback was not executed some other way before executing it in here
                    if (_preActiveGuiInputCallbacks?.Remove((callback, callOrder)) ?? false)
                    {
                        callback();
                    }
                }
            }, callOrder);
        }

        /// <summary>
        /// Plain input callbacks still waiting to run; re-registered on each root change.
        /// </summary>
        private LinkedList<(Action, int)> _preGuiInputCallbacks; // callbacks added while BEFORE_GUI
        private void AddOneTimePreGuiInputCallbackToRoot(Action callback, int callOrder)
        {
            // assume _preGuiInputCallbacks already is updated with new element
            Root?.AddOneTimePreInputCallback(r =>
            {
                if (r == Root && (_preGuiInputCallbacks?.Remove((callback, callOrder)) ?? false))
                {
                    callback();
                }
            }, callOrder);
        }


        /// <summary>
        /// Active-only callbacks for whichever of input or draw comes first; re-registered on
        /// activation and when the self flag turns on.
        /// </summary>
        private LinkedList<(Action, int)> _preActiveGuiInputOrDrawCallbacks; // callbacks added while BEFORE_GUI_ACTIVE_ONLY
        protected void AddOneTimePreGuiInputOrDrawCallback(Action callback, bool onlyWhenActive, int callOrder = 0)
        {
            if (onlyWhenActive)
            {
                AddToList(ref _preActiveGuiInputOrDrawCallbacks, (callback, callOrder));
                AddOneTimeActiveOnlyPreGuiInputOrDrawCallbackToRoot(callback, callOrder);
            }
            else
            {
                AddToList(ref _preGuiInputOrDrawCallbacks, (callback, callOrder));
                AddOneTimePreGuiInputOrDrawCallbackToRoot(callback, callOrder);
            }
        }

        /// <summary>
        /// Uses the same looser activity test as the draw wrapper, which accepts a widget that
        /// renders.
        /// </summary>
        private void AddOneTimeActiveOnlyPreGuiInputOrDrawCallbackToRoot(Action callback, int callOrder)
        {
            // assume _preActiveGuiInputOrDrawCallbacks already is updated with new element
            Root?.AddOneTimePreInputOrDrawCallback(r =>
            {
                if (r == Root)
                {
                    bool isActive = IsActive || (SelfActive && Widget != null && Widget.IsRenderingActive);

                    if (isActive)
                    {
                        // make sure the callback was not executed some other way before executing it in here
                        if (_preActiveGuiInputOrDrawCallbacks?.Remove((callback, callOrder)) ?? false)
                        {
                            callback();
                        }
                    }
                }
            }, callOrder);
        }

        /// <summary>
        /// Plain callbacks for input or draw; re-registered on each root change.
        /// </summary>
        private LinkedList<(Action, int)> _preGuiInputOrDrawCallbacks; // callbacks added while BEFORE_GUI_OR_INPUT
        private void AddOneTimePreGuiInputOrDrawCallbackToRoot(Action callback, int callOrder)
        {
            // assume _preGuiInputOrDrawCallbacks already is updated with new element
            Root?.AddOneTimePreInputOrDrawCallback(r =>
            {
                if (r == Root && (_preGuiInputOrDrawCallbacks?.Remove((callback, callOrder)) ?? false))
                {
                    callback();
                }
            }, callOrder);
        }

        #endregion

        #region Event Logic
        /// <summary>
        /// Subscribes to RootChanged and then calls the handler at once, so pending callbacks are
        /// registered with the current root. The subclass hook runs before the activation
        /// subscriptions and the cached widget state are set.
        /// </summary>
        private void OnAttached() // after component is added to widget
        {
            Widget.RootChanged += OnRootChanged;
            OnRootChanged(null, null);

            OnComponentAttached(Widget);

            Widget.Activated += OnWidgetActivated;
            Widget.Deactivated += OnWidgetDeactivated;

            // Until here the cache is false, so the combined state can change only in the step
            // below.
            _widgetIsActive = Widget.IsActive;

            if(_widgetIsActive && SelfActive)
            {
                InvokeActivated();
            }
        }

        /// <summary>
        /// Unsubscribes before the subclass hook. It raises Deactivated only if the component had
        /// been active in combination.
        /// </summary>
        private void OnDetaching() // before component is removed from widget
        {
            Widget.RootChanged -= OnRootChanged;
            Widget.Activated -= OnWidgetActivated;
            Widget.Deactivated -= OnWidgetDeactivated;

            OnComponentDetaching(Widget);

            if (_widgetIsActive)
            {
                _widgetIsActive = false;

                if (SelfActive)
                {
                    InvokeDeactivated();
                }
            }
        }

        /// <summary>
        /// Registers only the plain lists with the new root; the active-only lists are registered
        /// again in OnActivated. Duplicate wrappers are harmless, because only the one that removes
        /// the entry runs.
        /// </summary>
        private void OnRootChanged(object sender, EventArgs e)
        {
            // re-add all root-specific callbacks to new root

            if (_preGuiDrawCallbacks != null)
            {
                foreach (var tuple in _preGuiDrawCallbacks)
                {
                    var callback = tuple.Item1;
                    var callOrder = tuple.Item2;
                    AddOneTimePreGuiDrawCallbackToRoot(callback, callOrder);
                }
            }

            if (_preGuiInputCallbacks != null)
            {
                foreach (var tuple in _preGuiInputCallbacks)
                {
                    var callback = tuple.Item1;
                    var callOrder = tuple.Item2;
                    AddOneTimePreGuiInputCallbackToRoot(callback, callOrder);
                }
            }

            if (_preGuiInputOrDrawCallbacks != null)
            {
                foreach (var tuple in _preGuiInputOrDrawCallbacks)
                {
                    var callback = tuple.Item1;
                    var callOrder = tuple.Item2;
                    AddOneTimePreGuiInputOrDrawCallbackToRoot(callback, callOrder);
                }
            }
        }

        private void OnWidgetActivated(object sender, EventArgs e)
        {
            // The guard keeps a repeated widget event from raising a second Activated.
            if (!_widgetIsActive)
            {
                _widgetIsActive = true;

                if (SelfActive)
                {
                    InvokeActivated();
                }
            }
        }

        private void OnWidgetDeactivated(object sender, EventArgs e)
        {
            // Clearing the cache keeps IsActive false from here on, whatever SelfActive is.
            if (_widgetIsActive)
            {
                _widgetIsActive = false;

                if (SelfActive)
                {
                    InvokeDeactivated();
                }
            }
        }

        /// <summary>
        /// Registers the active-only lists with the root again before the subclass hook and the
        /// Activated event.
        /// </summary>
        private void OnActivated()
        {
            // re-add all root-specific callbacks to new root

            if (_preActiveGuiDrawCallbacks != null)
            {
                foreach (var tuple in _preActiveGuiDrawCallbacks)
                {
                    var callback = tuple.Item1;
                    var callOrder = tuple.Item2;
                    AddOneTimeActiveOnlyPreGuiDrawCallbackToRoot(callback, callOrder);
                }
            }

            if (_preActiveGuiInputCallbacks != null)
            {
                foreach (var tuple in _preActiveGuiInputCallbacks)
                {
                    var callback = tuple.Item1;
                    var callOrder = tuple.Item2;
                    AddOneTimeActiveOnlyPreGuiInputCallbackToRoot(callback, callOrder);
                }
            }

            if (_preActiveGuiInputOrDrawCallbacks != null)
            {
                foreach (var tuple in _preActiveGuiInputOrDrawCallbacks)
                {
                    var callback = tuple.Item1;
                    var callOrder = tuple.Item2;
                    AddOneTimeActiveOnlyPreGuiInputOrDrawCallbackToRoot(callback, callOrder);
                }
            }

            OnComponentActivated();
        }

        private void OnComponentActiveBecomesTrue()
        {
            // This covers a self flag turning on while the widget renders but is not active, so
            // OnActivated will not run. Input entries are skipped because their wrappers need
            // IsActive.
            if (!IsActive && Widget != null && Widget.IsRenderingActive)
            {
                // re-add all root-specific callbacks to new root

                if (_preActiveGuiDrawCallbacks != null)
                {
                    foreach (var tuple in _preActiveGuiDrawCallbacks)
                    {
                        var callback = tuple.Item1;
                        var callOrder = tuple.Item2;
                        AddOneTimeActiveOnlyPreGuiDrawCallbackToRoot(callback, callOrder);
                    }
                }

                if (_preActiveGuiInputOrDrawCallbacks != null)
                {
                    foreach (var tuple in _preActiveGuiInputOrDrawCallbacks)
                    {
                        var callback = tuple.Item1;
                        var callOrder = tuple.Item2;
                        AddOneTimeActiveOnlyPreGuiInputOrDrawCallbackToRoot(callback, callOrder);
                    }
                }
            }
        }

        private void OnDeactivated()
        {
            // If the pointer is over the widget, a leave is delivered so the component does not
            // keep its hover state while inactive.
            if (Widget.IsMouseOver)
            {
                OnMouseLeft();
            }

            OnComponentDeactivated();
        }
        #endregion

        #region Internal API

        protected virtual void OnComponentAttaching(Widget widget) { }
        protected virtual void OnComponentAttached(Widget widget) { }

        protected virtual void OnComponentDetaching(Widget widget) { }
        protected virtual void OnComponentDetached(Widget widget) { }

        protected virtual void OnComponentActivated() { }
        protected virtual void OnComponentDeactivated() { }

        #endregion

        /// <summary>
        /// Creates the list on first use, so an unused callback kind allocates nothing.
        /// </summary>
        private static void AddToList<T>(ref LinkedList<T> list, T value)
        {
            if (list == null)
            {
                list = new LinkedList<T>();
            }
            list.AddLast(value);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool IsSignificantChange(float? oldValue, float? newValue)
        {
            // True when exactly one value is null, or when both are set and differ by more than
            // SIGNIFICANT_CHANGE_DELTA. For example, null against 0 is true and null against null
            // is false.
            return !oldValue.HasValue != !newValue.HasValue || oldValue.HasValue && Mathx.Abs(oldValue.Value - newValue.Value) > SIGNIFICANT_CHANGE_DELTA;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool IsSignificantChange(Vector2D? oldValue, Vector2D? newValue)
        {
            // Compares X and Y separately; one axis past the delta is enough.
            return !oldValue.HasValue != !newValue.HasValue || oldValue.HasValue && (Mathx.Abs(oldValue.Value.X - newValue.Value.X) > SIGNIFICANT_CHANGE_DELTA || Mathx.Abs(oldValue.Value.Y - newValue.Value.Y) > SIGNIFICANT_CHANGE_DELTA);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool IsSignificantChange(Rect? oldValue, Rect? newValue)
        {
            // A field that is NaN on one side only counts as a change. Both NaN is no change,
            // since the Abs of NaN compared with > is false.
            return !oldValue.HasValue != !newValue.HasValue || oldValue.HasValue && (
#pragma warning disable CS0252 // Possible unintended reference comparison; left hand side needs cast
                    float.IsNaN(oldValue.Value.X) != float.IsNaN(newValue.Value.X) ||
                    float.IsNaN(oldValue.Value.Y) != float.IsNaN(newValue.Value.Y) ||
                    float.IsNaN(oldValue.Value.Width) != float.IsNaN(newValue.Value.Width) ||
                    float.IsNaN(oldValue.Value.Height) != float.IsNaN(newValue.Value.Height) ||
#pragma warning restore CS0252 // Possible unintended reference comparison; left hand side needs cast
                    Mathx.Abs(oldValue.Value.X - newValue.Value.X) > SIGNIFICANT_CHANGE_DELTA ||
                    Mathx.Abs(oldValue.Value.Y - newValue.Value.Y) > SIGNIFICANT_CHANGE_DELTA ||
                    Mathx.Abs(oldValue.Value.Width - newValue.Value.Width) > SIGNIFICANT_CHANGE_DELTA ||
                    Mathx.Abs(oldValue.Value.Height - newValue.Value.Height) > SIGNIFICANT_CHANGE_DELTA);
        }

        /// <summary>
        /// Invokes the attaching event - should be called by the widget.
        /// </summary>
        internal void InvokeAttaching(Widget widget)
        {
            // The public event fires before the subclass hook.
            Attaching?.Invoke(this, new WidgetEventArgs(widget));
            OnComponentAttaching(widget);
        }

        /// <summary>
        /// Invokes the attached event - should be called by the widget.
        /// </summary>
        internal void InvokeAttached(Widget widget)
        {
            // OnAttached runs first, so Attached listeners already see the subscriptions and any
            // Activated it raised.
            OnAttached();
            Attached?.Invoke(this, new WidgetEventArgs(widget));
        }

        /// <summary>
        /// Invokes the detaching event - should be called by the widget.
        /// </summary>
        internal void InvokeDetaching(Widget widget)
        {
            // The event fires while the widget subscriptions are still in place; OnDetaching
            // removes them afterwards.
            Detaching?.Invoke(this, new WidgetEventArgs(widget));
            OnDetaching();
        }

        /// <summary>
        /// Invokes the detached event - should be called by the widget.
        /// </summary>
        internal void InvokeDetached(Widget widget)
        {
            // The subclass hook runs before the public Detached event.
            OnComponentDetached(widget);
            Detached?.Invoke(this, new WidgetEventArgs(widget));
        }

        private void InvokeActivated()
        {
            // Callbacks are registered again and the subclass hook runs before external listeners
            // hear Activated.
            OnActivated();
            Activated?.Invoke(this, EventArgs.Empty);
        }

        private void InvokeDeactivated()
        {
            // Any mouse leave and the subclass hook come before the public Deactivated event.
            OnDeactivated();
            Deactivated?.Invoke(this, EventArgs.Empty);
        }
    }

    public partial class WidgetComponentEventArgs : EventArgs
    {
        /// <summary>
        /// Carries the given component as the event payload.
        /// </summary>
        public WidgetComponentEventArgs(WidgetComponent component)
        {
            Component = component;
        }
    }
}
