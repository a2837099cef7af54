/*
 * Base behaviour for components attached to a widget. It follows the widget's root and activity
 * through subscriptions made in OnAttached and removed in OnDetaching, and combines them with its
 * own SelfActive flag into IsActive. Each activity change runs internal work first, then the
 * virtual hook, then the public event. Subclasses can queue one-time callbacks for the root's next
 * draw, input or input-or-draw pass. Each is kept in a component-side list and also registered
 * with the current root, and is registered again when the root changes or the component becomes
 * active, until one registration runs it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Halfling.Serialization;
using Halfling.Geometry;
using Halfling.Graphics.RenderTrees;
using Halfling.Gui.Components.Toggles;
using Halfling.Gui.Components.Hierarchy;

namespace Halfling.Gui.Components
  {
  [SerializeContent(Explicit = true)]
  public abstract partial class WidgetComponent : IActiveStateToggled
    {
    #region Events

    /// <summary>
    /// Attaching and Detaching are raised before their virtual hooks; Attached and Detached are
    /// raised after them.
    /// </summary>
    public event EventHandler<WidgetEventArgs> Attaching;

    public event EventHandler<WidgetEventArgs> Attached;

    public event EventHandler<WidgetEventArgs> Detaching;

    public event EventHandler<WidgetEventArgs> Detached;

    /// <summary>
    /// Activated and Deactivated follow IsActive, while SelfActivated and SelfDeactivated fire on
    /// every SelfActive change, even while the widget is inactive.
    /// </summary>
    public event EventHandler<EventArgs> Activated;

    public event EventHandler<EventArgs> Deactivated;

    public event EventHandler<EventArgs> SelfActivated;

    public event EventHandler<EventArgs> SelfDeactivated;

    #endregion

    /// <summary>
    /// True only when the widget's last reported state is active and SelfActive is set; false after
    /// detaching, since OnDetaching clears the widget flag.
    /// </summary>
    public bool IsActive
      {
      get { return _widgetIsActive && SelfActive; }
      }
    [Serialize(Optional = true)]
    public bool SelfActive
      {
      get { return p_selfActive; }
      set
        {
        if (value != p_selfActive)
          {
          p_selfActive = value;

          // The render node follows SelfActive alone, whatever the widget's state.
          _renderNode.IsEnabled = value;

          // p_selfActive is already updated here, so active-only draw callbacks can be queued
          // again for an inactive widget that is still rendering.
          if (value)
            {
            OnComponentActiveBecomesTrue();
            }

          // IsActive only changes if the widget is active, e.g. widget inactive and value false
          // gives no Deactivated, only SelfDeactivated.
          if (_widgetIsActive)
            {
            if (value) InvokeActivated();
            else InvokeDeactivated();
            }


          if (value)
            SelfActivated?.Invoke(this, EventArgs.Empty);
          else
            SelfDeactivated?.Invoke(this, EventArgs.Empty);
          }
        }
      }

    /// <summary>
    /// Goes through the SelfActive setter so the render node and events still update.
    /// </summary>
    bool IActiveStateToggled.Active
      {
      get { return SelfActive; }
      set { SelfActive = value; }
      }

    public Widget Widget
      {
      get
	  {
	  return _widget;
	  }
      // The setter never stores value itself; it moves this component from the old widget's
      // Components to the new one, and null only removes it.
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
	  get
        {
	    return Widget?.Root;
        }
	  }

    /// <summary>
    /// The field is set directly, so no events or render-node update happen during construction.
    /// </summary>
    protected WidgetComponent()
      {
      _renderNode = new InternalNode();

      p_selfActive = true;

      // Named after the runtime type, e.g. a WidgetRaiseController instance gives its node the
      // name "WidgetRaiseController".
      _renderNode.Name = GetType().Name;
      }

    /// <summary>
    /// Uses the SelfActive setter, so events fire if the value differs.
    /// </summary>
    public void CopySettingsFrom(WidgetComponent other)
      {
      if (other == null) throw new ArgumentNullException(nameof(other));

      SelfActive = other.SelfActive;
      }

    #region OVERRIDABLES

    /// <summary>
    /// Defaults: no chained or hit widgets, mouse hooks report false, and no forced rendering while
    /// inactive.
    /// </summary>
    protected internal virtual IEnumerable<Widget> GetChainedWidgets()
	  {
      return Enumerable.Empty<Widget>();
      }

    protected internal virtual IEnumerable<Widget> GetWidgetsUnderPoint(Vector2D uiPoint, bool inputActiveOnly = false, bool frontOccludesBack = false, Predicate<Widget> condition = null)
      {
      return Enumerable.Empty<Widget>();
      }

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

    protected internal virtual bool ShouldForceWidgetRenderingWhenInactive()
      {
      return false;
      }

    #endregion

    #region Callback registration and unregistration

    /// <summary>
    /// The (callback, callOrder) pair is stored in a list and registered with the current root. If
    /// Root is null it waits in the list until a root change or an activation registers it. With
    /// onlyWhenActive it runs only if the component is active, or self-active on a widget that is
    /// still rendering.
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
      Root?.AddOneTimePreDrawCallback((root) =>
        {
        // A registration made on an earlier root does nothing; the pair stays queued for the
        // current root.
        if (root == Root)
          if (IsActive ||
          (SelfActive && Widget != null && Widget.IsRenderingActive))
            {
            // Invoking only when the pair is still in the list means that several root
            // registrations of one pair, e.g. one made before a root change and one after it, run
            // the callback once.
            if (_preActiveGuiDrawCallbacks != null && _preActiveGuiDrawCallbacks.Remove((callback, callOrder)))
              callback.Invoke();
            }

        }, callOrder);
      }

    private void AddOneTimePreGuiDrawCallbackToRoot(Action callback, int callOrder)
      {
      Root?.AddOneTimePreDrawCallback((root) =>
        {
        if (root == Root)
          if (_preGuiDrawCallbacks != null && _preGuiDrawCallbacks.Remove((callback, callOrder)))
            callback.Invoke();

        }, callOrder);
      }

    /// <summary>
    /// Input counterpart of AddOneTimePreGuiDrawCallback; its active-only variant requires
    /// IsActive, with no rendering exception.
    /// </summary>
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

    private void AddOneTimeActiveOnlyPreGuiInputCallbackToRoot(Action callback, int callOrder)
      {
      Root?.AddOneTimePreInputCallback((root) =>
        {
        if (root == Root)
          if (IsActive)
            if (_preActiveGuiInputCallbacks != null && _preActiveGuiInputCallbacks.Remove((callback, callOrder)))
              callback.Invoke();

        }, callOrder);
      }

    private void AddOneTimePreGuiInputCallbackToRoot(Action callback, int callOrder)
      {
      Root?.AddOneTimePreInputCallback((root) =>
        {
        if (root == Root)
          if (_preGuiInputCallbacks != null && _preGuiInputCallbacks.Remove((callback, callOrder)))
            callback.Invoke();

        }, callOrder);
      }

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

    private void AddOneTimeActiveOnlyPreGuiInputOrDrawCallbackToRoot(Action callback, int callOrder)
      {
      Root?.AddOneTimePreInputOrDrawCallback((root) =>
        {
        if (root == Root)
          if (IsActive ||
          (SelfActive && Widget != null && Widget.IsRenderingActive))
            {
            if (_preActiveGuiInputOrDrawCallbacks != null && _preActiveGuiInputOrDrawCallbacks.Remove((callback, callOrder)))
              callback.Invoke();
            }

        }, callOrder);
      }

    private void AddOneTimePreGuiInputOrDrawCallbackToRoot(Action callback, int callOrder)
      {
      Root?.AddOneTimePreInputOrDrawCallback((root) =>
        {
        if (root == Root)
          if (_preGuiInputOrDrawCallbacks != null && _preGuiInputOrDrawCallbacks.Remove((callback, callOrder)))
            callback.Invoke();

        }, callOrder);
      }

    #endregion

    /// <summary>
    /// Expects Widget to already refer to the new widget.
    /// </summary>
    private void OnAttached()
      {
      Widget.RootChanged += OnRootChanged;
      // Registers pending unconditional callbacks with the widget's current root at once, as if
      // the root had just changed.
      OnRootChanged(null, null);

      Widget.Activated += OnWidgetActivated;
      Widget.Deactivated += OnWidgetDeactivated;
      // The widget's events only report later changes, so the current state is copied here.
      _widgetIsActive = Widget.IsActive;

      if (_widgetIsActive && SelfActive)
        InvokeActivated();
      }

    /// <summary>
    /// If the component was active, Deactivated is still raised, pairing the earlier Activated.
    /// </summary>
    private void OnDetaching()
      {
      Widget.RootChanged -= OnRootChanged;

      Widget.Activated -= OnWidgetActivated;
      Widget.Deactivated -= OnWidgetDeactivated;
      if (_widgetIsActive)
        {
        _widgetIsActive = false;
        
        if (SelfActive)
          InvokeDeactivated();
        }
      }

    /// <summary>
    /// Only the unconditional lists are registered here; active-only ones are registered from
    /// OnActivated and OnComponentActiveBecomesTrue.
    /// </summary>
    private void OnRootChanged(object sender, EventArgs e)
      {
      if (_preGuiDrawCallbacks != null)
        foreach ((Action callback, int callOrder) in _preGuiDrawCallbacks)
          AddOneTimePreGuiDrawCallbackToRoot(callback, callOrder);

      if (_preGuiInputCallbacks != null)
        foreach ((Action callback, int callOrder) in _preGuiInputCallbacks)
          AddOneTimePreGuiInputCallbackToRoot(callback, callOrder);

      if (_preGuiInputOrDrawCallbacks != null)
        foreach ((Action callback, int callOrder) in _preGuiInputOrDrawCallbacks)
          AddOneTimePreGuiInputOrDrawCallbackToRoot(callback, callOrder);
      }

    /// <summary>
    /// The flag guard ignores repeated notifications, so Activated is not raised twice.
    /// </summary>
    private void OnWidgetActivated(object sender, EventArgs e)
      {
      if (!_widgetIsActive)
        {
        _widgetIsActive = true;

        if (SelfActive)
          InvokeActivated();
        }
      }

    private void OnWidgetDeactivated(object sender, EventArgs e)
      {
      if (_widgetIsActive)
        {
        _widgetIsActive = false;

        if (SelfActive)
          InvokeDeactivated();
        }
      }

    /// <summary>
    /// A root registration that found the component inactive never invoked its callback, so all
    /// active-only callbacks are registered again.
    /// </summary>
    private void OnActivated()
      {
      if (_preActiveGuiDrawCallbacks != null)
        foreach ((Action callback, int callOrder) in _preActiveGuiDrawCallbacks)
          AddOneTimeActiveOnlyPreGuiDrawCallbackToRoot(callback, callOrder);

      if (_preActiveGuiInputCallbacks != null)
        foreach ((Action callback, int callOrder) in _preActiveGuiInputCallbacks)
          AddOneTimeActiveOnlyPreGuiInputCallbackToRoot(callback, callOrder);

      if (_preActiveGuiInputOrDrawCallbacks != null)
        foreach ((Action callback, int callOrder) in _preActiveGuiInputOrDrawCallbacks)
          AddOneTimeActiveOnlyPreGuiInputOrDrawCallbackToRoot(callback, callOrder);
      }

    /// <summary>
    /// Covers SelfActive turning true while the widget is inactive but rendering: draw and
    /// input-or-draw callbacks may run then, while input-only ones wait for OnActivated.
    /// </summary>
    private void OnComponentActiveBecomesTrue()
      {
      if (!IsActive)
        {
        if (Widget != null && Widget.IsRenderingActive)
          {
          if (_preActiveGuiDrawCallbacks != null)
            foreach ((Action callback, int callOrder) in _preActiveGuiDrawCallbacks)
              AddOneTimeActiveOnlyPreGuiDrawCallbackToRoot(callback, callOrder);

          if (_preActiveGuiInputOrDrawCallbacks != null)
            foreach ((Action callback, int callOrder) in _preActiveGuiInputOrDrawCallbacks)
              AddOneTimeActiveOnlyPreGuiInputOrDrawCallbackToRoot(callback, callOrder);
          }
        }
      }

    /// <summary>
    /// Ends the mouse-over state for this component when it deactivates under the pointer.
    /// </summary>
    private void OnDeactivated()
      {
      if (Widget.IsMouseOver)
        OnMouseLeft();
      }

    #region OVERRIDABLES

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

    #region STATIC METHODS

    /// <summary>
    /// Creates the list on first use, so callback lists stay null until something is queued.
    /// </summary>
    static void AddToList<T>(ref LinkedList<T> list, T value)
      {
      if (list == null)
        list = new LinkedList<T>();

      list.AddLast(value);
      }

    #endregion

    #region INTERNAL INVOCATION METHODS

    internal void InvokeAttaching(Widget widget)
      {
      Attaching?.Invoke(this, new WidgetEventArgs(widget));

      OnComponentAttaching(widget);
      }

    /// <summary>
    /// OnAttached runs first, so the hook and Attached handlers already see the correct IsActive;
    /// Activated can fire before Attached.
    /// </summary>
    internal void InvokeAttached(Widget widget)
      {
      OnAttached();

      OnComponentAttached(widget);

      Attached?.Invoke(this, new WidgetEventArgs(widget));
      }

    /// <summary>
    /// Unwiring runs after the hook, so OnComponentDetaching still sees the component subscribed
    /// and active.
    /// </summary>
    internal void InvokeDetaching(Widget widget)
      {
      Detaching?.Invoke(this, new WidgetEventArgs(widget));

      OnComponentDetaching(widget);
      OnDetaching();
      }

    internal void InvokeDetached(Widget widget)
      {
      OnComponentDetached(widget);

      Detached?.Invoke(this, new WidgetEventArgs(widget));
      }

    private void InvokeActivated()
      {
      OnActivated();

      OnComponentActivated();

      Activated?.Invoke(this, EventArgs.Empty);
      }

    private void InvokeDeactivated()
      {
      OnDeactivated();

      OnComponentDeactivated();

      Deactivated?.Invoke(this, EventArgs.Empty);
      }

    #endregion
    }

  public partial class WidgetComponentEventArgs : EventArgs
    {
    public WidgetComponentEventArgs(WidgetComponent component)
      {
      Component = component;
      }
    }
  }
