/*
 * Wraps another channel, listens to its MessageReceived event from construction on, and can do two
 * things with each incoming message: resend it through the base channel to every connection except
 * the one it came from, and raise this channel's own MessageReceived. Sending, dequeuing and
 * message-length queries pass straight to the base channel until Close is called, after which they
 * throw ObjectDisposedException.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Network
{
	/// <summary>
	///     A channel which can optionally reflect all messages received.
	/// </summary>
	public class ChannelReflector : ChannelBase
	{
		private readonly IChannel _baseChannel;

		private bool _closed;
		public override int QueuedMessageCount
		{
			get
			{
				return _baseChannel.QueuedMessageCount;
			}
		}
		public override bool IsOpen
		{
			get
			{
				return !_closed;
			}
		}
		public override IEnumerable<Connection> Connections
		{
			get
			{
				return _baseChannel.Connections;
			}
		}
		/// <summary>
		///     If true, all messages received through this channel are sent on to
		///     every other connection of the base channel.
		/// </summary>
		public bool EnableReflecting { get; set; }
		/// <summary>
		///     If true, all messages received will cause a MessageReceived event on
		///     this channel.
		/// </summary>
		public bool ReceiveLocally { get; set; }

		public ChannelReflector(IChannel baseChannel, bool receiveLocally, bool enableReflecting = true)
		{
			_baseChannel = baseChannel;
			ReceiveLocally = receiveLocally;
			EnableReflecting = enableReflecting;
			// The handler is attached here and removed only in Close, so reflecting starts as soon
			// as the object is built.
			_baseChannel.MessageReceived += OnMessageReceived;
		}

		/// <summary>
		/// Only detaches this wrapper; the base channel stays open, and QueuedMessageCount and
		/// Connections still answer from it afterwards.
		/// </summary>
		public override void Close()
		{
			_baseChannel.MessageReceived -= OnMessageReceived;
			_closed = true;
		}
		public override void SendMessage(MessageData data, TransmitMode mode, Predicate<ConnectionID> connectionFilter = null)
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelReflector is not open.");
			_baseChannel.SendMessage(data, mode, connectionFilter);
		}
		public override void SendMessageTo(MessageData data, TransmitMode mode, Connection connection)
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelReflector is not open.");
			_baseChannel.SendMessageTo(data, mode, connection);
		}
		public override Message DequeueMessage()
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelReflector is not open.");
			return _baseChannel.DequeueMessage();
		}
		public override int GetIdealMessageLength(TransmitMode mode)
		{
			if (_closed)
				throw new ObjectDisposedException(GetType().Name, "The ChannelReflector is not open.");
			return _baseChannel.GetIdealMessageLength(mode);
		}

		private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			if (EnableReflecting)
				_baseChannel.SendMessage(e.Message.Data, e.Message.Mode, cid => cid != e.Message.ConnectionID);
			if (ReceiveLocally)
			{
				bool enqueued;
				InvokeMessageReceived(e.Message, out enqueued);
				// The base channel's enqueue decision comes from this channel's own listeners;
				// when ReceiveLocally is false, e.Enqueue is left as it was.
				e.Enqueue = enqueued;
			}
		}
	}
}
