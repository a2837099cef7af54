/*
 * Lets an instance method handle an EventHandler<T> event, on an object or on a type, without the
 * event keeping the method's target alive. Subscribe and SubscribeStatic find the event by
 * reflection and wrap the handler in a Subscriber that holds only a weak reference to the target
 * plus a cached open delegate for the method. Each Subscriber goes into the one EventState for
 * that event. While an EventState has subscribers, it attaches a single strong handler to the real
 * event and forwards each firing to the targets still alive. Per-object states live in a
 * ConditionalWeakTable keyed by the source; static ones share one dictionary.
 */
using Halfling.Pooling;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Halfling.Events
	{
	/// <summary>
	/// Provides access to an event using a weak reference to avoid keeping an event handler
	/// alive due to it's subscription.
	/// </summary>
	public static partial class WeakEventHandler
		{
		/// <summary>
		/// Subscribes to event using a weak reference to eventHandler.
		/// </summary>
		public static void Subscribe<TSource, TEventArgs>(TSource source, string eventName, EventHandler<TEventArgs> eventHandler, bool allowNonPublic = false)
			where TSource : class
			{
			if (source == null) throw new ArgumentNullException("source");
			if (eventName == null) throw new ArgumentNullException("eventName");
			if (eventHandler == null) throw new ArgumentNullException("eventHandler");

			// The lookup uses TSource, not the runtime type of source. An event declared only on a
			// subclass is not found when TSource is a base type. The result is cached per name and
			// allowNonPublic.
			EventInfo eventInfo = EventInfoCache<TSource>.Get(eventName, allowNonPublic);
			// The delegate type must match exactly, so an event typed as plain EventHandler or
			// another delegate type is rejected.
			if (eventInfo.EventHandlerType != typeof(EventHandler<TEventArgs>))
				throw new InvalidOperationException($"Expected to subscribe to event '{eventName}' of type {typeof(EventHandler<TEventArgs>)} but found event of type {eventInfo.EventHandlerType}.");

			Subscriber<TEventArgs> subscriber = new Subscriber<TEventArgs>(eventHandler);
			// The table keeps the per-source dictionary only while source itself is reachable, so
			// subscribing does not extend the source's lifetime through this map.
			var events = s_sourceObjects.GetOrCreateValue(source);
			SubscribeHelper<TSource, TEventArgs>(source, events, eventInfo, subscriber);
			}

		/// <summary>
		/// Subscribes to a static event using a weak reference to eventHandler.
		/// </summary>
		public static void SubscribeStatic<TEventArgs>(Type sourceType, string eventName, EventHandler<TEventArgs> eventHandler, bool allowNonPublic = false)
			{
			if (sourceType == null) throw new ArgumentNullException("sourceType");
			if (eventName == null) throw new ArgumentNullException("eventName");
			if (eventHandler == null) throw new ArgumentNullException("eventHandler");

			EventInfo eventInfo = GetStaticEventInfo(sourceType, eventName, allowNonPublic);
			if (eventInfo.EventHandlerType != typeof(EventHandler<TEventArgs>))
				throw new InvalidOperationException($"Expected to subscribe to static event '{eventName}' of type {typeof(EventHandler<TEventArgs>)} but found event of type {eventInfo.EventHandlerType}.");

			Subscriber<TEventArgs> subscriber = new Subscriber<TEventArgs>(eventHandler);
			// Static events pass a null source to the add and remove accessors, and they all share
			// the single s_staticEvents dictionary.
			SubscribeHelper<object, TEventArgs>(null, s_staticEvents, eventInfo, subscriber);
			}

		/// <summary>
		/// Unsubscribes eventHandler from an event it was weakly subscribed to.
		/// </summary>
		public static void Unsubscribe<TSource, TEventArgs>(TSource source, string eventName, EventHandler<TEventArgs> eventHandler, bool allowNonPublic = false)
			where TSource : class
			{
			if (source == null) throw new ArgumentNullException("source");
			if (eventName == null) throw new ArgumentNullException("eventName");
			if (eventHandler == null) throw new ArgumentNullException("eventHandler");

			EventInfo eventInfo = EventInfoCache<TSource>.Get(eventName, allowNonPublic);
			if (eventInfo.EventHandlerType != typeof(EventHandler<TEventArgs>))
				throw new InvalidOperationException($"Expected to unsubscribe from event '{eventName}' of type {typeof(EventHandler<TEventArgs>)} but found event of type {eventInfo.EventHandlerType}.");

			Dictionary<EventInfo, object> events;
			// A source that was never subscribed to has no dictionary here, so it reaches the same
			// throw as an unknown handler.
			if (s_sourceObjects.TryGetValue(source, out events))
				{
				if (UnsubscribeHelper<TEventArgs>(eventName, eventHandler, events, eventInfo))
					return;
				}
			throw new InvalidOperationException($"The specified event handler was not subscribed to event {eventName} on object of type {typeof(TSource)}.");
			}

		/// <summary>
		/// Unsubscribes eventHandler from a static event it was weakly subscribed to.
		/// </summary>
		public static void UnsubscribeStatic<TEventArgs>(Type sourceType, string eventName, EventHandler<TEventArgs> eventHandler, bool allowNonPublic = false)
			{
			if (sourceType == null) throw new ArgumentNullException("sourceType");
			if (eventName == null) throw new ArgumentNullException("eventName");
			if (eventHandler == null) throw new ArgumentNullException("eventHandler");

			EventInfo eventInfo = GetStaticEventInfo(sourceType, eventName, allowNonPublic);
			if (eventInfo.EventHandlerType != typeof(EventHandler<TEventArgs>))
				throw new InvalidOperationException($"Expected to unsubscribe from static event '{eventName}' of type {typeof(EventHandler<TEventArgs>)} but found event of type {eventInfo.EventHandlerType}.");

			if (UnsubscribeHelper<TEventArgs>(eventName, eventHandler, s_staticEvents, eventInfo))
				return;
			throw new InvalidOperationException($"The specified event handler was not subscribed to static event {eventName} on type {sourceType}.");
			}

		/// <summary>
		/// Gets or creates the EventState for this event under the dictionary lock. It releases
		/// that lock before AddSubscriber takes the state's own lock, so the two locks are never
		/// held together.
		/// </summary>
		private static void SubscribeHelper<TSource, TEventArgs>(TSource source, Dictionary<EventInfo, object> events, EventInfo eventInfo, Subscriber<TEventArgs> subscriber)
			{
			EventState<TEventArgs> state = null;
			lock (events)
				{
				object o;
				if (events.TryGetValue(eventInfo, out o))
					{
					state = (EventState<TEventArgs>)o;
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

		/// <summary>
		/// Returns false when the event has no state or the handler is not in it. The callers turn
		/// false into an exception.
		/// </summary>
		private static bool UnsubscribeHelper<TEventArgs>(string eventName, EventHandler<TEventArgs> eventHandler, Dictionary<EventInfo, object> events, EventInfo eventInfo)
			{
			EventState<TEventArgs> state = null;

			lock (events)
				{
				object o;
				if (events.TryGetValue(eventInfo, out o))
					{
					// If the state stored under this EventInfo has another TEventArgs, the method
					// throws instead of returning not found.
					state = o as EventState<TEventArgs>;
					if (state == null)
						throw new InvalidOperationException($"Expected to unsubscribe to event '{eventName}' of type {typeof(EventHandler<TEventArgs>)} but found event of a different type.");
					}
				}
			if (state != null && state.RemoveSubscriber(eventHandler))
				return true;

			return false;
			}

		private static EventInfo GetStaticEventInfo(Type sourceType, string eventName, bool allowNonPublic)
			{
			// The whole lookup runs under one lock, so two threads cannot both add the same key,
			// which Dictionary.Add would reject.
			lock (s_staticEventInfoCache)
				{
				var key = new ValueTuple<Type, string, bool>(sourceType, eventName, allowNonPublic);
				EventInfo eventInfo;
				if (!s_staticEventInfoCache.TryGetValue(key, out eventInfo))
					{
					// FlattenHierarchy lets a public or protected static event declared on a base
					// type be found through sourceType.
					BindingFlags flags = BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy;
					if (allowNonPublic)
						flags |= BindingFlags.NonPublic;
					eventInfo = sourceType.GetEvent(eventName, flags);
					if (eventInfo == null)
						throw new InvalidOperationException($"Type {sourceType} does not have static event '{eventName}'.");
					s_staticEventInfoCache.Add(key, eventInfo);
					}
				return eventInfo;
				}
			}

		/// <summary>
		/// Creates the shared maps before any subscribe call can reach them.
		/// </summary>
		static WeakEventHandler()
			{
			s_sourceObjects = new ConditionalWeakTable<object, Dictionary<EventInfo, object>>();
			s_staticEvents = new Dictionary<EventInfo, object>();
			s_staticEventInfoCache = new Dictionary<(Type, string, bool), EventInfo>();
			}

		private partial class EventState<TEventArgs>
			{
			public EventState(object source, EventInfo eventInfo)
				{
				_subscribers = new List<Subscriber<TEventArgs>>();
				_source = source;
				_eventInfo = eventInfo;
				// _handler is created once and kept, so the add and remove accessors get the same
				// delegate instance. That is what lets removal detach it.
				_handler = OnSourceEventFired;
				}

			public void AddSubscriber(Subscriber<TEventArgs> eventHandler)
				{
				lock (_subscribers)
					{
					// This is taken before Purge, so a list holding only dead entries still counts
					// as non-empty. Its handler is still attached and must not be attached twice.
					bool wasEmpty = _subscribers.Count == 0;
					//Purge when the list is full, or if it would cause double the dead-inactive items.
					if (_subscribers.Count == _subscribers.Capacity || (_subscribers.Count + 1) > (_countAfterLastPurge * 2))
						Purge();
					// Example of the purge rule above: a purge that leaves 4 live entries sets
					// _countAfterLastPurge to 4. Adds then skip purging until Count is 8, where 9
					// > 8 triggers the next purge. Reaching Capacity also purges first.
					_subscribers.Add(eventHandler);
					// Subscribe if adding first handler.
					if (wasEmpty)
						_eventInfo.AddMethod.Invoke(_source, new object[] { _handler });
					}
				}

			/// <summary>
			/// Scans in order, drops any dead entries it passes, and removes only the first live
			/// entry with the same target object and an equal method. A handler subscribed twice
			/// needs two calls. When the list ends empty, the shared handler is detached, but the
			/// state stays in its dictionary, so a later subscribe reattaches it.
			/// </summary>
			public bool RemoveSubscriber(EventHandler<TEventArgs> eventHandler)
				{
				bool result = false;
				lock (_subscribers)
					{
					int i = 0;
					while (i < _subscribers.Count)
						{
						Subscriber<TEventArgs> entry = _subscribers[i];
						object target;
						if (entry.Target.TryGetTarget(out target) == false)
							{
							_subscribers.RemoveAt(i);
							_countAfterLastPurge--;
							continue;
							}
						// Targets are compared by reference, so a distinct but equal object does
						// not match.
						if (target == eventHandler.Target && eventHandler.Method == entry.Method)
							{
							_subscribers.RemoveAt(i);
							_countAfterLastPurge--;
							result = true;
							break;
							}
						i++;
						}
					// Unsubscribe if removing last handler.
					if (_subscribers.Count == 0)
						_eventInfo.RemoveMethod.Invoke(_source, new object[] { _handler });
					}
				return result;
				}

			/// <summary>
			/// Copies the list under the lock and calls the handlers outside it. A handler can then
			/// subscribe or unsubscribe without disturbing this loop, and an entry it removes is
			/// still called for this firing. An exception from a handler escapes and skips later
			/// handlers and the cleanup below.
			/// </summary>
			private void OnSourceEventFired(object sender, TEventArgs args)
				{
				// Use temporary list to invoke handlers without holding lock.
				// Using the pool for this temporary buffer to minimize allocations.
				bool hadDead = false;
				using (var handlers = TempList<Subscriber<TEventArgs>>.Alloc())
					{
					lock (_subscribers)
						{
						handlers.AddRange(_subscribers);
						}

					for (int i = 0; i < handlers.Count; i++)
						{
						var entry = handlers[i];
						object target;
						// The strong reference from TryGetTarget keeps the target alive for the
						// length of the call.
						if (entry.Target.TryGetTarget(out target))
							entry.OpenEventHandler.Invoke(target, sender, args);
						else
							hadDead = true;
						}
					}

				// Dead entries seen during the call are purged only here, after the loop. If none
				// remain, the shared handler is detached and the source stops calling this state.
				if (hadDead)
					{
					lock (_subscribers)
						{
						Purge();
						if (_subscribers.Count == 0)
							_eventInfo.RemoveMethod.Invoke(_source, new object[] { _handler });
						}
					}
				}

			/// <summary>
			/// Callers must hold the _subscribers lock. It removes entries whose targets were
			/// collected and records the live count that AddSubscriber uses to time the next purge.
			/// </summary>
			private void Purge()
				{
				int i = 0;
				while (i < _subscribers.Count)
					{
					var entry = _subscribers[i];
					object target;
					if (entry.Target.TryGetTarget(out target) == false)
						{
						_subscribers.RemoveAt(i);
						continue;
						}
					i++;
					}
				_countAfterLastPurge = _subscribers.Count;
				}
			}

		private partial class Subscriber<TEventArgs>
			{
			/// <summary>
			/// Keeps only the method and a weak reference to the target, never the delegate,
			/// because a strong reference to the delegate would keep its target alive.
			/// </summary>
			public Subscriber(EventHandler<TEventArgs> eventHandler)
				{
				if (eventHandler.Target == null)
					throw new ArgumentException("Only instance methods are supported.", "eventHandler");

				this.Method = eventHandler.Method;
				// One open delegate is built per MethodInfo and TEventArgs and is reused for every
				// target of that method. Under contention ConcurrentDictionary may run the factory
				// more than once, but it keeps a single result.
				this.OpenEventHandler = s_openDelegates.GetOrAdd(this.Method, (mi) =>
				{
					if (mi.IsStatic)
						throw new ArgumentException("Only instance methods are supported.", "eventHandler");
					if (mi.DeclaringType.IsValueType)
						throw new ArgumentException("Value types are not supported.", "eventHandler");

					// DeclaringType is used so a method declared on a base class gets a delegate
					// typed on that base, which also accepts targets of derived classes.
					Type openDelegateType = typeof(OpenDelegate<,>).MakeGenericType(mi.DeclaringType, typeof(TEventArgs));
					var constructor = openDelegateType.GetConstructor(new Type[] { typeof(MethodInfo) });
					return (IOpenDelegate<TEventArgs>)constructor.Invoke(new object[] { mi });
				});

				this.Target = new WeakReference<object>(eventHandler.Target);
				}

			static Subscriber()
				{
				s_openDelegates = new ConcurrentDictionary<MethodInfo, IOpenDelegate<TEventArgs>>();
				}
			}

		private partial class OpenDelegate<TTarget, TEventArgs> : IOpenDelegate<TEventArgs>
			where TTarget : class
			{
			public OpenDelegate(MethodInfo method)
				{
				// Passing null as the target with an instance method gives an open delegate whose
				// first parameter is the target, so one delegate serves every target object.
				_openInvoker = (OpenEventHandler)Delegate.CreateDelegate(typeof(OpenEventHandler), null, method);
				}

			public void Invoke(object target, object sender, TEventArgs e)
				{
				// Method and target both come from the same delegate in Subscriber, so this cast
				// matches the type the delegate was built for.
				_openInvoker((TTarget)target, sender, e);
				}
			}

		private static partial class EventInfoCache<TSource>
			{
			/// <summary>
			/// Each closed EventInfoCache&lt;TSource&gt; has its own static dictionary, so the key
			/// needs only the name and the allowNonPublic flag.
			/// </summary>
			public static EventInfo Get(string eventName, bool allowNonPublic)
				{
				lock (s_cache)
					{
					var key = new ValueTuple<string, bool>(eventName, allowNonPublic);
					EventInfo eventInfo;
					if (!s_cache.TryGetValue(key, out eventInfo))
						{
						BindingFlags flags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy;
						if (allowNonPublic)
							flags |= BindingFlags.NonPublic;
						eventInfo = typeof(TSource).GetEvent(eventName, flags);
						if (eventInfo == null)
							throw new InvalidOperationException($"Object of type {typeof(TSource)} does not have non-static event '{eventName}'.");
						s_cache.Add(key, eventInfo);
						}
					return eventInfo;
					}
				}

			/// <summary>
			/// Runs once per TSource, giving each closed type its own empty cache.
			/// </summary>
			static EventInfoCache()
				{
				s_cache = new Dictionary<(string, bool), EventInfo>();
				}
			}
		}
	}
