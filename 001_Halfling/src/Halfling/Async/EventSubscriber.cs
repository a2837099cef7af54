using System;

namespace Halfling.Async
{
	/// <summary>
	/// Subscribes (or unsubscribes) the given handler to an event, for <see cref="Until.Event{TEventArgs}(EventSubscriber{TEventArgs}, EventSubscriber{TEventArgs})"/>.
	/// </summary>
	public delegate void EventSubscriber<TEventArgs>(EventHandler<TEventArgs> handler) where TEventArgs : EventArgs;
}
