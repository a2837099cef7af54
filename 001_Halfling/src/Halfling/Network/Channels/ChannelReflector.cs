using System.Collections.Generic;

namespace Halfling.Network
{
	/// <summary>
	/// Decorates a <see cref="IChannel"/>'s functionality, distributing messages back to the channel's <see cref="Messenger"/> instead of the specific connection.
	/// </summary>
	/// <remarks>Ideally, this would decorate a <see cref="Messenger"/> rather than a <see cref="IChannel"/>; the way it is now should work the same, but call all non-decorated functions on the base channel.</remarks>
	public partial class ChannelReflector : ChannelBase
	{
		/// <inheritdoc/>
		public override int QueuedMessageCount => _baseChannel.QueuedMessageCount;

		/// <inheritdoc/>
		public override bool IsOpen => !_closed;

		/// <inheritdoc/>
		public override IEnumerable<Connection> Connections => _baseChannel.Connections;

		/// <summary>
		/// Gets or sets whether reflecting is enabled.
		/// </summary>
		public bool EnableReflecting { get; set; }

		/// <summary>
		/// Prepares a new <see cref="ChannelReflector"/>.
		/// </summary>
		/// <param name="baseChannel">The channel this decorates.</param>
		/// <param name="receiveLocally">True if the base channel should receive the same messages as other peers.</param>
		/// <param name="enableReflecting">True if this channel reflects messages being sent from the local messenger; false if it only reflects messages received from a <see cref="RemoteConnection"/>.</param>
		public ChannelReflector(IChannel baseChannel, bool receiveLocally, bool enableReflecting = true)
		{
			_baseChannel = baseChannel;

			ReceiveLocally = receiveLocally;
			EnableReflecting = enableReflecting;

			_baseChannel.MessageReceived += OnMessageReceived;
		}

		/// <inheritdoc/>
		public override void Close()
		{
			_baseChannel.MessageReceived -= OnMessageReceived;

			_closed = true;
		}

		/// <inheritdoc/>
		public override void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0, System.Predicate<MessengerID> connectionFilter = null)
		{
			if (_closed)
				throw new System.ObjectDisposedException(GetType().Name, $"The {nameof(ChannelReflector)} is not open.");

			_baseChannel.SendMessage(data, mode, streamIndex, connectionFilter);
		}

		/// <inheritdoc/>
		public override void SendMessageTo(MessageData data, Connection connection, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0)
		{
			if (_closed)
				throw new System.ObjectDisposedException(GetType().Name, $"The {nameof(ChannelReflector)} is not open.");

			_baseChannel.SendMessageTo(data, connection, mode, streamIndex);
		}

		/// <inheritdoc/>
		public override Message DequeueMessage()
		{
			if (_closed)
				throw new System.ObjectDisposedException(GetType().Name, $"The {nameof(ChannelReflector)} is not open.");

			return _baseChannel.DequeueMessage();
		}

		/// <inheritdoc/>
		public override int GetIdealMessageLength(TransmitMode mode)
		{
			if (_closed)
				throw new System.ObjectDisposedException(GetType().Name, $"The {nameof(ChannelReflector)} is not open.");

			return _baseChannel.GetIdealMessageLength(mode);
		}

		private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			if (EnableReflecting)
				_baseChannel.SendMessage(e.Message.Data, e.Message.Mode, e.Message.StreamIndex, mid => mid != e.Message.SenderID);

			if (ReceiveLocally)
			{
				InvokeMessageReceived(e.Message, out bool enqueuedSuccessfully);
				e.Enqueue = enqueuedSuccessfully;
			}
		}
	}
}
