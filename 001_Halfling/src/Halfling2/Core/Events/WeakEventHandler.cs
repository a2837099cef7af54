using System;
using System.Reflection;

namespace Halfling.Events
{
    /// <summary>
    /// A weak event handler that allows for releasing references to handlers of events.
    /// </summary>
    /// <typeparam name="E">EventArgs type parameter for events</typeparam>
    public static partial class WeakEventHandler<E> where E : EventArgs
    {
        /// <summary>
        /// Creates a weak reference for the given event handler.
        /// </summary>
        /// <param name="eventHandler">The event handler to wrap as a weak reference</param>
        /// <param name="onUnregister">Callback, called when the weak reference is unregistered</param>
        public static EventHandler<E> Create(EventHandler<E> eventHandler, UnregisterCallback onUnregister)
        {
            if(eventHandler == null)
                throw new ArgumentNullException("eventHandler");
            if(eventHandler.Method.IsStatic || eventHandler.Target == null)
                throw new ArgumentException("Only instance methods are supported.","eventHandler");

            var wehtype= typeof(WeakEventHandlerImpl<>).MakeGenericType(typeof(E), eventHandler.Method.DeclaringType);
            var constructor=wehtype.GetConstructor(new Type[] {typeof(EventHandler<E>), typeof(UnregisterCallback)});
            var wehobj = (IWeakEventHandler)constructor.Invoke(new object[] { eventHandler, onUnregister });
            return wehobj.Handler;
        }

        private partial class WeakEventHandlerImpl<T> where T : class
        {
            public WeakEventHandlerImpl(EventHandler<E> eventHandler, UnregisterCallback onUnregister)
            {
                _targetRef = new WeakReference<T>((T)eventHandler.Target);
                _openHandler = (OpenEventHandler)Delegate.CreateDelegate(typeof(OpenEventHandler), null, eventHandler.Method);
                Handler = Invoke;
                _onUnregister = onUnregister;
            }

            private void Invoke(object sender, E e)
            {
                if (_targetRef.TryGetTarget( out T target))
                {
                    _openHandler(target, sender, e);
                }
                else
                {
                    // The event handler was not strongly-referenced
                    _onUnregister?.Invoke(Handler);
                    _onUnregister = null;
                }
            }
        }
    }

    
}
