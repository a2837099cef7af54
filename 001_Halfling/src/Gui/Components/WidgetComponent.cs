/*
 * Provides the base for components that attach to a widget and follow its active state, and that
 * queue one-time callbacks on the widget's GUI root. The component counts as active only while
 * both its own flag and the widget's tracked active flag are true, and it raises events as that
 * combined state changes. The internal Invoke methods drive attachment: OnAttached subscribes to
 * the widget, re-posts queued callbacks and syncs the active flag, and OnDetaching undoes this.
 * Each queued callback is kept in a linked list and posted to the root as a wrapper. The wrapper
 * runs the callback only if it can still remove its entry, so each entry runs at most once however
 * often it is re-posted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Halfling.Gui.Components.Hierarchy;
using Halfling.Gui.Components.Toggles;
using Halfling.Geometry;
using Halfling.Serialization;
using Mathx = System.Math;
using Halfling.Graphics.RenderTrees;

namespace Halfling.Gui.Components
{
    [ReflectiveSerialization(Explicit = true)]
    public abstract partial class WidgetComponent : IReflectiveSerializable, IActiveStateToggled
    {
        public event EventHandler<WidgetEventArgs> Attaching;
        public event EventHandler<WidgetEventArgs> Attached;
        public event EventHandler<WidgetEventArgs> Detaching;
        public event EventHandler<WidgetEventArgs> Detached;

        public event EventHandler<EventArgs> Activated;
        public event EventHandler<EventArgs> Deactivated;

        public event EventHandler<EventArgs> SelfActivated;
        public event EventHandler<EventArgs> SelfDeactivated;

        /// <summary>
        /// The widget half is a cached copy kept current by the widget's Activated and Deactivated
        /// events, not read from the widget on each call.
        /// </summary>
        public bool IsActive => _widgetIsActive && SelfActive;

        [Serialize(Optional = true)]
        public bool SelfActive
        {
            get => p_selfActive;
            set
            {
                // Setting the same value does nothing, so no events are raised twice.
                if(value != p_selfActive)
                {
                    p_selfActive = value;
                    // The render node follows only the self flag, so it is disabled whenever the
                    // component switches itself off, even on an inactive widget.
                    _renderNode.IsEnabled = value;

                    // This runs before the activation events. While the widget is inactive it
                    // still re-posts draw callbacks when the widget is rendering.
                    if(value)
                        OnComponentActiveBecomesTrue();

                    // The combined state changes only when the widget side is already active;
                    // otherwise only the Self events below fire.
                    if(_widgetIsActive)
                    {
                        if(value) InvokeActivated();
                        else      InvokeDeactivated();
                    }

                    // The Self events fire on every real change of the flag, whatever the widget's
                    // state.
                    if(value) SelfActivated?.Invoke(this, EventArgs.Empty);
                    else      SelfDeactivated?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Maps the toggle interface straight onto SelfActive, so toggling through the interface
        /// raises the same events.
        /// </summary>
        bool IActiveStateToggled.Active
        {
            get => SelfActive;
            set => SelfActive = value;
        }
        
        public Widget Widget
        {
            get => _widget;
            // The backing field is not assigned here; the setter only moves this component from
            // the old widget's Components collection to the new one.
            set
            {
                if(_widget != value)
                {
                    _widget?.Components.Remove(this);
                    value?.Components.Add(this);
                }
            }
        }

        public IGuiRoot Root => Widget?.Root;

        protected WidgetComponent()
        {
            // Each component owns its own render node, named after the concrete runtime type, and
            // starts self-active.
            _renderNode = new InternalNode();
            p_selfActive = true;

            _renderNode.Name = GetType().Name;
        }

        public void CopySettingsFrom(WidgetComponent other)
        {
            if(other == null) throw new ArgumentNullException(nameof(other));

            // Goes through the setter, so copying can raise activation and Self events on this
            // component.
            SelfActive = other.SelfActive;
        }

        /// <summary>
        /// The base component chains no other widgets and finds none under a point; derived classes
        /// override these.
        /// </summary>
        protected internal virtual IEnumerable<Widget> GetChainedWidgets()
        {
            return Enumerable.Empty<Widget>();
        }

        protected internal virtual IEnumerable<Widget> GetWidgetsUnderPoint(Vector2D uiPoint, bool inputActiveOnly = false, bool frontOccludesBack = false, Predicate<Widget> condition = null)
        {
            return Enumerable.Empty<Widget>();
        }

        /// <summary>
        /// The base returns false for mouse enter and stay and ignores mouse leave.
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

        protected internal virtual bool ShouldForceWidgetRenderingWhenInactive() => false;

        /// <summary>
        /// The entry is stored before posting, so it survives a root change or a missing root and
        /// can be posted again later. With a null Root nothing is posted until OnRootChanged runs
        /// or, for active-only callbacks, OnActivated runs.
        /// </summary>
        protected void AddOneTimePreGuiDrawCallback(Action callback, bool onlyWhenActive, int callOrder = 0)
        {
            if(onlyWhenActive)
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
            // The wrapper checks that the root calling it is still this component's root. Wrappers
            // left on a previous root therefore do nothing.
            Root?.AddOneTimePreDrawCallback(root =>
            {
                // Draw callbacks also run when the component is self-active on a widget that is
                // rendering but not active. A wrapper that fails this test leaves its entry in the
                // list for a later re-post.
                if(root == Root && (IsActive || (SelfActive && Widget != null && Widget.IsRenderingActive))
                    && _preActiveGuiDrawCallbacks != null && _preActiveGuiDrawCallbacks.Remove((callback, callOrder)))
                {
                    callback();
                }
            }, callOrder);
        }

        private void AddOneTimePreGuiDrawCallbackToRoot(Action callback, int callOrder)
        {
            Root?.AddOneTimePreDrawCallback(root =>
            {
                // Removing the entry before calling is what makes the callback one-time. A second
                // wrapper for the same entry finds nothing to remove and skips it.
                if(root == Root && _preGuiDrawCallbacks != null && _preGuiDrawCallbacks.Remove((callback, callOrder)))
                {
                    callback();
                }
            }, callOrder);
        }

        /// <summary>
        /// Works like the draw variant, but input callbacks that are active-only need the full
        /// IsActive state, with no rendering exception.
        /// </summary>
        protected void AddOneTimePreGuiInputCallback(Action callback, bool onlyWhenActive, int callOrder = 0)
        {
            if(onlyWhenActive)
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
        private void AddOneTimeActiveOnlyPreGuiInputCallbackToRoot(Action callback, int callOrder)
        {
            Root?.AddOneTimePreInputCallback(root =>
            {
                // Unlike the draw checks, there is no rendering-only fallback here. An input
                // callback waits until the component is fully active.
                if(root == Root && IsActive
                    && _preActiveGuiInputCallbacks != null && _preActiveGuiInputCallbacks.Remove((callback, callOrder)))
                {
                    callback();
                }
            }, callOrder);
        }

        private void AddOneTimePreGuiInputCallbackToRoot(Action callback, int callOrder)
        {
            Root?.AddOneTimePreInputCallback(root =>
            {
                if(root == Root && _preGuiInputCallbacks != null && _preGuiInputCallbacks.Remove((callback, callOrder)))
                {
                    callback();
                }
            }, callOrder);
        }

        /// <summary>
        /// This variant posts to the root's combined input-or-draw queue. Its active-only check
        /// uses the same rendering exception as draw callbacks.
        /// </summary>
        protected void AddOneTimePreGuiInputOrDrawCallback(Action callback, bool onlyWhenActive, int callOrder = 0)
        {
            if(onlyWhenActive)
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
        private void AddOneTimeActiveOnlyPreGuiInputOrDrawCallbackToRoot(Action callback, int callOrder)
        {
            Root?.AddOneTimePreInputOrDrawCallback(root =>
            {
                if(root == Root && (IsActive || (SelfActive && Widget != null && Widget.IsRenderingActive)) 
                    && _preActiveGuiInputOrDrawCallbacks != null && _preActiveGuiInputOrDrawCallbacks.Remove((callback, callOrder)))
                {
                    callback();
                }
            }, callOrder);
        }

        private void AddOneTimePreGuiInputOrDrawCallbackToRoot(Action callback, int callOrder)
        {
            Root?.AddOneTimePreInputOrDrawCallback(root =>
            {
                if(root == Root && _preGuiInputOrDrawCallbacks != null && _preGuiInputOrDrawCallbacks.Remove((callback, callOrder)))
                {
                    callback();
                }
            }, callOrder);
        }

        private void OnAttached()
        {
            // Calling the handler at once posts pending callbacks to the root the widget already
            // has, and later root changes re-post them.
            Widget.RootChanged += OnRootChanged;
            OnRootChanged(null, null);

            OnComponentAttached(Widget);

            // The subscriptions are made before the active flag is read, so later widget changes
            // are tracked.
            Widget.Activated   += OnWidgetActivated;
            Widget.Deactivated += OnWidgetDeactivated;

            _widgetIsActive = Widget.IsActive;

            // Attaching to an active widget while self-active counts as an activation, which
            // re-posts active-only callbacks.
            if(_widgetIsActive && SelfActive)
                InvokeActivated();
        }

        private void OnDetaching()
        {
            // Unsubscribes first, so no widget event can change the flag while the component tears
            // down.
            Widget.RootChanged -= OnRootChanged;
            Widget.Activated   -= OnWidgetActivated;
            Widget.Deactivated -= OnWidgetDeactivated;

            OnComponentDetaching(Widget);

            // Detaching from an active widget counts as a deactivation, but events fire only if
            // the component was self-active and so actually active.
            if(_widgetIsActive)
            {
                _widgetIsActive = false;

                if(SelfActive)
                    InvokeDeactivated();
            }
        }

        /// <summary>
        /// Re-posts only the callbacks that are not active-only. Active-only ones are re-posted by
        /// OnActivated.
        /// </summary>
        private void OnRootChanged(object sender, EventArgs e)
        {
            if(_preGuiDrawCallbacks != null)
            {
                foreach(var (callback, order) in _preGuiDrawCallbacks)
                    AddOneTimePreGuiDrawCallbackToRoot(callback, order);
            }

            if(_preGuiInputCallbacks != null)
            {
                foreach(var (callback, order) in _preGuiInputCallbacks)
                    AddOneTimePreGuiInputCallbackToRoot(callback, order);
            }

            if(_preGuiInputOrDrawCallbacks != null)
            {
                foreach(var (callback, order) in _preGuiInputOrDrawCallbacks)
                    AddOneTimePreGuiInputOrDrawCallbackToRoot(callback, order);
            }
        }

        private void OnWidgetActivated(object sender, EventArgs e)
        {
            // Guarded so a repeated widget event does not raise Activated twice.
            if(!_widgetIsActive)
            {
                _widgetIsActive = true;

                if(SelfActive)
                    InvokeActivated();
            }
        }
        
        private void OnWidgetDeactivated(object sender, EventArgs e)
        {
            if(_widgetIsActive)
            {
                _widgetIsActive = false;

                if(SelfActive)
                    InvokeDeactivated();
            }
        }
        
        /// <summary>
        /// Re-posts every pending active-only entry, including those whose earlier wrappers were
        /// skipped while the component was inactive. The hook then runs, and Activated fires
        /// afterwards in InvokeActivated.
        /// </summary>
        private void OnActivated()
        {
            if(_preActiveGuiDrawCallbacks != null)
            {
                foreach(var (callback, order) in _preActiveGuiDrawCallbacks)
                    AddOneTimeActiveOnlyPreGuiDrawCallbackToRoot(callback, order);
            }

            if(_preActiveGuiInputCallbacks != null)
            {
                foreach(var (callback, order) in _preActiveGuiInputCallbacks)
                    AddOneTimeActiveOnlyPreGuiInputCallbackToRoot(callback, order);
            }

            if(_preActiveGuiInputOrDrawCallbacks != null)
            {
                foreach(var (callback, order) in _preActiveGuiInputOrDrawCallbacks)
                    AddOneTimeActiveOnlyPreGuiInputOrDrawCallbackToRoot(callback, order);
            }

            OnComponentActivated();
        }

        private void OnComponentActiveBecomesTrue()
        {
            // When IsActive is true, the setter's following InvokeActivated call re-posts
            // everything, so this branch covers only the rendering-but-inactive case. Input-only
            // callbacks are left out, matching their strict check.
            if(!IsActive && Widget != null && Widget.IsRenderingActive)
            {
                if(_preActiveGuiDrawCallbacks != null)
                {
                    foreach(var (callback, order) in _preActiveGuiDrawCallbacks)
                        AddOneTimeActiveOnlyPreGuiDrawCallbackToRoot(callback, order);
                }

                if(_preActiveGuiInputOrDrawCallbacks != null)
                {
                    foreach(var (callback, order) in _preActiveGuiInputOrDrawCallbacks)
                        AddOneTimeActiveOnlyPreGuiInputOrDrawCallbackToRoot(callback, order);
                }
            }
        }

        private void OnDeactivated()
        {
            // Sends a mouse leave first, so a derived class never stays in a hovered state after
            // deactivation.
            if(Widget.IsMouseOver)
                OnMouseLeft();

            OnComponentDeactivated();
        }
        
        #region [    Protected Methods    ]

        protected virtual void OnComponentAttaching(Widget widget)
        {

        }

        protected virtual void OnComponentAttached(Widget widget)
        {

        }

        protected virtual void OnComponentDetaching(Widget widget)
        {

        }

        protected virtual void OnComponentDetached(Widget widget)
        {

        }
        
        protected virtual void OnComponentActivated()
        {

        }

        protected virtual void OnComponentDeactivated()
        {

        }

        #endregion

        /// <summary>
        /// Creates the list on first use, so lists stay null for callback kinds that are never
        /// used.
        /// </summary>
        private static void AddToList<T>(ref LinkedList<T> list, T value)
        {
            if(list == null)
                list = new LinkedList<T>();
            list.AddLast(value);
        }

        /// <summary>
        /// The first test is true when exactly one side is null. For example, null and 2 give true,
        /// while null and null give false, and both values present are compared by absolute
        /// difference against the delta.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool IsSignificantChange(float? oldValue, float? newValue) => 
            !oldValue.HasValue != !newValue.HasValue || (oldValue.HasValue && Mathx.Abs(oldValue.Value - newValue.Value) > SIGNIFICANT_CHANGE_DELTA);

        /// <summary>
        /// The change is significant if either axis moves by more than the delta, or if exactly one
        /// side is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool IsSignificantChange(Vector2D? oldValue, Vector2D? newValue) => 
            !oldValue.HasValue != !newValue.HasValue || (oldValue.HasValue && (Mathx.Abs(oldValue.Value.X - newValue.Value.X) > SIGNIFICANT_CHANGE_DELTA
                || Mathx.Abs(oldValue.Value.Y - newValue.Value.Y) > SIGNIFICANT_CHANGE_DELTA));

        /// <summary>
        /// The NaN tests are needed because any subtraction with NaN gives NaN and compares false.
        /// Without them, a field changing between NaN and a number would never count as a change.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected bool IsSignificantChange(Rect? oldValue, Rect? newValue) => 
            !oldValue.HasValue != !newValue.HasValue || (oldValue.HasValue && (float.IsNaN(oldValue.Value.X) != float.IsNaN(newValue.Value.X)
                || float.IsNaN(oldValue.Value.Y) != float.IsNaN(newValue.Value.Y) || float.IsNaN(oldValue.Value.Width) != float.IsNaN(newValue.Value.Width)
                || float.IsNaN(oldValue.Value.Height) != float.IsNaN(newValue.Value.Height) || Mathx.Abs(oldValue.Value.X - newValue.Value.X) > SIGNIFICANT_CHANGE_DELTA
                || Mathx.Abs(oldValue.Value.Y - newValue.Value.Y) > SIGNIFICANT_CHANGE_DELTA || Mathx.Abs(oldValue.Value.Width - newValue.Value.Width) > SIGNIFICANT_CHANGE_DELTA
                || Mathx.Abs(oldValue.Value.Height - newValue.Value.Height) > SIGNIFICANT_CHANGE_DELTA));

        internal void InvokeAttaching(Widget widget)
        {
            // The public event fires before the virtual hook.
            Attaching?.Invoke(this, new WidgetEventArgs(widget));
            OnComponentAttaching(widget);
        }

        internal void InvokeAttached(Widget widget)
        {
            // Internal setup runs first, so Attached listeners see subscriptions and the active
            // state already in place.
            OnAttached();
            Attached?.Invoke(this, new WidgetEventArgs(widget));
        }

        internal void InvokeDetaching(Widget widget)
        {
            // Listeners are told before teardown, while the component is still fully wired to the
            // widget.
            Detaching?.Invoke(this, new WidgetEventArgs(widget));
            OnDetaching();
        }

        internal void InvokeDetached(Widget widget)
        {
            // The hook runs before the public Detached event, the reverse of the attaching order.
            OnComponentDetached(widget);
            Detached?.Invoke(this, new WidgetEventArgs(widget));
        }
        
        private void InvokeActivated()
        {
            // The callbacks are re-posted and the hook runs before outside listeners hear of the
            // activation.
            OnActivated();
            Activated?.Invoke(this, EventArgs.Empty);
        }
        
        private void InvokeDeactivated()
        {
            OnDeactivated();
            Deactivated?.Invoke(this, EventArgs.Empty);
        }
    }
}
