/*
 * Wraps an instance event handler so that the delegate an event source stores points at a wrapper,
 * and the wrapper holds the handler's target only through a WeakReference. Create builds that
 * wrapper by reflection. Each time the event is raised, the wrapper fetches the target again. Once
 * the target has been collected, the wrapper hands itself once to the unregister callback. The
 * EventArgs constructors just store their arguments.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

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
        public IndexedCollectionItemEventArgs(TItem item, int index) :
            base(item)
        {
            Index = index;
        }
    }

    public static partial class WeakEventHandler
    {
        public static EventHandler<E> Create<E>(
            EventHandler<E> eventHandler,
            UnregisterCallback<E> onUnregister)
            where E : EventArgs
        {
            if (eventHandler == null)
                throw new ArgumentNullException(nameof(eventHandler));
            // Static methods and targetless delegates are rejected because the wrapper needs an
            // object to hold weakly and to pass as the open delegate's first argument.
            if (eventHandler.Method.IsStatic || eventHandler.Target == null)
                throw new ArgumentException("Only instance methods are supported.", nameof(eventHandler));

            // The implementation type is closed over the method's declaring type at run time, so T
            // matches the method's instance parameter. A value-type declaring type fails the class
            // constraint, and MakeGenericType throws.
            var genType = typeof(WeakEventHandlerImpl<,>)
                .MakeGenericType(eventHandler.Method.DeclaringType, typeof(E));
            var ctor = genType.GetConstructor(new[] { typeof(EventHandler<E>), typeof(UnregisterCallback<E>) });
            var wehObj = (IWeakEventHandler<E>)ctor.Invoke(new object[] { eventHandler, onUnregister });
            return wehObj.Handler;
        }

        private partial class WeakEventHandlerImpl<T, E> where T : class where E : EventArgs
        {
            public WeakEventHandlerImpl(EventHandler<E> eventHandler, UnregisterCallback<E> onUnregister)
            {
                _targetRef = new WeakReference(eventHandler.Target);
                // Binding with a null target gives an open delegate that takes the instance as its
                // first argument, so no strong reference to the target is kept.
                _openHandler = (OpenEventHandler)Delegate.CreateDelegate(typeof(OpenEventHandler), null, eventHandler.Method);
                _handler = Invoke;
                _onUnregister = onUnregister;
            }

            private void Invoke(object sender, E e)
            {
                T target = (T)_targetRef.Target;

                if (target != null)
                    _openHandler(target, sender, e);
                else if (_onUnregister != null)
                {
                    // Passing _handler, the same delegate Create returned, lets the callback
                    // detach exactly what was subscribed. Clearing the callback afterwards makes
                    // later raises do nothing.
                    _onUnregister(_handler);
                    _onUnregister = null;
                }
            }

            public EventHandler<E> Handler => _handler;

            public static implicit operator EventHandler<E>(WeakEventHandlerImpl<T, E> weh)
            {
                return weh._handler;
            }
        }
    }
}
