using System;

namespace Halfling.Events
{
    public partial class ValueChangedEventArgs<TValue> : EventArgs
    {
        public ValueChangedEventArgs(TValue oldValue, TValue newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }
    }

    public partial class CollectionItemEventArgs<TItem> : EventArgs
    {
        public CollectionItemEventArgs(TItem item)
        {
            Item = item;
        }
    }

    public partial class IndexedCollectionItemEventArgs<TItem> : CollectionItemEventArgs<TItem>
    {
        public IndexedCollectionItemEventArgs(TItem item, int index) : base(item)
        {
            Index = index;
        }
    }

	public static partial class WeakEventHandler<E>
		where E : EventArgs
	{
		public delegate void UnregisterCallback(EventHandler<E> eventHandler);

		public static EventHandler<E> Create(EventHandler<E> eventHandler, UnregisterCallback onUnregister)
		{
			if (eventHandler == null)
			{
				throw new ArgumentNullException(nameof(eventHandler));
			}

			if (eventHandler.Method.IsStatic || eventHandler.Target == null)
			{
				throw new ArgumentException("Only instance methods are supported.", nameof(eventHandler));
			}

			// Construct generic type of weak event handler
			var type = typeof(WeakEventHandler<>.WeakEventHandlerImpl<>).MakeGenericType(typeof(E), 
				eventHandler.Method.DeclaringType);

			// Somewhat slowish generic type invocation so we don't have to manually create
			// a delegate to a handler based on the target object type
			var ctor = type.GetConstructor(new[] { typeof(EventHandler<E>), typeof(UnregisterCallback) });
			var weakHandler = (IWeakEventHandler)ctor.Invoke(new object[] { eventHandler, onUnregister });

			// Return delegate to Invoke which will fowards events to the real callback
			return weakHandler.Handler;
		}

		private partial class WeakEventHandlerImpl<T>
			where T : class
		{
			public WeakEventHandlerImpl(EventHandler<E> eventHandler, UnregisterCallback onUnregister)
			{
				_targetRef = new WeakReference<T>((T)eventHandler.Target);
				_openHandler = (OpenEventHandler)Delegate.CreateDelegate(
					typeof(OpenEventHandler),
					null,
					eventHandler.Method
				);

				Handler = Invoke;
				_onUnregister = onUnregister;
			}

			void Invoke(object sender, E e)
			{
				T target;
				if (_targetRef.TryGetTarget(out target))
				{
					_openHandler(target, sender, e);
				}
				else
				{
					// The target object is garbage collected and the event is stale.
					// Unregister the weak reference event.
					if(_onUnregister != null)
					{
						_onUnregister(Handler);
						_onUnregister = null;
					}
				}
			}
		}
	}
}
