using System;
using System.Reflection;
using System.Threading.Tasks;

namespace Halfling.Async
{
    public static partial class Until
    {

        /// <summary>
        /// Generically handles the TAP based wrapping of an arbitrary event. This is the most
        /// general overload, and those further down just use it and fill in values.
        /// </summary>
        /// <typeparam name="TEventArgs">The type for EventArgs for the event being wrapped.</typeparam>
        /// <param name="subscribe">The method to use to subscribe to the event with the given handler.</param>
        /// <param name="unsubscribe">The method to unsubscribe from the event with the given handler.</param>
        public static Task<TEventArgs> Event<TEventArgs>(EventSubscriber<TEventArgs> subscribe, EventSubscriber<TEventArgs> unsubscribe)
                where TEventArgs : EventArgs
        {
            if (subscribe == null)
                throw new ArgumentNullException(nameof(subscribe));
            if (unsubscribe == null)
                throw new ArgumentNullException(nameof(unsubscribe));

            var tcs = new TaskCompletionSource<TEventArgs>();
            EventHandler<TEventArgs> handler = null;
            handler = (obj, e) =>
            {
                unsubscribe(handler);
                tcs.SetResult(e);
            };
            subscribe(handler);
            return tcs.Task;
        }

        /// <summary>
        /// Generically handles the TAP wrapping of an instance event.
        /// </summary>
        /// <typeparam name="TEventArgs">The type of the <see cref="EventArgs"/> for the wrapped event.</typeparam>
        /// <param name="eventSource">The instance that owns the event.</param>
        /// <param name="eventName">The name of the event to be wrapped.</param>
        public static Task<TEventArgs> Event<TEventArgs>(object eventSource, string eventName)
            where TEventArgs : EventArgs
        {
            if (eventSource == null)
                throw new ArgumentNullException(nameof(eventSource));
            if (eventName == null)
                throw new ArgumentNullException(nameof(eventName));

            var type = eventSource.GetType();
            var eventInfo = type.GetEvent(eventName, BindingFlags.Instance | BindingFlags.Public);
            if (eventInfo == null)
                throw new InvalidOperationException($"Object \'{eventSource}\' does not contain a public instance event named \'{eventName}\'.");

            return Event<TEventArgs>(eh => eventInfo.AddEventHandler(eventSource, eh), eh => eventInfo.RemoveEventHandler(eventSource, eh));
        }

        /// <summary>
        /// Generically handles the TAP wrapping of a static event.
        /// </summary>
        /// <typeparam name="TEventArgs">The type of the <see cref="EventArgs"/> for the wrapped event.</typeparam>
        /// <param name="staticEventSource">The type that contains the static event to be wrapped.</param>
        /// <param name="staticEventName">The name of the static event to be wrapped.</param>
        public static Task<TEventArgs> Event<TEventArgs>(Type staticEventSource, string staticEventName)
                where TEventArgs : EventArgs
        {
            if (staticEventSource == null)
                throw new ArgumentNullException(nameof(staticEventSource));
            if (staticEventName == null)
                throw new ArgumentNullException(nameof(staticEventName));

            var eventInfo = staticEventSource.GetEvent(staticEventName, BindingFlags.Static | BindingFlags.Public);
            if (eventInfo == null)
                throw new InvalidOperationException($"Type \'{staticEventSource.FullName}\' does not contain a public static event named \'{staticEventName}\'.");

            return Event<TEventArgs>(eh => eventInfo.AddEventHandler(null, eh), eh => eventInfo.RemoveEventHandler(null, eh));
        }
    }
}
