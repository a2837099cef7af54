/*
 * Represents one link from a local Messenger to a single remote messenger ID, usable both as a
 * connection and as a channel holding only itself. Derived classes raise the receive, enqueue,
 * dequeue and closed events through the protected Invoke helpers. Channel sends reach SendMessage
 * only when the filter or target matches this connection, and disposing just closes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Halfling.Network
{
    public abstract partial class Connection : IDisposable
    {
        /// <summary>
        /// Open only while the messenger still maps TargetID to this exact instance, so an older
        /// connection replaced under the same ID reads as closed.
        /// </summary>
        public bool IsOpen => LocalMessenger.IsConnectedTo(TargetID) && LocalMessenger[TargetID] == this;

        public event EventHandler<MessageReceivedEventArgs> MessageReceived;
        public event EventHandler<EventArgs> MessageEnqueued;
        public event EventHandler<EventArgs> MessageDequeued;
        /// <summary>
        /// Channel-level Closed subscribers are kept in p_closed and fire after the typed Closed
        /// event.
        /// </summary>
        event EventHandler<EventArgs> IChannel.Closed
        {
            add { p_closed += value; }
            remove { p_closed -= value; }
        }
        public event EventHandler<ConnectionClosedEventArgs<Connection>> Closed;

        IEnumerable<Connection> IChannel.Connections => Enumerable.Repeat(this, 1);

        protected Connection(MessengerID id, Messenger localMessenger)
        {
            TargetID = id;
            LocalMessenger = localMessenger;
        }


        void IDisposable.Dispose()
        {
            Close();
        }

        void IChannel.SendMessage(MessageData data, TransmitMode mode, byte streamIndex, Predicate<MessengerID> connectionFilter)
        {
            if (connectionFilter == null || connectionFilter(TargetID))
                SendMessage(data, mode, streamIndex);
        }
        void IChannel.SendMessageTo(MessageData data, Connection connection, TransmitMode mode, byte streamIndex)
        {
            if (connection == this)
                SendMessage(data, mode, streamIndex);
        }


        public virtual string GetDebugText()
        {
            return TargetID.ToString();
        }


        /// <summary>
        /// Without subscribers the message is enqueued by default; with subscribers the args start
        /// with Enqueue false, so a handler must set it to keep the message.
        /// </summary>
        protected void InvokeMessageReceived(Message message, out bool enqueue)
        {
            if (MessageReceived != null)
            {
                var args = new MessageReceivedEventArgs(message, false);
                MessageReceived(this, args);
                enqueue = args.Enqueue;
            }
            else
                enqueue = true;
        }
        protected void InvokeMessageEnqueued()
        {
            MessageEnqueued?.Invoke(this, EventArgs.Empty);
        }
        protected void InvokeMessageDequeued()
        {
            MessageDequeued?.Invoke(this, EventArgs.Empty);
        }
        protected virtual void InvokeClosed(DisconnectionCause cause, Message message)
        {
            Closed?.Invoke(this, new ConnectionClosedEventArgs<Connection>(this, cause, message));
            p_closed?.Invoke(this, EventArgs.Empty);
        }
    }
}
