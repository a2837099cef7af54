/*
 * Attaches handlers to instance or static events through reflection while holding their targets
 * only weakly, so a subscription alone does not keep the subscriber alive. State is kept per
 * source (a ConditionalWeakTable keyed by the source, or one shared dictionary for static events)
 * and per EventInfo in an EventState. The EventState attaches its own handler to the real event
 * when its first subscriber arrives and detaches it once the list is empty. When the event fires,
 * each live target is called through a cached open delegate and dead entries are purged.
 * Unsubscribing needs the same target and method, and throws if nothing matched.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using Halfling.Pooling;

namespace Halfling.Events
{

	public static partial class WeakEventHandler {

		public static void Subscribe<TSource, TEventArgs>(TSource source, string eventName, EventHandler<TEventArgs> eventHandler, bool allowNonPublic = false)
			where TSource : class
		{
			if (source == null) {
				throw new ArgumentNullException(nameof(source));
			}

			if (eventName == null) {
				throw new ArgumentNullException(nameof(eventName));
			}

			if (eventHandler == null) {
				throw new ArgumentNullException(nameof(eventHandler));
			}

			// The lookup uses the type argument TSource, not source.GetType(), so an event
			// declared only on a derived runtime type is not found.
			EventInfo eventInfo = EventInfoCache<TSource>.Get(eventName, allowNonPublic);
			// The handler type must match exactly; an event declared with EventHandler or another
			// delegate type is rejected here.
			if (eventInfo.EventHandlerType != typeof(EventHandler<TEventArgs>)) {
				throw new InvalidOperationException($"Expected to subscribe to event '{eventName}' of type {typeof(EventHandler<TEventArgs>)} but found event of type {eventInfo.EventHandlerType}.");
			}

			var subscriber = new Subscriber<TEventArgs>(eventHandler);
			// ConditionalWeakTable holds the source weakly, and GetOrCreateValue makes an empty
			// dictionary on first use for that source.
			Dictionary<EventInfo, object> sourceEvents = s_sourceObjects.GetOrCreateValue(source);
			SubscribeHelper(source, sourceEvents, eventInfo, subscriber);
		}

		public static void SubscribeStatic<TEventArgs>(Type sourceType, string eventName, EventHandler<TEventArgs> eventHandler, bool allowNonPublic = false)
		{
			if (sourceType == null) {
				throw new ArgumentNullException(nameof(sourceType));
			}

			if (eventName == null) {
				throw new ArgumentNullException(nameof(eventName));
			}

			if (eventHandler == null) {
				throw new ArgumentNullException(nameof(eventHandler));
			}

			var eventInfo = GetStaticEventInfo(sourceType, eventName, allowNonPublic);
			if (eventInfo.EventHandlerType != typeof(EventHandler<TEventArgs>)) {
				throw new InvalidOperationException($"Expected to subscribe to static event '{eventName}' of type {typeof(EventHandler<TEventArgs>)} but found event of type {eventInfo.EventHandlerType}.");
			}

			var subscriber = new Subscriber<TEventArgs>(eventHandler);
			// Static events are attached with a null source, which their add and remove methods
			// accept.
			SubscribeHelper<object, TEventArgs>(null, s_staticEvents, eventInfo, subscriber);
		}

		public static void Unsubscribe<TSource, TEventArgs>(TSource source, string eventName, EventHandler<TEventArgs> eventHandler, bool allowNonPublic = false)
			where TSource : class
		{
			if (source == null) {
				throw new ArgumentNullException(nameof(source));
			}

			if (eventName == null) {
				throw new ArgumentNullException(nameof(eventName));
			}

			if (eventHandler == null) {
				throw new ArgumentNullException(nameof(eventHandler));
			}

			EventInfo eventInfo = EventInfoCache<TSource>.Get(eventName, allowNonPublic);
			if (eventInfo.EventHandlerType != typeof(EventHandler<TEventArgs>)) {
				throw new InvalidOperationException($"Expected to unsubscribe from event '{eventName}' of type {typeof(EventHandler<TEventArgs>)} but found event of type {eventInfo.EventHandlerType}.");
			}

			Dictionary<EventInfo, object> sourceEvents;
			// Both a source with no recorded events and a handler that was not found fall through
			// to the exception.
			if (s_sourceObjects.TryGetValue(source, out sourceEvents) && UnsubscribeHelper(eventName, eventHandler, sourceEvents, eventInfo)) {
				return;
			}

			throw new InvalidOperationException($"The specified event handler was not subscribed to event {eventName} on object of type {typeof(TSource)}.");
		}

		public static void UnsubscribeStatic<TEventArgs>(Type sourceType, string eventName, EventHandler<TEventArgs> eventHandler, bool allowNonPublic = false)
		{
			if (sourceType == null) {
				throw new ArgumentNullException(nameof(sourceType));
			}

			if (eventName == null) {
				throw new ArgumentNullException(nameof(eventName));
			}

			if (eventHandler == null) {
				throw new ArgumentNullException(nameof(eventHandler));
			}

			EventInfo eventInfo = GetStaticEventInfo(sourceType, eventName, allowNonPublic);
			if (eventInfo.EventHandlerType != typeof(EventHandler<TEventArgs>)) {
				throw new InvalidOperationException($"Expected to unsubscribe from static event '{eventName}' of type {typeof(EventHandler<TEventArgs>)} but found event of type {eventInfo.EventHandlerType}.");
			}

			if (UnsubscribeHelper(eventName, eventHandler, s_staticEvents, eventInfo)) {
				return;
			}

			throw new InvalidOperationException($"The specified event handler was not subscribed to static event {eventName} on type {sourceType}.");
		}

		static void SubscribeHelper<TSource, TEventArgs>(TSource source, Dictionary<EventInfo, object> events, EventInfo eventInfo, Subscriber<TEventArgs> subscriber)
		{
			EventState<TEventArgs> eventState;

			// This lock covers only finding or creating the EventState; the subscriber list has
			// its own lock inside EventState.
			lock (events) {
				if (events.TryGetValue(eventInfo, out var eventStateAsObject) is false) {
					eventState = new EventState<TEventArgs>(source, eventInfo);
					events.Add(eventInfo, eventState);
				} else {
					// The cast relies on callers having checked that the event's handler type is
					// EventHandler<TEventArgs>.
					eventState = (EventState<TEventArgs>)eventStateAsObject;
				}
			}

			eventState.AddSubscriber(subscriber);
		}

		static bool UnsubscribeHelper<TEventArgs>(string eventName, EventHandler<TEventArgs> eventHandler, Dictionary<EventInfo, object> events, EventInfo eventInfo)
		{
			EventState<TEventArgs> eventState = null;

			lock (events) {
				if (events.TryGetValue(eventInfo, out var eventStateAsObject)) {
					// Using as rather than a cast turns a type mismatch into the explicit
					// exception below.
					eventState = eventStateAsObject as EventState<TEventArgs>;
					if (eventState is null) {
						throw new InvalidOperationException($"Expected to unsubscribe to event '{eventName}' of type {typeof(EventHandler<TEventArgs>)} but found event of a different type.");
					}
				}
			}

			if (eventState != null && eventState.RemoveSubscriber(eventHandler)) {
				return true;
			}

			return false;
		}

		static EventInfo GetStaticEventInfo(Type sourceType, string eventName, bool allowNonPublic)
		{
			lock (s_staticEventInfoCache) {
				// The key includes allowNonPublic, so the same event looked up with each flag
				// value is cached twice.
				var pair = (sourceType, eventName, allowNonPublic);
				if (!s_staticEventInfoCache.TryGetValue(pair, out var eventInfo)) {
					BindingFlags bindingFlags = BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy;
					if (allowNonPublic) {
						bindingFlags |= BindingFlags.NonPublic;
					}

					eventInfo = sourceType.GetEvent(eventName, bindingFlags);
					if (eventInfo == null) {
						throw new InvalidOperationException($"Type {sourceType} does not have static event '{eventName}'.");
					}

					s_staticEventInfoCache.Add(pair, eventInfo);
				}

				return eventInfo;
			}
		}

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

				// Keeping one delegate instance means the remove calls pass the same handler that
				// the add call attached.
				_handler = OnSourceEventFired;
			}

			public void AddSubscriber(Subscriber<TEventArgs> eventHandler)
			{
				lock (_subscribers) {
					// The real event is attached only on the change from zero to one subscriber.
					bool wasEmpty = _subscribers.Count == 0;
					// We want to avoid resizing the list which happens if we are at capacity, or if we are more than twice than the last time we purged.
					if (_subscribers.Count == _subscribers.Capacity || (_subscribers.Count + 1) > (_countAfterLastPurge * 2)) {
						Purge();
					}

					_subscribers.Add(eventHandler);

					if (wasEmpty) {
						// Invoking AddMethod through reflection also works for non-public events
						// when allowNonPublic found them.
						_eventInfo.AddMethod.Invoke(_source, new[] { (Delegate)_handler });
					}
				}
			}

			public bool RemoveSubscriber(EventHandler<TEventArgs> eventHandler)
			{
				bool foundSubscriber = false;

				lock (_subscribers) {
					int index = 0;
					while (index < _subscribers.Count) {
						var existingSubscriber = _subscribers[index];
						// Entries whose targets were collected are removed during the scan as
						// well.
						if (existingSubscriber.Target.TryGetTarget(out var target)) {
							// A match is the same target object and the same MethodInfo; if a
							// handler was added twice, only one entry is removed per call.
							if (target == eventHandler.Target && eventHandler.Method == existingSubscriber.Method) {
								_subscribers.RemoveAt(index);
								// Keeps the purge baseline in step with removals so the growth
								// check in AddSubscriber stays relative.
								_countAfterLastPurge--;
								foundSubscriber = true;
								break;
							}

							index++;
						} else {
							_subscribers.RemoveAt(index);
							_countAfterLastPurge--;
						}
					}

					// Detaches from the real event whenever the list ends empty, whether or not a
					// match was found.
					if (_subscribers.Count == 0) {
						_eventInfo.RemoveMethod.Invoke(_source, new[] { (Delegate)_handler });
					}
				}

				return foundSubscriber;
			}

			private void OnSourceEventFired(object sender, TEventArgs args)
			{
				bool subscriberRemoved = false;

				// Copying into a temporary list lets handlers run without the lock held, so they
				// can subscribe or unsubscribe without altering the list being iterated.
				using (TempList<Subscriber<TEventArgs>> subscribers = TempList <Subscriber<TEventArgs>>.Alloc()) {
					lock (_subscribers) {
						subscribers.AddRange(_subscribers);
					}

					for (int i = 0; i < subscribers.Count; i++) {
						var subscriber = subscribers[i];
						if (subscriber.Target.TryGetTarget(out var target)) {
							subscriber.OpenEventHandler.Invoke(target, sender, args);
						} else {
							// Dead entries are only flagged here; removing them waits until after
							// the loop and happens under the lock.
							subscriberRemoved = true;
						}
					}
				}

				if (subscriberRemoved) {
					lock (_subscribers) {
						Purge();

						if (_subscribers.Count == 0) {
							_eventInfo.RemoveMethod.Invoke(_source, new[] { (Delegate)_handler });
						}
					}
				}
			}

			/// <summary>
			/// Callers must hold the lock on _subscribers; both call sites do.
			/// </summary>
			private void Purge()
			{
				int index = 0;

				while (index < _subscribers.Count) {
					var existingSubscriber = _subscribers[index];
					if (existingSubscriber.Target.TryGetTarget(out var target)) {
						index++;
					} else {
						_subscribers.RemoveAt(index);
					}
				}

				// This count is the baseline AddSubscriber doubles when deciding whether to purge
				// again.
				_countAfterLastPurge = _subscribers.Count;
			}

		}

		private partial class Subscriber<TEventArgs>
		{
			public Subscriber(EventHandler<TEventArgs> eventHandler)
			{
				// Static handlers are rejected because the design keeps only a weak reference to a
				// target, and a static handler has none.
				if (eventHandler.Target == null) {
					throw new ArgumentException("Only instance methods are supported.", nameof(eventHandler));
				}

				Method = eventHandler.Method;
				// Open delegates do not bind a target, so one per MethodInfo is shared by all
				// subscribers with the same TEventArgs.
				OpenEventHandler = s_openDelegates.GetOrAdd(Method, mi => {
					if (mi.IsStatic) {
						throw new ArgumentException("Only instance methods are supported.", nameof(eventHandler));
					}

					// OpenDelegate requires a reference type for TTarget, so MakeGenericType would
					// fail for a struct.
					if (mi.DeclaringType.IsValueType) {
						throw new ArgumentException("Value types are not supported.", nameof(eventHandler));
					}

					// The declaring type is known only at runtime, so the generic OpenDelegate is
					// closed and constructed through reflection.
					Type genericHandlerType = typeof(OpenDelegate<,>).MakeGenericType(mi.DeclaringType, typeof(TEventArgs));
					ConstructorInfo ci = genericHandlerType.GetConstructor(new Type[] { typeof(MethodInfo) });
					return (IOpenDelegate<TEventArgs>)ci.Invoke(new object[] { mi });
				});
				// Only the weak reference keeps the target, so it can be collected while still
				// subscribed.
				Target = new WeakReference<object>(eventHandler.Target);
			}

			static Subscriber()
			{
				s_openDelegates = new ConcurrentDictionary<MethodInfo, IOpenDelegate<TEventArgs>>();
			}
		}

		private partial class OpenDelegate<TTarget, TEventArgs>
			where TTarget : class
		{
			public OpenDelegate(MethodInfo method)
			{
				// Passing a null target with an instance method yields an open delegate that takes
				// the target as its first argument.
				_openInvoker = (OpenEventHandler)Delegate.CreateDelegate(typeof(OpenEventHandler), null, method);
			}

			public void Invoke(object target, object sender, TEventArgs e)
			{
				// The cast to TTarget restores the static type the open delegate expects.
				_openInvoker((TTarget)target, sender, e);
			}

		}

		static partial class EventInfoCache<TSource>
		{
			public static EventInfo Get(string eventName, bool allowNonPublic)
			{
				lock (s_cache) {
					var pair = (eventName, allowNonPublic);
					if (s_cache.TryGetValue(pair, out var eventInfo) is false) {
						// Instance events only; FlattenHierarchy has no effect on instance
						// members, so inherited public instance events are found anyway.
						BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.FlattenHierarchy;
						if (allowNonPublic) {
							bindingFlags |= BindingFlags.NonPublic;
						}
						eventInfo = typeof(TSource).GetEvent(eventName, bindingFlags);
						if (eventInfo == null) {
							throw new InvalidOperationException($"Object of type {typeof(TSource)} does not have non-static event '{eventName}'.");
						}
						s_cache.Add(pair, eventInfo);
					}

					return eventInfo;
				}
			}

			static EventInfoCache()
			{
				s_cache = new Dictionary<(string, bool), EventInfo>();
			}
		}
	}
}
