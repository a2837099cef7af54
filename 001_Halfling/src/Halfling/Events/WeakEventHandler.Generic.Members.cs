using System;

namespace Halfling.Events
{
	public static partial class WeakEventHandler<E>
	{
		/// <summary>
		/// Called with the weak handler once its target has been collected, so that the caller can unhook it.
		/// </summary>
		public delegate void UnregisterCallback(EventHandler<E> eventHandler);

		/// <summary>
		/// A weak handler: <see cref="Handler"/> forwards events to the target while the target lives.
		/// </summary>
		private interface IWeakEventHandler
		{
			EventHandler<E> Handler { get; }
		}

		private partial class WeakEventHandlerImpl<T> : IWeakEventHandler
		{
			/// <summary>
			/// The handler method with the target as an explicit first argument.
			/// </summary>
			private delegate void OpenEventHandler(T target, object sender, E e);

			private readonly WeakReference<T> _targetRef;
			private readonly OpenEventHandler _openHandler;
			private UnregisterCallback _onUnregister;

			/// <summary>
			/// The delegate to subscribe in place of the original handler.
			/// </summary>
			public EventHandler<E> Handler { get; private set; }
		}
	}
}
