using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Halfling.Pooling;

namespace Halfling.Events
{
  /// <summary>Provides utilities for registering for weak event patterns.</summary>
  /// <remarks>This class holds weak references to registered event handlers (delegates). It does
  /// not keep strong references to invocation targets.</remarks>
  public static partial class WeakEventHandler
  {
    /// <summary>The static events dictionary. Key is the event and value is the event state.</summary>
    private static Dictionary<EventInfo, object> s_staticEvents = new Dictionary<EventInfo, object>();

    /// <summary>Dictionary that stores information about each static event. Key is a (Type, EventName, AllowNonPublic) tuple,
    /// and value is the EventInfo.</summary>
    private static Dictionary<(Type, string, bool), EventInfo> s_staticEventInfoCache = new Dictionary<(Type, string, bool), EventInfo>();

    /// <summary>Dictionary where key is an object that implements an event and value is a dictionary of that object's events.
    /// The element type of the dictionary that is the value of this dictionary is EventInfo for key and EventState as a value. </summary>
    private static ConditionalWeakTable<object, Dictionary<EventInfo, object>> s_sourceObjects = new ConditionalWeakTable<object, Dictionary<EventInfo, object>>();

    /// <summary>Stores information about a specific event.</summary>
    /// <typeparam name="TEventArgs">Event type.</typeparam>
    private class EventState<TEventArgs>
    {
      /// <summary>List of subscribers.</summary>
      private List<Subscriber<TEventArgs>> _subscribers;

      /// <summary>Object that contains this event. For static events this is null.</summary>
      private object _source;

      /// <summary>EventInfo of the source event.</summary>
      private EventInfo _eventInfo;

      /// <summary>Actual EventHandler to pass to -= and += event source calls.</summary>
      private EventHandler<TEventArgs> _handler;

      /// <summary>Count of event subscribers after last Purge. Used to protect against excessive accumulation of dead subscribers.</summary>
      private int _countAfterLastPurge;

      /// <summary>Instantiates new instance of the EventState class.</summary>
      /// <param name="source">Event source. Can be null for a static event.</param>
      /// <param name="eventInfo">EventInfo that corresponds to the EventHandler.</param>
      public EventState(object source, EventInfo eventInfo)
      {
        _subscribers = new List<Subscriber<TEventArgs>>();
        _source = source;
        _eventInfo = eventInfo;
        _handler = OnSourceEventFired;
      }

      /// <summary>Adds specified subscriber.</summary>
      /// <param name="eventHandler">Event handler/subscriber.</param>
      public void AddSubscriber(Subscriber<TEventArgs> eventHandler)
      {
        lock (_subscribers)
        {
          bool wasEmpty = _subscribers.Count == 0;

          // purge if too many objects were created
          // since the last purge or if there is no room left
          if (_subscribers.Count == _subscribers.Capacity ||
              _subscribers.Count + 1 > _countAfterLastPurge * 2)
          {
            Purge();
          }

          _subscribers.Add(eventHandler);

          // if this is the only subscriber, subscribe to the original event
          if (wasEmpty)
          {
            _eventInfo.AddMethod.Invoke(_source, new object[] { _handler });
          }
        }
      }

      /// <summary>Removes specified subscriber from the subscribers list.</summary>
      /// <param name="eventHandler">Event handler/subscriber.</param>
      /// <returns>True if event handler was removed. False otherwise.</returns>
      public bool RemoveSubscriber(EventHandler<TEventArgs> eventHandler)
      {
        bool removed = false;

        lock (_subscribers)
        {
          for (int i = 0; i < _subscribers.Count;)
          {
            var subscriber = _subscribers[i];
            object target;
            if (subscriber.Target.TryGetTarget(out target))
            {
              if (target == eventHandler.Target &&
                  eventHandler.Method == subscriber.Method)
              {
                _subscribers.RemoveAt(i);
                _countAfterLastPurge--;
                removed = true;
                break;
              }
              else
              {
                i++;
                continue;
              }
            }
            else
            {
              //this one is dead, remove it from the list
              _subscribers.RemoveAt(i);
              _countAfterLastPurge--;
            }
          }

          // if last event handler was removed, unsubscribe
          // from the original event
          if (_subscribers.Count == 0)
          {
            _eventInfo.RemoveMethod.Invoke(_source, new object[] { _handler });
          }
        }

        return removed;
      }

      /// <summary>Called when source event is fired.</summary>
      /// <param name="sender"></param>
      /// <param name="args"></param>
      private void OnSourceEventFired(object sender, TEventArgs args)
      {
        bool needsClean = false;

        using (TempList<Subscriber<TEventArgs>> subscribers = TempList<Subscriber<TEventArgs>>.Alloc())
        {
          lock (_subscribers)
          {
            subscribers.AddRange(_subscribers);
          }

          for (int i = 0; i < subscribers.Count; i++)
          {
            var subscriber = subscribers[i];
            object target;
            if (subscriber.Target.TryGetTarget(out target))
            {
              subscriber.OpenEventHandler.Invoke(target, sender, args);
            }
            else
            {
              needsClean = true;
            }
          }
        }

        if (needsClean)
        {
          lock (_subscribers)
          {
            Purge();
            if (_subscribers.Count == 0)
            {
              _eventInfo.RemoveMethod.Invoke(_source, new object[] { _handler });
            }
          }
        }
      }

      /// <summary>Removes all collected objects that are not referenced anymore.</summary>
      private void Purge()
      {
        for (int i = 0; i < _subscribers.Count;)
        {
          var subscriber = _subscribers[i];
          object target;
          if (subscriber.Target.TryGetTarget(out target))
          {
            i++;
          }
          else
          {
            //this one is dead, remove it from the list
            _subscribers.RemoveAt(i);
          }
        }

        _countAfterLastPurge = _subscribers.Count;
      }
    }

    /// <summary>Stores information about single event subscriber.</summary>
    /// <typeparam name="TEventArgs">Type of arguments of the associated event.</typeparam>
    private class Subscriber<TEventArgs>
    {
      /// <summary>Method that subscribed to one of the events.</summary>
      public MethodInfo Method { get; private set; }

      /// <summary>Weak reference to the target.</summary>
      public WeakReference<object> Target { get; private set; }

      /// <summary>Delegate that includes target as a parameter.</summary>
      public IOpenDelegate<TEventArgs> OpenEventHandler { get; private set; }

      /// <summary>Static map that stores open event handlers. This allows us to avoid recreating open event handler
      /// every time we attach event handler to an event source.</summary>
      private static ConcurrentDictionary<MethodInfo, IOpenDelegate<TEventArgs>> s_openDelegates;

      /// <summary>Instantiates new instance of the Subscriber class.</summary>
      /// <param name="eventHandler">Event handler to wrap.</param>
      public Subscriber(EventHandler<TEventArgs> eventHandler)
      {
        if (eventHandler.Target == null)
        {
          throw new ArgumentException("Only instance methods are supported.", nameof(eventHandler));
        }

        Method = eventHandler.Method;

        OpenEventHandler = s_openDelegates.GetOrAdd(Method, mi =>
        {
          if (mi.IsStatic)
          {
            throw new ArgumentException("Only instance methods are supported.", nameof(eventHandler));
          }

          if (mi.DeclaringType.IsValueType)
          {
            throw new ArgumentException("Value types are not supported.", nameof(eventHandler));
          }

          var openDelegateType = typeof(OpenDelegate<,>).MakeGenericType(mi.DeclaringType, typeof(TEventArgs));
          return (IOpenDelegate<TEventArgs>)openDelegateType.GetConstructor(new Type[] { typeof(MethodInfo) }).Invoke(new object[] { mi });
        });

        Target = new WeakReference<object>(eventHandler.Target);
      }

      /// <summary>Initializes static members of the Subscriber class.</summary>
      static Subscriber()
      {
        s_openDelegates = new ConcurrentDictionary<MethodInfo, IOpenDelegate<TEventArgs>>();
      }
    }

    /// <summary>Used to speed up event firing by avoiding MethodInfo.Invoke.</summary>
    /// <typeparam name="TTarget">Target type.</typeparam>
    /// <typeparam name="TEventArgs">Type of arguments of the associated event.</typeparam>
    private class OpenDelegate<TTarget, TEventArgs> : IOpenDelegate<TEventArgs>
        where TTarget : class //makes sure we are dealing with reference types only
    {
      /// <summary>Delegate that includes target as the first parameter.</summary>
      /// <param name="target">target object.</param>
      /// <param name="sender">Sender object.</param>
      /// <param name="e">Event args.</param>
      public delegate void OpenEventHandler(TTarget target, object sender, TEventArgs e);

      /// <summary>Open event handler.</summary>
      private OpenEventHandler _openInvoker;

      /// <summary>
      /// Instantiates new instance of the OpenDelegate class.
      /// </summary>
      /// <param name="method">Method <see cref="MethodInfo"/> used to create open delegate.</param>
      public OpenDelegate(MethodInfo method)
      {
        _openInvoker = (OpenEventHandler)Delegate.CreateDelegate(typeof(OpenEventHandler), null, method);
      }

      /// <summary>Invokes event handler on target.</summary>
      /// <param name="target">Target object.</param>
      /// <param name="sender">sender object.</param>
      /// <param name="e">Event args.</param>
      public void Invoke(object target, object sender, TEventArgs e)
      {
        _openInvoker((TTarget)target, sender, e);
      }
    }

    /// <summary>Static class that caches EventInfos for specific event names. This speeds up event subscription.</summary>
    /// <typeparam name="TSource">Type of source object.</typeparam>
    private static class EventInfoCache<TSource>
    {
      /// <summary>The cache dictionary. Key is a (EventName, AllowNonPublic) tuple and value is the EventInfo.</summary>
      private static Dictionary<(string, bool), EventInfo> s_cache = new Dictionary<(string, bool), EventInfo>();

      /// <summary>Gets event info for specified type and event name.</summary>
      /// <param name="eventName">Name of the event.</param>
      /// <param name="allowNonPublic">True to return non-public events also.</param>
      /// <returns></returns>
      public static EventInfo Get(string eventName, bool allowNonPublic)
      {
        lock (s_cache)
        {
          var key = (eventName, allowNonPublic);

          if (!s_cache.TryGetValue(key, out var eventInfo))
          {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;

            if (allowNonPublic)
            {
              flags |= BindingFlags.NonPublic;
            }

            eventInfo = typeof(TSource).GetEvent(eventName, flags);

            if (eventInfo == null)
            {
              throw new InvalidOperationException($"Object of type {typeof(TSource)} does not have non-static event '{eventName}'.");
            }

            s_cache.Add(key, eventInfo);
          }

          return eventInfo;
        }
      }
    }

    /// <summary>Subscribes to specified event on source object.</summary>
    /// <typeparam name="TSource">Type of event source.</typeparam>
    /// <typeparam name="TEventArgs">Type of event arugments.</typeparam>
    /// <param name="source">Event source.</param>
    /// <param name="eventName">Name of the event.</param>
    /// <param name="eventHandler">Event handler.</param>
    /// <param name="allowNonPublic">Set to true to allow non-public events.</param>
    public static void Subscribe<TSource, TEventArgs>(TSource source, string eventName, EventHandler<TEventArgs> eventHandler, bool allowNonPublic = false) where TSource : class
    {
      if (source == null) throw new ArgumentNullException(nameof(source));
      if (eventName == null) throw new ArgumentNullException(nameof(eventName));
      if (eventHandler == null) throw new ArgumentNullException(nameof(eventHandler));

      var eventInfo = EventInfoCache<TSource>.Get(eventName, allowNonPublic);
      if (eventInfo.EventHandlerType != typeof(EventHandler<TEventArgs>))
      {
        throw new InvalidOperationException($"Expected to subscribe to event '{eventName}' of type {typeof(EventHandler<TEventArgs>)} but found event of type {eventInfo.EventHandlerType}.");
      }

      var subscriber = new Subscriber<TEventArgs>(eventHandler);
      var events = s_sourceObjects.GetOrCreateValue(source);

      SubscribeHelper<TSource, TEventArgs>(source, events, eventInfo, subscriber);
    }

    /// <summary>Subscribes to specified static event of specified type.</summary>
    /// <typeparam name="TEventArgs">Type of the EventArgs.</typeparam>
    /// <param name="sourceType">Type of the event source.</param>
    /// <param name="eventName">Name of the static event.</param>
    /// <param name="eventHandler">Event handler / subscriber.</param>
    /// <param name="allowNonPublic">Allow to subscribe to non-public static events.</param>
    public static void SubscribeStatic<TEventArgs>(Type sourceType, string eventName, EventHandler<TEventArgs> eventHandler, bool allowNonPublic = false)
    {
      if (sourceType == null) throw new ArgumentNullException(nameof(sourceType));
      if (eventName == null) throw new ArgumentNullException(nameof(eventName));
      if (eventHandler == null) throw new ArgumentNullException(nameof(eventHandler));

      var eventInfo = GetStaticEventInfo(sourceType, eventName, allowNonPublic);
      if (eventInfo.EventHandlerType != typeof(EventHandler<TEventArgs>))
      {
        throw new InvalidOperationException($"Expected to subscribe to static event '{eventName}' of type {typeof(EventHandler<TEventArgs>)} but found event of type {eventInfo.EventHandlerType}.");
      }

      var subscriber = new Subscriber<TEventArgs>(eventHandler);

      SubscribeHelper<object, TEventArgs>(null, s_staticEvents, eventInfo, subscriber);
    }

    /// <summary>Unsubscribes from specified event on source object.</summary>
    /// <typeparam name="TSource">Type of event source.</typeparam>
    /// <typeparam name="TEventArgs">Type of event arugments.</typeparam>
    /// <param name="source">Event source.</param>
    /// <param name="eventName">Name of the event.</param>
    /// <param name="eventHandler">Event handler.</param>
    /// <param name="allowNonPublic">Set to true to allow non-public events.</param>
    public static void Unsubscribe<TSource, TEventArgs>(TSource source, string eventName, EventHandler<TEventArgs> eventHandler, bool allowNonPublic = false)
         where TSource : class
    {
      if (source == null) throw new ArgumentNullException(nameof(source));
      if (eventName == null) throw new ArgumentNullException(nameof(eventName));
      if (eventHandler == null) throw new ArgumentNullException(nameof(eventHandler));

      var eventInfo = EventInfoCache<TSource>.Get(eventName, allowNonPublic);
      if (eventInfo.EventHandlerType != typeof(EventHandler<TEventArgs>))
      {
        throw new InvalidOperationException($"Expected to unsubscribe from event '{eventName}' of type {typeof(EventHandler<TEventArgs>)} but found event of type {eventInfo.EventHandlerType}.");
      }

      if (s_sourceObjects.TryGetValue(source, out var events))
      {
        if (UnsubscribeHelper(eventName, eventHandler, events, eventInfo))
        {
          return;
        }
      }

      throw new InvalidOperationException($"The specified event handler was not subscribed to event {eventName} on object of type {typeof(TSource)}.");
    }

    /// <summary>Unsubscribes from specified static event of specified type.</summary>
    /// <typeparam name="TEventArgs">Type of the EventArgs.</typeparam>
    /// <param name="sourceType">Type of the event source.</param>
    /// <param name="eventName">Name of the static event.</param>
    /// <param name="eventHandler">Event handler / subscriber.</param>
    /// <param name="allowNonPublic">Allow to subscribe to non-public static events.</param>
    public static void UnsubscribeStatic<TEventArgs>(Type sourceType, string eventName, EventHandler<TEventArgs> eventHandler, bool allowNonPublic = false)
    {
      if (sourceType == null) throw new ArgumentNullException(nameof(sourceType));
      if (eventName == null) throw new ArgumentNullException(nameof(eventName));
      if (eventHandler == null) throw new ArgumentNullException(nameof(eventHandler));


      var eventInfo = GetStaticEventInfo(sourceType, eventName, allowNonPublic);
      if (eventInfo.EventHandlerType != typeof(EventHandler<TEventArgs>))
      {
        throw new InvalidOperationException($"Expected to unsubscribe from static event '{eventName}' of type {typeof(EventHandler<TEventArgs>)} but found event of type {eventInfo.EventHandlerType}.");
      }

      if (UnsubscribeHelper(eventName, eventHandler, s_staticEvents, eventInfo))
      {
        return;
      }

      throw new InvalidOperationException($"The specified event handler was not subscribed to static event {eventName} on type {sourceType}.");
    }

    /// <summary>Helper method that subscribes to specific events.</summary>
    /// <typeparam name="TSource">Type of event source.</typeparam>
    /// <typeparam name="TEventArgs">Type of event arugments.</typeparam>
    /// <param name="source">Event source.</param>
    /// <param name="events">Dictionary of events for this event source of type.</param>
    /// <param name="eventInfo">EventInfo that corresponds to EventHandler event.</param>
    /// <param name="subscriber">Event handler / subscriber.</param>
    private static void SubscribeHelper<TSource, TEventArgs>(TSource source, Dictionary<EventInfo, object> events, EventInfo eventInfo, Subscriber<TEventArgs> subscriber)
    {
      EventState<TEventArgs> state = null;

      lock (events)
      {
        if (events.TryGetValue(eventInfo, out var eventState))
        {
          state = (EventState<TEventArgs>)eventState;
        }
        else
        {
          state = new EventState<TEventArgs>(source, eventInfo);
          events.Add(eventInfo, state);
        }
      }

      Debug.Assert(state != null);

      state.AddSubscriber(subscriber);
    }

    /// <summary>Unsubscribes from specific event.</summary>
    /// <typeparam name="TEventArgs">Type of event args.</typeparam>
    /// <param name="eventName">Name of the event (used for exception messages).</param>
    /// <param name="eventHandler">Event handler / subscriber.</param>
    /// <param name="events">Dictionary of events.</param>
    /// <param name="eventInfo">EventInfo that corresponds to EventHandler event.</param>
    /// <returns>True if event source was found and event was unsubscribed. False otherwise.</returns>
    private static bool UnsubscribeHelper<TEventArgs>(string eventName, EventHandler<TEventArgs> eventHandler, Dictionary<EventInfo, object> events, EventInfo eventInfo)
    {
      EventState<TEventArgs> state = null;
      lock (events)
      {
        if (events.TryGetValue(eventInfo, out var eventState))
        {
          state = eventState as EventState<TEventArgs>;

          if (state == null) throw new InvalidOperationException($"Expected to unsubscribe to event '{eventName}' of type {typeof(EventHandler<TEventArgs>)} but found event of a different type.");
        }
      }

      if (state == null)
      {
        return false;
      }

      if (state.RemoveSubscriber(eventHandler))
      {
        return true;
      }

      return false;
    }

    /// <summary>Finds EventInfo for specified static event in specified type.</summary>
    /// <param name="sourceType">Type that contains the static event.</param>
    /// <param name="eventName">Name of the static event.</param>
    /// <param name="allowNonPublic">Set to true to allow non-public static events.</param>
    /// <returns>EventInfo for the event. Throws an exception if such event was not found.</returns>
    private static EventInfo GetStaticEventInfo(Type sourceType, string eventName, bool allowNonPublic)
    {
      lock (s_staticEventInfoCache)
      {
        (Type, string, bool) key = (sourceType, eventName, allowNonPublic);

        if (!s_staticEventInfoCache.TryGetValue(key, out var eventInfo))
        {
          BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;

          if (allowNonPublic)
          {
            flags |= BindingFlags.NonPublic;
          }

          eventInfo = sourceType.GetEvent(eventName, flags);

          if (eventInfo == null)
          {
            throw new InvalidOperationException($"Type {sourceType} does not have static event '{eventName}'.");
          }

          s_staticEventInfoCache.Add(key, eventInfo);
        }

        return eventInfo;
      }
    }
  }
}
