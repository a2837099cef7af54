using Halfling.Collections;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Network
{
	/// <summary>
	/// Combines multiple IChannel instances into one.
	/// </summary>
	public class ChannelCombiner : CollectionBase<IChannel>, IChannel
	{
		#region Events
		/// <summary>
		/// Raised when a message is received from any of its channels.
		/// </summary>
		public event EventHandler<MessageReceivedEventArgs> MessageReceived;
		/// <summary>
		/// Raised when a message is enqueued from any of its channels.
		/// </summary>
		public event EventHandler<EventArgs> MessageEnqueued;
		/// <summary>
		/// Raised when a message is dequeued from any of its channels.
		/// </summary>
		public event EventHandler<EventArgs> MessageDequeued;
		/// <summary>
		/// Raised when the channel combiner is closed.
		/// </summary>
		public event EventHandler<EventArgs> Closed;
		#endregion
		#region Properties
		/// <summary>
		/// Gets the total number of queued messages from all channels.
		/// </summary>
		public int QueuedMessageCount { get; private set; }

		/// <summary>
		/// Gets the number of merged channels.
		/// </summary>
		public override int Count
		{
			get { return _channels.Count; }
		}

		/// <summary>
		/// Gets or sets if all received messages (after <see cref="MessageReceived"/> from each channel is raised)
		/// should be automatically forwarded to all combined channels (except for the original sender channel).
		/// </summary>
		public bool AutoForward { get; set; }

		/// <summary>
		/// Gets whether the channel combiner is still open.
		/// </summary>
		public bool IsOpen
		{
			get { return !_closed; }
		}

		/// <summary>
		/// Gets the list of connections that this channel can send messages to.
		/// </summary>
		public IEnumerable<Connection> Connections
		{
			get { return _channels.SelectMany(channel => channel.Connections); }
		}
		#endregion
		#region Fields
		private bool _closed;
		private readonly List<IChannel> _channels = new List<IChannel>();
		#endregion
		#region Constructors
		/// <summary>
		/// Creates a new, empty channel combiner.
		/// </summary>
		public ChannelCombiner()
		{
		}

		/// <summary>
		/// Creates a new channel combiner and initializes it with the specified channels.
		/// </summary>
		/// <param name="channels">The channels to initialize this combiner with.</param>
		public ChannelCombiner(IEnumerable<IChannel> channels)
		{
			if (channels == null)
				throw new ArgumentNullException("channels");

			foreach (IChannel channel in channels)
				Add(channel);
		}

		/// <summary>
		/// Creates a new channel combiner and initializes it with the specified channels.
		/// </summary>
		/// <param name="channels">The channels to initialize this combiner with.</param>
		public ChannelCombiner(params IChannel[] channels)
		{
			if (channels == null)
				throw new ArgumentNullException("channels");

			foreach (IChannel channel in channels)
				Add(channel);
		}
		#endregion
		#region Methods
		#region Public
		void IDisposable.Dispose()
		{
			Close();
		}

		/// <summary>
		/// Closes the channel combiner.
		/// </summary>
		public void Close()
		{
			if (!_closed)
			{
				Clear();
				_closed = true;

				if (Closed != null)
					Closed(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Adds a new channel. Ensure this channel is open first, otherwise you will not get messages properly.
		/// </summary>
		/// <param name="channel">The channel to add.</param>
		public override void Add(IChannel channel)
		{
			if (channel == null)
				throw new ArgumentNullException("channel");

			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelCombiner has been closed.");

			_channels.Add(channel);
			QueuedMessageCount += channel.QueuedMessageCount;

			channel.MessageReceived += OnMessageReceived;
			channel.MessageEnqueued += OnMessageEnqueued;
			channel.MessageDequeued += OnMessageDequeued;
		}

		/// <summary>
		/// Removes a channel. Ensure this channel is closed first, otherwise you will not get messages properly.
		/// </summary>
		/// <param name="channel">The channel to remove.</param>
		/// <returns>True if the channel was successfully removed.</returns>
		public override bool Remove(IChannel channel)
		{
			if (channel == null)
				throw new ArgumentNullException("channel");

			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelCombiner has been closed.");

			if (_channels.Remove(channel))
			{
				QueuedMessageCount -= channel.QueuedMessageCount;

				channel.MessageReceived -= OnMessageReceived;
				channel.MessageEnqueued -= OnMessageEnqueued;
				channel.MessageDequeued -= OnMessageDequeued;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Removes all open channels.
		/// </summary>
		public override void Clear()
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelCombiner has been closed.");

			while (_channels.Count > 0)
				Remove(_channels[_channels.Count - 1]);
		}

		/// <summary>
		/// Sends a message to all connections.
		/// </summary>
		/// <param name="data">The data to send.</param>
		/// <param name="connectionFilter">The filter to use when selecting which connections to send the message to.</param>
		/// <param name="mode">The manner in which the data should be transmitted.</param>
		public void SendMessage(MessageData data, TransmitMode mode, Predicate<ConnectionID> connectionFilter = null)
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelCombiner has been closed.");

			foreach (IChannel channel in _channels)
				channel.SendMessage(data, mode, connectionFilter);
		}

		/// <summary>
		/// Sends a message to a specific connection. The data must already be properly formatted.
		/// </summary>
		/// <param name="data">The data to send.</param>
		/// <param name="mode">The manner in which the data should be transmitted.</param>
		/// <param name="connection">The connection to send the message to.</param>
		public void SendMessageTo(MessageData data, TransmitMode mode, Connection connection)
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelCombiner has been closed.");

			foreach (IChannel channel in _channels)
				channel.SendMessageTo(data, mode, connection);
		}

		/// <summary>
		/// Dequeues the next message from the front of the channel.
		/// </summary>
		/// <returns>A message copy whose data buffer has been set to the correct length according to its data.</returns>
		public Message DequeueMessage()
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelCombiner has been closed.");

			if (QueuedMessageCount == 0)
				throw new InvalidOperationException("There are no queued messages to receive.");

			foreach (IChannel channel in _channels)
			{
				// Grab the first channel with messages and return a copy of its message.
				if (channel.QueuedMessageCount > 0)
				{
					Message baseMessage = channel.DequeueMessage();
					Message result = Message.GetRecycled(baseMessage.Data, baseMessage.ConnectionID, baseMessage.SenderIPEP, baseMessage.SenderID, channel, baseMessage.Mode);
					baseMessage.Release();
					return result;
				}
			}

			throw new Exception("Internal error: Should have found a queued message to return.");
		}

		public override IEnumerator<IChannel> GetEnumerator()
		{
			return _channels.GetEnumerator();
		}

		public int GetIdealMessageLength(TransmitMode mode)
		{
			return _channels.Count > 0 ? _channels.Min(c => c.GetIdealMessageLength(mode)) : int.MaxValue;
		}
		#endregion
		#region Protected
		#endregion
		#region Private
		private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			IChannel channel = (IChannel)sender;
			Message message = Message.GetRecycled(e.Message.Data, e.Message.ConnectionID, e.Message.SenderIPEP, e.Message.SenderID, channel, e.Message.Mode);
			if (MessageReceived != null)
			{
				MessageReceivedEventArgs newE = new MessageReceivedEventArgs(message, false);
				MessageReceived(this, newE);
				e.Enqueue = newE.Enqueue;
			}
			else
				e.Enqueue = true;
			message.Release();

			// Auto-forward the message to the other channels if requested
			if (AutoForward)
				foreach (IChannel childChannel in this.Where(c => c != channel))
					childChannel.SendMessage(e.Message.Data, e.Message.Mode, null);
		}

		private void OnMessageEnqueued(object sender, EventArgs e)
		{
			QueuedMessageCount++;
			if (MessageEnqueued != null)
				MessageEnqueued(this, EventArgs.Empty);
		}

		private void OnMessageDequeued(object sender, EventArgs e)
		{
			QueuedMessageCount--;
			if (MessageDequeued != null)
				MessageDequeued(this, EventArgs.Empty);
		}
		#endregion
		#endregion
	}
}
