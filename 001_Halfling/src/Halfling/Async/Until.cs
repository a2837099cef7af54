using System;
using System.Linq;
using System.Threading.Tasks;
using System.Reflection;

namespace Halfling.Async {
public static partial class Until {

    /// <summary>
    /// Returns a <see cref="Task{TEventArgs}"/> that will signal completion when
    /// the event raised by <paramref name="subscribe"/> is raised. The task will be completed on
    /// whatever thread raises the subscribed event; if this is not desired, the user is responsible 
    /// for calling ConfigureAwait(false) on the returned task.
    /// </summary>
    /// <param name="subscribe">The subscription function.</param>
    /// <param name="unsubscribe">The unsubscription function.</param>
    public static Task<TEventArgs> Event<TEventArgs>(EventSubscriber<TEventArgs> subscribe,
                                                     EventSubscriber<TEventArgs> unsubscribe)
                                    where TEventArgs : EventArgs {
        if (subscribe == null) throw new ArgumentNullException("subscribe");
        if (unsubscribe == null) throw new ArgumentNullException("unsubscribe");

        var tcs = new TaskCompletionSource<TEventArgs>();
        EventHandler<TEventArgs> handler = null;
        handler = (obj, e) => {
            unsubscribe(handler);
            tcs.SetResult(e);
        };
        subscribe(handler);
        return tcs.Task;
    }

    /// <summary>
    /// Returns a <see cref="Task{TEventArgs}"/> that will signal completion when the event
    /// named by <paramref name="eventName"/> is raised from the event source
    /// specified by <paramref name="eventSource"/>.
    /// </summary>
    /// <param name="eventSource">The source of the event.</param>
    /// <param name="eventName">The name of the event.</param>
    public static Task<TEventArgs> Event<TEventArgs>(object eventSource, string eventName)
                                    where TEventArgs : EventArgs {
        if (eventSource == null) throw new ArgumentNullException("eventSource");
        if (eventName == null) throw new ArgumentNullException("eventName");

        Type type = eventSource.GetType();
        EventInfo eventInfo = type.GetEvent(eventName, BindingFlags.Public |
                                                       BindingFlags.Instance);
        if (eventInfo == null)
            throw new InvalidOperationException(String.Format(
                  "Object '{0}' does not contain a public instance event named '{1}'.",
                  eventSource, eventName));

        return Event<TEventArgs>(
            eh => eventInfo.AddEventHandler(eventSource, eh),
            eh => eventInfo.RemoveEventHandler(eventSource, eh));
    }

    /// <summary>
    /// Returns a <see cref="Task{TEventArgs}"/> that will signal completion when the event
    /// named by <paramref name="staticEventName"/> is raised from the event source
    /// specified by <paramref name="staticEventSource"/>.
    /// </summary>
    /// <param name="staticEventSource">The source of the event.</param>
    /// <param name="staticEventName">The name of the event.</param>
    public static Task<TEventArgs> Event<TEventArgs>(Type staticEventSource, string staticEventName)
                                    where TEventArgs : EventArgs {
        if (staticEventSource == null) throw new ArgumentNullException("staticEventSource");
        if (staticEventName == null) throw new ArgumentNullException("staticEventName");

        EventInfo eventInfo = staticEventSource.GetEvent(staticEventName,
                                                          BindingFlags.Public | BindingFlags.Static);
        if (eventInfo == null)
            throw new InvalidOperationException("Type '" + staticEventSource.FullName +
                  "' does not contain a public static event named '" + staticEventName + "'.");

        return Event<TEventArgs>(
            eh => eventInfo.AddEventHandler(null, eh),
            eh => eventInfo.RemoveEventHandler(null, eh));
    }
}
}
