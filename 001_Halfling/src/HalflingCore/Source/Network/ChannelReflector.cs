/*
 * Wraps another channel so that each message it receives can be resent to every other connection
 * except its sender, raised locally, or both. Sends, dequeues and ideal-length queries are
 * forwarded to the base channel. The receive handler subscribed in the constructor does the
 * reflecting. Close unsubscribes that handler and sets a flag, so later sends, dequeues and length
 * queries throw ObjectDisposedException.
 */
using Halfling.Collections;
using System;
using System.Collections.Generic;

namespace Halfling.Network
{
  public partial class ChannelReflector : ChannelBase
  {
    public override int QueuedMessageCount
    {
      get { return _baseChannel.QueuedMessageCount; }
    }

    public override bool IsOpen
    {
      // This reflects only this wrapper's own flag, not whether the base channel is still open.
      get { return !_closed; }
    }

    public override IEnumerable<Connection> Connections
    {
      get { return _baseChannel.Connections; }
    }

    public ChannelReflector(IChannel baseChannel, bool receiveLocally, bool enableReflecting = true)
    {
      _baseChannel = baseChannel;

      this.ReceiveLocally = receiveLocally;
      this.EnableReflecting = enableReflecting;

      _baseChannel.MessageReceived += OnMessageReceived;
    }

    public override void Close()
    {
      // Only the subscription is removed; the base channel itself is not closed.
      _baseChannel.MessageReceived -= OnMessageReceived;
      _closed = true;
    }

    public override void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0, Predicate<MessengerID> connectionFilter = null)
    {
      if (_closed)
        throw new ObjectDisposedException(this.GetType().Name, "The ChannelReflector is not open.");
      _baseChannel.SendMessage(data, mode, streamIndex, connectionFilter);
    }

    public override void SendMessageTo(MessageData data, Connection connection, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0)
    {
      if (_closed)
        throw new ObjectDisposedException(this.GetType().Name, "The ChannelReflector is not open.");
      _baseChannel.SendMessageTo(data, connection, mode, streamIndex);
    }

    public override Message DequeueMessage()
    {
      if (_closed)
        throw new ObjectDisposedException(this.GetType().Name, "The ChannelReflector is not open.");
      return _baseChannel.DequeueMessage();
    }

    public override int GetIdealMessageLength(TransmitMode mode)
    {
      if (_closed)
        throw new ObjectDisposedException(this.GetType().Name, "The ChannelReflector is not open.");
      return _baseChannel.GetIdealMessageLength(mode);
    }

    private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {
      if (this.EnableReflecting)
      {
        // The filter skips the original sender's MessengerID so the message is not echoed back to
        // it. Data, mode and stream index are reused as received.
        _baseChannel.SendMessage(e.Message.Data, e.Message.Mode, e.Message.StreamIndex,
          new Predicate<MessengerID>(mid => mid != e.Message.SenderID)); // Don't send it to whoever sent it to us!
      }
      if (this.ReceiveLocally)
      {
        InvokeMessageReceived(e.Message, out bool enableEqueueMessage);
        // Enqueue is overwritten only when receiving locally; otherwise whatever value the event
        // already carried stays.
        e.Enqueue = enableEqueueMessage;
      }
    }
  }
}
