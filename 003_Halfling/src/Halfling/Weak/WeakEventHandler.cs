/*
 * Typed wrappers over WeakDelegate for EventHandler, EventHandler<T> and CancelEventHandler
 * signatures. Each wrapper packs the sender and args into an array for the base reflective Invoke.
 * Implicit conversions produce strong delegates bound to the wrapper's Invoke, so the subscriber's
 * target stays weakly held.
 */
using System;
using System.ComponentModel;

namespace Halfling.Weak
{
	public class WeakEventHandler<TEventArgs> : WeakDelegate where TEventArgs : EventArgs
	{
		public WeakEventHandler(EventHandler<TEventArgs> eh)
			: base(eh)
		{
		}

		public void Invoke(object sender, TEventArgs e)
		{
			Invoke(new object[] {sender, e});
		}

		public static implicit operator EventHandler<TEventArgs>(WeakEventHandler<TEventArgs> weh)
		{
			return weh.Invoke;
		}
	}

	class WeakCancelEventHandler : WeakEventHandler<CancelEventArgs>
	{
		public WeakCancelEventHandler(EventHandler<CancelEventArgs> eh)
			: base(eh)
		{
		}

		public static implicit operator CancelEventHandler(WeakCancelEventHandler wkpeh)
		{
			// Binds the inherited Invoke(object, CancelEventArgs), whose signature matches
			// CancelEventHandler.
			return wkpeh.Invoke;
		}
	}

	public class WeakEventHandler : WeakDelegate
	{
		public WeakEventHandler(EventHandler eh)
			: base(eh)
		{
		}

		public void Invoke(object sender, EventArgs e)
		{
			Invoke(new object[] {sender, e});
		}

		public static implicit operator EventHandler(WeakEventHandler weh)
		{
			return weh.Invoke;
		}
	}
}
