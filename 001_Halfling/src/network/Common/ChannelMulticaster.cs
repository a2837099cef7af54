/*
 * Presents a messenger's connections as a single channel by handing every send, dequeue and queue
 * count to an internal ChannelCombiner. The constructor subscribes to the messenger's
 * ConnectionOpened and ConnectionClosed events, so opened connections are added to the combiner
 * and closed ones removed. The combiner's message events are raised again with the multicaster as
 * sender. The channel reports itself as open and refuses to be closed or disposed.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Network
{
	public class ChannelMulticaster : IChannel
	{
		private readonly ChannelCombiner _combiner;

		#region Events

		public event EventHandler<MessageReceivedEventArgs> MessageReceived;
		public event EventHandler<EventArgs> MessageEnqueued;
		public event EventHandler<EventArgs> MessageDequeued;
		/// <summary>
		/// Subscriptions to Closed are dropped, since this channel never closes.
		/// </summary>
		event EventHandler<EventArgs> IChannel.Closed { add { } remove { } }

		#endregion

		public int QueuedMessageCount => _combiner.QueuedMessageCount;
		bool IChannel.IsOpen => true;

		public bool AutoForward
		{
			get { return _combiner.AutoForward; }
			set { _combiner.AutoForward = value; }
		}

		public IEnumerable<Connection> Connections => _combiner.Connections;

		internal ChannelMulticaster(Messenger mes)
		{
			if (mes == null) throw new ArgumentNullException(nameof(mes));

			_combiner = new ChannelCombiner(mes);

			_combiner.MessageReceived += OnMessageReceived;
			_combiner.MessageEnqueued += OnMessageEnqueued;
			_combiner.MessageDequeued += OnMessageDequeued;

			// Only connections opened after this point reach the combiner; connections that were
			// already open are not added here.
			mes.ConnectionOpened += OnConnectionOpened;
			mes.ConnectionClosed += OnConnectionClosed;
		}

		public void Dispose()
		{
			// Dispose and IChannel.Close both throw, so a holder of this object must not dispose
			// it, for example through a using block.
			throw new NotSupportedException("ChannelMulticasters cannot be closed.");
		}

		void IChannel.Close()
		{
			throw new NotSupportedException("ChannelMulticasters cannot be closed.");
		}

		#region Methods

		public void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0, Predicate<MessengerID> connectionFilter = null)
		{
			_combiner.SendMessage(data, mode, streamIndex, connectionFilter);
		}

		public void SendMessageTo(MessageData data, Connection connection, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0)
		{
			_combiner.SendMessageTo(data, connection, mode, streamIndex);
		}

		public Message DequeueMessage()
		{
			return _combiner.DequeueMessage();
		}

		public int GetIdealMessageLength(TransmitMode mode)
		{
			return _combiner.GetIdealMessageLength(mode);
		}

		#endregion

		#region Event Handlers

		private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			// Subscribers see the multicaster as sender rather than the inner combiner; the same
			// event args object is passed on.
			MessageReceived?.Invoke(this, e);
		}

		private void OnMessageEnqueued(object sender, EventArgs e)
		{
			MessageEnqueued?.Invoke(this, e);
		}

		private void OnMessageDequeued(object sender, EventArgs e)
		{
			MessageDequeued?.Invoke(this, e);
		}

		private void OnConnectionOpened(object sender, ConnectionEventArgs<Connection> e)
		{
			// Keeps the combiner's connection set in step with the messenger, so SendMessage
			// reaches connections opened later.
			_combiner.Add(e.Connection);
		}

		private void OnConnectionClosed(object sender, ConnectionClosedEventArgs<Connection> e)
		{
			_combiner.Remove(e.Connection);
		}

		#endregion
	}
}
