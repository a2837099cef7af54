/*
 * Runs a UDP message protocol for a Messenger. Socket callbacks push raw packets into a concurrent
 * queue. The receive pass checks each packet's application-keyed CRC and unpacks its messages into
 * per-session, per-stream queues ordered by wrapping 16-bit IDs. It holds each ordered message
 * until the reliable message it depends on has been handled, rebuilds split messages, and
 * dispatches handshake, user, ack and ping messages. Outgoing messages go through EnqueueMessage
 * into a per-session list; the send pass packs them into packets, drops unreliable ones once sent
 * and re-sends reliable ones after a latency-based delay until an ack removes them. Sessions are
 * keyed by endpoint plus a random 32-bit session ID (0 for broadcaster traffic) and are closed
 * after SESSION_TIMEOUT of silence, so the receive and send passes must keep running after
 * networking is initialized.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Halfling.Collections;
using Halfling.IO;
using Halfling.Pooling;
using Halfling.Random;
using Halfling.Timing;

namespace Halfling.Network
{
    /// <summary>
    /// The NetworkMessenger class handles all message-based networking communications between multiple nodes. 
    /// NetworkMessenger contains a Broadcaster object that handles sending and reveiving messages to all network listeners with the same application ID.
    /// NetworkMessenger also manages all connections to other nodes with unique application IDs.
    ///
    /// NetworkMessenger's broadcast is not reliable, but all direct connections are fully reliable, ordered, rate controlled,
    /// supports the mixing of reliable and unreliable transmissions, split messages for sending data larger than the packet size,
    /// and channels. Currently there is no support for message priority or connection security. By default,
    /// sending and receiving network messages is disabled until either the initialization method or enable receiving method is called.
    /// </summary>
    public partial class NetworkMessenger : Messenger
    {
        /// <summary>
        /// A Connection manager that is only connections accepted by this MultiConnection, but not connections to MultiConnections with 
        /// different ApplicationIDs.
        /// </summary>
        public sealed class RemoteConnectionManager : IEnumerable<RemoteConnection>
        {
            /// <summary>
            /// Event that is raised when a RemoteConnection is opened.
            /// </summary>
            public event EventHandler<ConnectionEventArgs<RemoteConnection>> ConnectionOpened;

            /// <summary>
            /// Event that is raised when a RemoteConnection is closed.
            /// </summary>
            public event EventHandler<ConnectionClosedEventArgs<RemoteConnection>> ConnectionClosed;

            /// <summary>
            /// The owning messenger; the manager keeps no connection state of its own, so every
            /// count, lookup and enumeration below reads the messenger's live dictionaries.
            /// </summary>
            readonly NetworkMessenger _mes;

            /// <summary>
            /// Tells the number of connections managed by this manager.
            /// </summary>
            public int ConnectionCount => _mes._connectionsByID.Count;

            /// <summary>
            /// Gets the RemoteConnection with the specified messengerID (should not contain session ID). Throws an exception if not found.
            /// </summary>
            public RemoteConnection this[MessengerID messengerID] => _mes._connectionsByID[messengerID];

            /// <summary>
            /// Gets the RemoteConnection with the specified IPEndPoint. Throws an exception if not found.
            /// </summary>
            public RemoteConnection this[IPEndPoint endPoint] => _mes._connectionsByEP[endPoint];

            #region Lifetime
            /// <summary>
            /// Internal so that only the messenger creates the manager, passing itself as the
            /// source of the connection dictionaries.
            /// </summary>
            internal RemoteConnectionManager(NetworkMessenger mes)
            {
                _mes = mes;
            }
            #endregion

            #region Methods
            /// <summary>
            /// Closes the specified connection.
            /// Since closing connections is an asynchronous operation, you should wait for the ConnectionClosed event to guarantee the
            /// connection has been closed.
            /// </summary>
            public void CloseConnection(MessengerID messengerID)
            {
                // The check uses only the network dictionary, so an ID that belongs to a base
                // Messenger connection is rejected here even though the messenger's own
                // CloseConnection would close it.
                if (!IsConnectedTo(messengerID))
                {
                    throw new InvalidOperationException("The specified RemoteConnection is not connected to the NetworkMessenger.");
                }

                // Goes through the messenger's CloseConnection(MessengerID), which calls Close
                // with a null message, so the remote side receives a ConnectionClose with an empty
                // payload.
                _mes.CloseConnection(messengerID);
            }

            /// <summary>
            /// Closes the specified connection.
            /// Since closing connections is an asynchronous operation, you should wait for the ConnectionClosed event to guarantee the
            /// connection has been closed.
            /// </summary>
            public void CloseConnection(IPEndPoint endPoint)
            {
                // Fails early with a clearer message; the messenger's endpoint overload would
                // otherwise throw its own InvalidOperationException for an unknown endpoint.
                if (!IsConnectedTo(endPoint))
                {
                    throw new InvalidOperationException("The specified RemoteConnection is not connected to the NetworkMessenger.");
                }

                _mes.CloseConnection(endPoint);
            }

            /// <summary>
            /// Closes all connections that have been managed by this NetworkMessenger.
            /// Since closing connections is an asynchronous operation, you should wait for the ConnectionClosed event to guarantee the
            /// connection has been closed.
            /// </summary>
            public void CloseAllConnections()
            {
                // ToList takes a snapshot first because each Close reaches OnClosed, which removes
                // the connection from _connectionsByID; enumerating the live dictionary while it
                // shrinks would throw.
                foreach (var connection in this.ToList())
                {
                    connection.Close();
                }
            }

            /// <summary>
            /// Tells whether this network messenger is connected to the specified RemoteConnection.
            /// </summary>
            public bool IsConnectedTo(MessengerID messengerID)
            {
                // A true result means the handshake finished; connections still pending live in
                // _pendingConnections and are not counted.
                return _mes._connectionsByID.ContainsKey(messengerID);
            }

            /// <summary>
            /// Tells whether this network messenger is connected to the specified RemoteConnection.
            /// </summary>
            public bool IsConnectedTo(IPEndPoint endPoint)
            {
                // Endpoints are compared by address and port, so the same host on another port is
                // a different connection.
                return _mes._connectionsByEP.ContainsKey(endPoint);
            }
            #endregion

            #region Enumerator
            /// <summary>
            /// Returns an enumerator for enumerating the RemoteConnections.
            /// </summary>
            public IEnumerator<RemoteConnection> GetEnumerator()
            {
                // Enumerates the live dictionary values, so closing a connection while enumerating
                // this manager throws; use CloseAllConnections or copy the sequence first.
                return _mes._connectionsByID.Values.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
            #endregion

            #region Event Invokers
            /// <summary>
            /// Invokes the OnConnectionOpened Event.
            /// </summary>
            internal void InvokeConnectionOpened(RemoteConnection connection)
            {
                // Raised from the messenger when either side completes a handshake, just before
                // the base Messenger's own opened event.
                ConnectionOpened?.Invoke(this, new ConnectionEventArgs<RemoteConnection>(connection));
            }

            /// <summary>
            /// Invokes the OnConnectionClosed Event.
            /// </summary>
            internal void InvokeConnectionClosed(RemoteConnection connection, DisconnectionCause cause, Message message)
            {
                // Raised from InternalRemoteConnection.OnClosed, after the messenger-level
                // RemoteConnectionClosed and base events and before the connection's own Closed
                // event.
                ConnectionClosed?.Invoke(this, new ConnectionClosedEventArgs<RemoteConnection>(connection, cause, message));
            }
            #endregion
        }

        #region Private Classes
        /// <summary>
        /// Everything tracked for one endpoint and session ID pair: queued outgoing messages,
        /// per-stream sequencing, traffic counters and standalone ping waiters. Connection stays
        /// null for broadcaster, standalone ping and still-pending sessions.
        /// </summary>
        private class SessionState
        {
            public SessionState(Time now)
            {
                Streams = new Dictionary<byte, SessionStreamState>();
                OutgoingQueue = new LinkedList<QueuedMessage>();
                AwaitingStandalonePingReturns = new Dictionary<Time, TaskCompletionSource<Time?>>();
                // Starting the activity clock at creation keeps ProcessUnresponsiveSessions from
                // treating a brand-new session as already silent.
                LastSentOrReceivedTime = now;
            }

            /// <summary>
            /// Set when a handshake completes (Accept or ProcessConnectionAcceptMessage) and
            /// cleared in OnClosed; user messages for a session with no connection are discarded.
            /// </summary>
            public InternalRemoteConnection Connection;
            /// <summary>
            /// Created lazily by GetStreamState; user streams are 0–253, 254 carries pings and 255
            /// carries acks.
            /// </summary>
            public Dictionary<byte, SessionStreamState> Streams;
            public Time LastSentOrReceivedTime;
            /// <summary>
            /// Kept in enqueue order, so First is the oldest. Unreliable entries leave after one
            /// send; reliable entries stay until an ack or a session timeout removes them.
            /// </summary>
            public LinkedList<QueuedMessage> OutgoingQueue;
            /// <summary>
            /// Keyed by the ClockTime written into each standalone ping; the PingReturn echoes that
            /// exact value back, which is how the waiting task is found.
            /// </summary>
            public Dictionary<Time, TaskCompletionSource<Time?>> AwaitingStandalonePingReturns;

            /// <summary>
            /// The ThisSecond counters accumulate over roughly one second and are turned into
            /// LastSecond rates by UpdateReceivedPerSecond and UpdateSentPerSecond; the Total
            /// counters never reset while the session lives.
            /// </summary>
            public long BytesReceivedThisSecond;
            public int BytesReceivedLastSecond;
            public long TotalBytesReceived;
            public long BytesSentThisSecond;
            public int BytesSentLastSecond;
            public long TotalBytesSent;

            /// <summary>
            /// Loss counters count gaps in received message IDs as dropped messages; they are
            /// filled only for sessions with a non-zero session ID.
            /// </summary>
            public long UnreliableMessagesReceivedThisSecond;
            public long UnreliableMessagesDroppedThisSecond;
            public long TotalUnreliableMessagesReceived;
            public long TotalUnreliableMessagesDropped;
            public float CurrentUnreliableMessageLossRate;

            /// <summary>
            /// Any stream index a peer sends gets a state on first use, so memory grows with the
            /// number of distinct streams seen.
            /// </summary>
            public SessionStreamState GetStreamState(byte streamIndex)
            {
                SessionStreamState streamState;
                if (!Streams.TryGetValue(streamIndex, out streamState))
                {
                    streamState = new SessionStreamState();
                    Streams.Add(streamIndex, streamState);
                }

                return streamState;
            }

            /// <summary>
            /// Builds a multi-line, tab-indented report of the session for the messenger's
            /// GetDebugText; the time argument is used to show how long queued messages have
            /// waited.
            /// </summary>
            public string GetDebugText(Time time)
            {
                using (var strBuilder = TempStringBuilder.Alloc())
                {
                    if (Connection != null)
                    {
                        strBuilder.StringBuilder.AppendLine($"\t\tConnection: {Connection.TargetID}");
                    }

                    strBuilder.StringBuilder.AppendLine($"\t\tOutgoingQueue: {OutgoingQueue.Count}");
                    if (OutgoingQueue.Count > 0)
                    {
                        // Age of the oldest still-queued outgoing message; with reliable traffic
                        // this grows until an ack arrives, which is what the timeout check also
                        // watches.
                        strBuilder.StringBuilder.AppendLine($"\t\tOldest Outgoing: {(time - OutgoingQueue.First.Value.TimeEnqueued):.0}");
                    }
                    else
                    {
                        strBuilder.StringBuilder.AppendLine($"\t\tOldest Outgoing: none");
                    }

                    // Copies and sorts by stream index so the report lists streams in a stable
                    // order regardless of the dictionary's internal order.
                    using (var sorted = TempList<KeyValuePair<byte, SessionStreamState>>.Alloc())
                    {
                        sorted.AddRange(Streams);
                        sorted.Sort((kvp1, kvp2) => kvp1.Key.CompareTo(kvp2.Key));

                        foreach (var (index, sss) in sorted)
                        {
                            if (sss.IncomingUnprocessedQueue.Count > 0)
                            {
                                // Oldest here is the first entry in ID order, not necessarily the
                                // earliest arrival, because the unprocessed queue is sorted by
                                // MsgID.
                                strBuilder.StringBuilder.AppendLine($"\t\tStream {index}: (In={sss.IncomingUnprocessedQueue.Count}, Oldest={(time - sss.IncomingUnprocessedQueue.First().Value.TimeEnqueued):.0}, Half={sss.IncomingHalfProcessedQueue.Count}, Acks={sss.OutgoingAcks.Count})");
                            }
                            else
                            {
                                strBuilder.StringBuilder.AppendLine($"\t\tStream {index}: (In={sss.IncomingUnprocessedQueue.Count}, Oldest=None, Half={sss.IncomingHalfProcessedQueue.Count}, Acks={sss.OutgoingAcks.Count})");
                            }
                        }
                    }

                    return strBuilder.ToString();
                }
            }
        }

        /// <summary>
        /// Sequencing state for one stream in one session, covering both directions: IDs handed to
        /// outgoing messages, and what has been received, ordered and is still waiting.
        /// </summary>
        private class SessionStreamState
        {
            public SessionStreamState()
            {
                // Outgoing IDs start at 1 while the received markers start at the default 0, so
                // the first message a peer sends (ID 1) compares greater than both markers and is
                // accepted.
                NextOutgoingMessageID = default(MsgID) + 1;
                IncomingUnprocessedQueue = new SortedDictionary<MsgID, QueuedMessage>();
                IncomingHalfProcessedQueue = new SortedDictionary<MsgID, QueuedMessage>();
                OutgoingAcks = new SortedSet<MsgID>();
            }

            public MsgID NextOutgoingMessageID;
            /// <summary>
            /// Highest ID processed so far in any mode; used to count how many IDs were skipped
            /// when a newer message arrives.
            /// </summary>
            public MsgID LastReceivedID;
            /// <summary>
            /// Highest ordered ID handed on for processing; ordered messages at or below it are
            /// discarded on arrival, and a message whose PrevReliableID is above it must wait.
            /// </summary>
            public MsgID LastReceivedOrderedID;
            /// <summary>
            /// The ID of the latest reliable message queued on this stream; each new outgoing
            /// message carries it as PrevReliableID so the receiver can hold the message until that
            /// reliable one is handled.
            /// </summary>
            public MsgID LastSentReliableID;
            /// <summary>
            /// Sorted by the wrap-aware MsgID comparison, whose order is consistent only while the
            /// queued IDs span less than half the 16-bit range.
            /// </summary>
            public SortedDictionary<MsgID, QueuedMessage> IncomingUnprocessedQueue;
            /// <summary>
            /// Messages already cleared for ordering but not yet dispatched, mainly split headers
            /// waiting for their fragments.
            /// </summary>
            public SortedDictionary<MsgID, QueuedMessage> IncomingHalfProcessedQueue;
            /// <summary>
            /// IDs of received reliable messages still to be acknowledged; EnqueueOutgoingAcks
            /// drains it into runs of consecutive IDs.
            /// </summary>
            public SortedSet<MsgID> OutgoingAcks;
        }

        /// <summary>
        /// A pooled, reference-counted envelope for one message in an incoming or outgoing queue.
        /// Whoever removes it from a queue must Release it.
        /// </summary>
        private class QueuedMessage : ReferenceCounted
        {
            public MsgID ID;
            public byte StreamIndex;
            public MessageType Type;
            public MessageData Data;
            public Time TimeEnqueued;
            /// <summary>
            /// For outgoing messages, the sender's LastSentReliableID at enqueue time; for incoming
            /// messages, the value decoded from the packet.
            /// </summary>
            public MsgID PrevReliableID;
            /// <summary>
            /// Time.Zero makes the message sendable at once; after a reliable message is sent this
            /// is pushed forward by the resend delay.
            /// </summary>
            public Time DontSendUntil;

            private QueuedMessage() { }

            public static QueuedMessage Alloc(MsgID id, byte streamIndex, MessageType type, MessageData data, Time timeEnqueued, MsgID prevReliableID, Time dontSendUntil)
            {
                var qm = ObjectPool<QueuedMessage>.Alloc();
                // A recycled object may still hold a count of zero from its last use, so the count
                // is reset to the caller's single reference.
                qm._refCount = 1;
                qm.ID = id;
                qm.StreamIndex = streamIndex;
                qm.Type = type;
                qm.Data = data;
                // The envelope takes its own reference to the payload, so the caller can release
                // its copy right after Alloc.
                qm.Data?.Retain();
                qm.TimeEnqueued = timeEnqueued;
                qm.PrevReliableID = prevReliableID;
                qm.DontSendUntil = dontSendUntil;
                return qm;
            }

            /// <summary>
            /// Runs when the last reference is released; it drops the payload reference and resets
            /// the fields so a reused instance starts clean.
            /// </summary>
            protected override void Destroy()
            {
                ID = default;
                StreamIndex = 0;
                Type = MessageType.ConnectionRequest;
                if (Data != null)
                {
                    Data.Release();
                    Data = null;
                }
                TimeEnqueued = Time.Zero;
                PrevReliableID = default;
                DontSendUntil = Time.Zero;
            }

            static QueuedMessage()
            {
                ObjectPool<QueuedMessage>.Allocator = () => new QueuedMessage();
                ObjectPool<QueuedMessage>.NewBatchCount = 32;
            }
        }

        /// <summary>
        /// One outbound connection attempt: the random session it was sent on and the task handed
        /// back by ConnectTo, which completes on accept, deny, timeout or cancel.
        /// </summary>
        private class PendingConnection
        {
            public SessionIPID SessionIPID { get; }
            public TaskCompletionSource<ConnectionResult> CompletionSource { get; }

            public PendingConnection(SessionIPID sessionIPID)
            {
                CompletionSource = new TaskCompletionSource<ConnectionResult>();
                SessionIPID = sessionIPID;
            }
        }

        /// <summary>
        /// A 16-bit message sequence number compared with wrap-around: a value counts as greater
        /// when it is at most 32768 steps ahead modulo 65536. For example, 2 is greater than 65535
        /// because 65535 wraps to 0 one step later and then reaches 2.
        /// </summary>
        private struct MsgID : IEquatable<MsgID>, IComparable<MsgID>
        {
            readonly ushort _id;

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            MsgID(ushort id)
            {
                _id = id;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public bool Equals(MsgID other)
            {
                return _id == other._id;
            }

            public override bool Equals(object obj)
            {
                if (obj == null) { return false; }
                if (obj is MsgID) { var mid = (MsgID)obj; return Equals(mid); }
                return false;
            }

            public override int GetHashCode()
            {
                return _id.GetHashCode();
            }

            public int CompareTo(MsgID other)
            {
                // Returns the signed wrap-aware distance, so sorted collections put IDs in
                // sequence order across the 65535-to-0 wrap, as long as the stored IDs stay within
                // half the range of each other.
                return this - other;
            }

            public override string ToString()
            {
                return _id.ToString();
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public void WriteTo(System.IO.BinaryWriter writer)
            {
                writer.Write(_id);
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static MsgID ReadFrom(System.IO.BinaryReader reader)
            {
                return new MsgID(reader.ReadUInt16());
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static bool operator ==(MsgID left, MsgID right)
            {
                return left._id == right._id;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static bool operator !=(MsgID left, MsgID right)
            {
                return left._id != right._id;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static bool operator >(MsgID left, MsgID right)
            {
                // Example: left 2, right 65535 takes the second branch because right - left is
                // 65533, which is over 32768, so 2 counts as later. At exactly 32768 apart, the
                // raw larger value is the later one.
                return ((left._id > right._id) && ((ushort)(left._id - right._id) <= (ushort)32768)) || 
                    ((left._id < right._id) && ((ushort)(right._id - left._id) > (ushort)32768));
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static bool operator <(MsgID left, MsgID right)
            {
                return ((left._id < right._id) && ((ushort)(right._id - left._id) <= (ushort)32768)) ||
                    ((left._id > right._id) && ((ushort)(left._id - right._id) > (ushort)32768));
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static bool operator >=(MsgID left, MsgID right)
            {
                return ((left._id >= right._id) && ((ushort)(left._id - right._id) <= (ushort)32768)) ||
                    ((left._id <= right._id) && ((ushort)(right._id - left._id) > (ushort)32768));
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static bool operator <=(MsgID left, MsgID right)
            {
                return ((left._id <= right._id) && ((ushort)(right._id - left._id) <= (ushort)32768)) ||
                    ((left._id >= right._id) && ((ushort)(left._id - right._id) > (ushort)32768));
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static MsgID operator +(MsgID left, int right)
            {
                // Arithmetic wraps through the ushort cast: 65535 + 1 gives 0.
                return new MsgID((ushort)(left._id + right));
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static MsgID operator -(MsgID left, int right)
            {
                return new MsgID((ushort)(left._id - right));
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static MsgID operator ++(MsgID msgID)
            {
                return new MsgID((ushort)(msgID._id + 1));
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static MsgID operator --(MsgID msgID)
            {
                return new MsgID((ushort)(msgID._id - 1));
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public static int operator -(MsgID left, MsgID right)
            {
                // Returns the shortest signed distance. When the raw gap is at most 32768 it is
                // used directly (10 - 7 = 3). Otherwise both values are shifted by 32768 before
                // subtracting: for 2 - 65535 that is 32770 - 32767 = 3, since 2 is three steps
                // after 65535.
                if (Mathx.Abs(left._id - right._id) <= 32768)
                {
                    return left._id - right._id;
                }
                else
                {
                    return (ushort)(left._id + 32768) - (ushort)(right._id + 32768);
                }
            }
        }

        private partial class InternalRemoteConnection : RemoteConnection
        {
            /// <summary>
            /// Counts messages received and kept by handlers but not yet taken with DequeueMessage.
            /// </summary>
            public override int QueuedMessageCount => _receivedMessages.Count;
            public override Time Latency => _latency;

            public override long CurrentBytesSentPerSecond => _ss.BytesSentLastSecond;
            public override long CurrentBytesReceivedPerSecond => _ss.BytesReceivedLastSecond;
            /// <summary>
            /// Lifetime average: total bytes divided by the time since the connection opened.
            /// </summary>
            public override long AverageBytesSentPerSecond => (long)(TotalBytesSent / (LocalMessenger.ClockTime - _timeOpened));
            public override long AverageBytesReceivedPerSecond => (long)(TotalBytesReceived / (LocalMessenger.ClockTime - _timeOpened));
            public override long TotalBytesSent => _ss.TotalBytesSent;
            public override long TotalBytesReceived => _ss.TotalBytesReceived;
            public override float CurrentUnreliableMessageLossRate => _ss.CurrentUnreliableMessageLossRate;
            public override float AverageUnreliableMessageLossRate
            {
                get
                {
                    // Dropped over received plus dropped; with no unreliable traffic this is 0/0,
                    // which yields NaN and is reported as zero.
                    var rate = (float)_ss.TotalUnreliableMessagesDropped / (_ss.TotalUnreliableMessagesReceived + _ss.TotalUnreliableMessagesDropped);
                    if (!float.IsNaN(rate)) { return rate; }
                    return 0.0f;
                }
            }

            /// <summary>
            /// The ConnectionClose is queued before the local close, and the session survives the
            /// close, so the message is still sent and re-sent until acked or until the session
            /// times out.
            /// </summary>
            public override void Close(MessageData message)
            {
                if (IsOpen)
                {
                    LocalMessenger.EnqueueMessage(MessageType.ConnectionClose, message, SessionIPID, 0);
                    OnClosed(null, DisconnectionCause.DeliberateLocal, _ss);
                }
            }

            /// <summary>
            /// Shared by local close, remote close and timeout. It removes the connection from both
            /// lookup dictionaries and the session, then raises, in order, the messenger's
            /// RemoteConnectionClosed, the base closed event, the manager's event and the
            /// connection's own Closed event.
            /// </summary>
            public void OnClosed(Message message, DisconnectionCause cause, SessionState ss)
            {
                if (IsOpen)
                {
                    LocalMessenger._connectionsByID.Remove(TargetID);
                    LocalMessenger._connectionsByEP.Remove(TargetEndPoint);
                    ss.Connection = null;
                    LocalMessenger.RemoteConnectionClosed?.Invoke(LocalMessenger, new ConnectionClosedEventArgs<RemoteConnection>(this, cause, message));
                    LocalMessenger.InvokeConnectionClosed(this, cause, message);
                    LocalMessenger.RemoteConnections.InvokeConnectionClosed(this, cause, message);
                    InvokeClosed(cause, message);
                }
            }

            public override void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0)
            {
                if (!IsOpen)
                {
                    throw new InvalidOperationException("Cannot send messages through an unopened connection.");
                }

                // Stream indexes 254 and 255 carry pings and acks, so user traffic is limited to
                // 0–253.
                if (streamIndex > 253)
                {
                    throw new ArgumentException("The stream index must be between 0 and 253.");
                }

                MessageType type;
                switch (mode)
                {
                    case TransmitMode.Reliable: type = MessageType.ReliableUserMessage; break;
                    case TransmitMode.Unreliable: type = MessageType.UnreliableUserMessage; break;
                    case TransmitMode.UnreliableUnordered: type = MessageType.UnreliableUnorderedUserMessage; break;
                    default: throw new NotSupportedException($"TransmitMode '{mode}' is not supported.");
                }

                // Enqueueing touches the session and outgoing-queue dictionaries, so it takes the
                // messenger lock that other public senders use too.
                lock (LocalMessenger._lockObj)
                {
                    LocalMessenger.EnqueueMessage(type, data, SessionIPID, streamIndex);
                }
            }

            public override Message DequeueMessage()
            {
                if (!IsOpen)
                {
                    throw new InvalidOperationException("Cannot receive messages through an unopened connection.");
                }

                // Throws rather than returning null on an empty queue, so callers check
                // QueuedMessageCount first.
                if (_receivedMessages.Count == 0)
                {
                    throw new InvalidOperationException("There are no queued messages to receive.");
                }

                var message = _receivedMessages.Dequeue();
                InvokeMessageDequeued();
                return message;
            }

            public void ReceiveMessage(MessageData data, TransmitMode mode, byte streamIndex)
            {
                var msg = Message.Alloc(data, TargetID, TargetEndPoint, null, mode, streamIndex);
                // Handlers can choose not to keep the message through the out flag; a message that
                // is not queued is released at once, because no later DequeueMessage would release
                // it.
                InvokeMessageReceived(msg, out var enqueue);
                if (enqueue)
                {
                    _receivedMessages.Enqueue(msg);
                    InvokeMessageEnqueued();
                }
                else
                {
                    msg.Release();
                }
            }

            /// <summary>
            /// Keeps a running sum over the last MAX_PING_MEMORY round trips so the average needs
            /// no re-summing. Latency is that average of full round-trip times; for example,
            /// returns of 0.1 and 0.2 give 0.15.
            /// </summary>
            public void ReceivePingReturn(Time elapsed)
            {
                _returnedPings.Enqueue(elapsed);
                _totalElapsedPingTime += elapsed;

                if (_returnedPings.Count > MAX_PING_MEMORY)
                {
                    _totalElapsedPingTime -= _returnedPings.Dequeue();
                }

                _latency = (_totalElapsedPingTime / (float)_returnedPings.Count);
            }
            /// <summary>
            /// Every transmit mode gets the same limit, the largest payload that fits in one packet
            /// unsplit.
            /// </summary>
            public override int GetIdealMessageLength(TransmitMode mode)
            {
                return LocalMessenger.GetMaxMessageLength();
            }
        }

        /// <summary>
        /// Sends and receives sessionless traffic (session ID 0), using the messenger's socket and
        /// queues.
        /// </summary>
        private class InternalBroadcaster : Broadcaster
        {
            public override int QueuedMessageCount => _receivedMessages.Count;

            public override bool EnableReceiving
            {
                get
                {
                    return p_enableReceiving;
                }
                set
                {
                    // Events fire only on an actual change, so setting the same value twice raises
                    // nothing.
                    if (value != p_enableReceiving)
                    {
                        p_enableReceiving = value;
                        if (p_enableReceiving)
                            InvokeReceivingEnabled();
                        else
                            InvokeReceivingDisabled();
                    }
                }
            }

            public InternalBroadcaster(NetworkMessenger localMessenger, int broadcastPort)
                : base(localMessenger)
            {
                _receivedMessages = new Queue<Message>();
                BroadcastPort = broadcastPort;
            }

            public override void BroadcastMessage(MessageData data)
            {
                // A broadcast port of 0 falls back to the messenger's own port; the packet goes to
                // the limited broadcast address.
                var port = (BroadcastPort != 0) ? BroadcastPort : LocalMessenger.Port;
                var target = new IPEndPoint(IPAddress.Broadcast, port);
                SendDirectMessage(target, data);
            }

            public override void SendDirectMessage(IPEndPoint target, MessageData data)
            {
                if (target == null)
                {
                    throw new ArgumentNullException(nameof(target));
                }

                if (data == null)
                {
                    throw new ArgumentNullException(nameof(data));
                }

                if (!GetIsOpen())
                {
                    throw new InvalidOperationException("Cannot broadcast messages after the NetworkMessenger is shut down.");
                }

                // Session ID 0 marks the traffic as broadcaster traffic; the receiving side routes
                // such user messages to its broadcaster, and only if it has receiving enabled.
                var sipid = new SessionIPID(target, 0);
                lock (LocalMessenger._lockObj)
                {
                    // Sent unreliable and unordered on stream 0, so delivery is attempted once
                    // with no ack.
                    LocalMessenger.EnqueueMessage(MessageType.UnreliableUnorderedUserMessage, data, sipid, 0);
                }
            }

            public override Message DequeueMessage()
            {
                if (!GetIsOpen())
                {
                    throw new InvalidOperationException("Cannot receive messages through an unopened connection.");
                }

                if (_receivedMessages.Count == 0)
                {
                    throw new InvalidOperationException("There are no queued messages to receive.");
                }

                var message = _receivedMessages.Dequeue();
                InvokeMessageDequeued();
                return message;
            }

            /// <summary>
            /// Packets with session ID 0 are already dropped in ProcessReceivedPacket when
            /// receiving is off; this check also covers messages queued before receiving was
            /// switched off.
            /// </summary>
            public void ReceiveMessage(MessageData data, IPEndPoint sender)
            {
                if (EnableReceiving)
                {
                    // The message has no sender messenger ID because sessionless traffic carries
                    // none; only the endpoint identifies the sender.
                    var msg = Message.Alloc(data, null, sender, null, TransmitMode.UnreliableUnordered, 0);
                    InvokeMessageReceived(msg, out var enqueue);
                    if (enqueue)
                    {
                        _receivedMessages.Enqueue(msg);
                        InvokeMessageEnqueued();
                    }
                    else
                    {
                        msg.Release();
                    }
                }
            }

            public override int GetIdealMessageLength()
            {
                return LocalMessenger.GetMaxMessageLength();
            }

            protected override bool GetIsOpen()
            {
                // The broadcaster counts as closed once shutdown starts, so broadcasts and
                // dequeues throw during ShuttingDown.
                return LocalMessenger.State == NetworkMessengerState.Initialized;
            }

            public void InvokeClosed()
            {
                base.InvokeClosed();
            }
        }

        /// <summary>
        /// Identifies a session by endpoint plus a 32-bit session ID. ConnectTo and Ping draw a
        /// random ID, so separate sessions with the same endpoint stay apart and packets of a
        /// finished session are not mixed into a new one.
        /// </summary>
        private struct SessionIPID
        {
            public readonly IPEndPoint EndPoint;
            public readonly uint SessionID;

            public SessionIPID(IPEndPoint endPoint, uint sessionID)
            {
                EndPoint = endPoint;
                SessionID = sessionID;
            }

            public override bool Equals(object obj)
            {
                if (obj is SessionIPID)
                {
                    var sid = (SessionIPID)obj;
                    return Equals(sid);
                }
                else
                {
                    return false;
                }
            }

            public bool Equals(SessionIPID sid)
            {
                // Both parts must match; EndPoint must be non-null, since Equals and GetHashCode
                // call into it.
                return EndPoint.Equals(sid.EndPoint) && SessionID == sid.SessionID;
            }

            public override int GetHashCode()
            {
                // Combines the two parts with multiply-and-add so that endpoint and session ID
                // both affect the hash.
                var hash = 17;
                hash = (hash * 23) + EndPoint.GetHashCode();
                hash = (hash * 23) + SessionID.GetHashCode();
                return hash;
            }

            public override string ToString()
            {
                return $"{{IPEndPoint={EndPoint}, SessionID={SessionID}}}";
            }

            public static bool operator ==(SessionIPID left, SessionIPID right)
            {
                return left.Equals(right);
            }

            public static bool operator !=(SessionIPID left, SessionIPID right)
            {
                return !left.Equals(right);
            }
        }
        #endregion

        #region Constants
        /// <summary>
        /// Matches a bracketed IPv6 address followed by a port, such as "[::1]:5000"; group 1 keeps
        /// the brackets.
        /// </summary>
        static readonly Regex IPV6_WITH_PORT_RE = new Regex(@"^(\[.+\]):([^:]+)$", RegexOptions.Compiled);
        /// <summary>
        /// Matches "host:port" with exactly one colon, so a bare IPv6 address, which has several
        /// colons, never matches.
        /// </summary>
        static readonly Regex HOST_WITH_PORT_RE = new Regex(@"^([^:]+):([^:]+)$", RegexOptions.Compiled);

        /// <summary>
        /// A session is dropped when anything it owes has waited this long or it has had no traffic
        /// in either direction for this long.
        /// </summary>
        static readonly Time SESSION_TIMEOUT = 10.0f; // Number of seconds of total nonresponsiveness before closing.
        /// <summary>
        /// How long a timed-out session ID keeps being ignored, so late packets from it do not
        /// start a fresh session.
        /// </summary>
        static readonly Time DEAD_SESSION_TIMEOUT = 60.0f; // Number of seconds to wait before allowing a dead connection to be reomved.
        /// <summary>
        /// Each open connection is pinged at most this often to keep its latency estimate current
        /// and its session active.
        /// </summary>
        static readonly Time PING_INTERVAL = 0.25f; // Number of seconds between each ping.
        #endregion

        #region Events
        /// <summary>
        /// Event that's raised when networking is being initialized.
        /// </summary>
        public event EventHandler<EventArgs> NetworkingInitializing;

        /// <summary>
        /// Event that's raised when networking initializes successfully.
        /// </summary>
        public event EventHandler<EventArgs> NetworkingInitialized;

        /// <summary>
        /// Event that's raised when networking is shutting down.
        /// Connections are NOT closed when this event is raised, but so long as you don't register new event handlers and don't
        /// do anything that would cause an asynchronous context switch, then attempts to re-send any data that is dropped as the result of
        /// closing connections will be ignored since networking is shut down.
        /// </summary>
        public event EventHandler<EventArgs> NetworkingShuttingDown;

        /// <summary>
        /// Event that's raised when networking has been fully shut down.
        /// </summary>
        public event EventHandler<EventArgs> NetworkingShutDown;

        /// <summary>
        /// Event that's raised when a pending connection timed out and no longer exists.
        /// </summary>
        public event EventHandler<EndPointEventArgs> ConnectionRequestTimedOut;

        /// <summary>
        /// Event that's raised when a pending connection was accepted.
        /// </summary>
        public event EventHandler<ConnectionAcceptedEventArgs> ConnectionAccepted;

        /// <summary>
        /// Event that's raised when a pending connection was denied.
        /// </summary>
        public event EventHandler<ConnectionDeniedEventArgs> ConnectionDenied;

        /// <summary>
        /// Event that's raised when a client wants to establish a connection.
        /// </summary>
        public event EventHandler<ConnectionRequestedEventArgs> ConnectionRequested;

        /// <summary>
        /// Event that's raised when a remote connection was closed (either because it timed out or closed 
        /// deliberately).
        /// </summary>
        public event EventHandler<ConnectionClosedEventArgs<RemoteConnection>> RemoteConnectionClosed;
        #endregion

        #region Variables
        /// <summary>
        /// Filled from the socket callbacks and drained by ProcessReceivedPackets, hence the
        /// concurrent queue; each entry holds a retained reference to its packet data.
        /// </summary>
        readonly ConcurrentQueue<(MessageData data, IPEndPoint sender)> _receivedPackets;

        /// <summary>
        /// Both connection maps are filled together when a handshake completes and emptied together
        /// in OnClosed, so they hold the same connections.
        /// </summary>
        readonly Dictionary<MessengerID, InternalRemoteConnection> _connectionsByID;
        readonly Dictionary<IPEndPoint, InternalRemoteConnection> _connectionsByEP;
        /// <summary>
        /// All live sessions, including pending requests, standalone pings and broadcaster traffic;
        /// entries leave only through ProcessUnresponsiveSession or CancelConnectionRequest.
        /// </summary>
        readonly Dictionary<SessionIPID, SessionState> _sessions;
        /// <summary>
        /// Maps a timed-out non-zero session to the time it died; ProcessReceivedPacket ignores its
        /// packets until ForgetDeadSessions removes it.
        /// </summary>
        readonly Dictionary<SessionIPID, Time> _deadSessions;
        readonly List<PendingConnection> _pendingConnections;

        /// <summary>
        /// One CRC instance shared by packet checking and packet building; it is reinitialized
        /// before each computation.
        /// </summary>
        readonly Graphics.Crc32Algorithm _crc;
        /// <summary>
        /// Set only while a non-immediate shutdown waits for sessions to drain;
        /// SubclassSendMessages completes it once _sessions is empty.
        /// </summary>
        TaskCompletionSource<object> _shutdownCompletionSource;

        /// <summary>
        /// Messenger-wide per-second counters, including the IP and UDP header allowance, folded
        /// into the Current rates by UpdateReceivedPerSecond and UpdateSentPerSecond.
        /// </summary>
        int _bytesSentThisSecond;
        int _bytesReceivedThisSecond;
        Time _lastSentResetTime;
        Time _lastReceivedResetTime;

        /// <summary>
        /// Messenger-wide unreliable loss counters summed over all sessions; the per-second pair
        /// feeds CurrentUnreliableMessageLossRate.
        /// </summary>
        int _unreliableMessagesReceivedThisSecond;
        int _unreliableMessagesDroppedThisSecond;
        long _totalUnreliableMessagesReceived;
        long _totalUnreliableMessagesDropped;
        #endregion

        #region Properties
        /// <summary>
        /// Gets the number of RemoteConnections that are connected to this NetworkMessenger.
        /// </summary>
        public override int ConnectionCount => (base.ConnectionCount + _connectionsByID.Count);

        /// <summary>
        /// Gets the connected messenger with the specified identifier (should not contain session ID).
        /// </summary>
        public override Connection this[MessengerID messengerID]
        {
            get
            {
                // Looks in the base Messenger first and then the network map; an ID found in
                // neither makes the dictionary indexer throw KeyNotFoundException.
                return base.IsConnectedTo(messengerID) ? base[messengerID] : _connectionsByID[messengerID];
            }
        }

        /// <summary>
        /// Gets the RemoteConnection for the specified EndPoint.
        /// </summary>
        public RemoteConnection this[IPEndPoint endPoint]
        {
            get
            {
                return _connectionsByEP[endPoint];
            }
        }

        /// <summary>
        /// Gets an enumerable of all connections for which this messenger has a pending request.
        /// </summary>
        public IEnumerable<IPEndPoint> PendingConnections { get { return _pendingConnections.Select(pc => pc.SessionIPID.EndPoint); } }

        /// <summary>
        /// Gets the Broadcaster that belongs to this NetworkMessenger.
        /// </summary>
        public Broadcaster Broadcaster
        {
            get
            {
                return _broadcaster;
            }
        }

        /// <summary>
        /// Gets the average number of bytes per second the messenger has sent since it was opened.
        /// </summary>
        public long AverageBytesSentPerSecond => (long)(TotalBytesSent / ClockTime);

        /// <summary>
        /// Gets the average number of bytes per second the messenger has received since it was opened.
        /// </summary>
        public long AverageBytesReceivedPerSecond => (long)(TotalBytesReceived / ClockTime);

        /// <summary>
        /// Gets the average number of unreliable messages that are lost across all connections.
        /// </summary>
        public float AverageUnreliableMessageLossRate
        {
            get
            {
                // With no unreliable traffic the division is 0/0, giving NaN, which is reported as
                // zero.
                var rate = (float)_totalUnreliableMessagesDropped / (_totalUnreliableMessagesReceived + _totalUnreliableMessagesDropped);
                if (!float.IsNaN(rate)) { return rate; }
                return 0.0f;
            }
        }
        #endregion

        #region Lifetime
        /// <summary>
        /// Creates and opens a NetworkMessenger.
        /// </summary>
        /// <param name="appID">The application ID that uniquely identifies this application. All other devices on the network should use the same ID.</param>
        /// <param name="port">The port on which to send and receive messages.</param>
        /// <param name="broadcastPort">The port on which to listen for broadcast messages.</param>
        /// <param name="wrapSocket">A function to wrap the main socket in a new IVirtualSocket implementation.</param>
        public NetworkMessenger(int appID, int port = 0, int broadcastPort = 0, Func<IVirtualSocket, IVirtualSocket> wrapSocket = null) : this()
        {
            // Networking starts during construction, so sockets are bound and the messenger is
            // Initialized as soon as the constructor returns.
            InitializeNetworking(appID, port, broadcastPort, wrapSocket);
        }

        /// <summary>
        /// Creates and opens a NetworkMessenger with a user-provided socket. If ownsSockets is true, the socket is closed when networking
        /// is shut down.
        /// </summary>
        /// <param name="appID">The application ID that uniquely identifies this application. All other devices on the network should use the same ID.</param>
        /// <param name="socket">The socket to use to receive messages.</param>
        /// <param name="ownsSockets">Whether or not this messenger owns the socket, meaning networking shut down will close it.</param>
        public NetworkMessenger(int appID, IVirtualSocket socket, bool ownsSockets = true) : this()
        {
            // Uses the given socket as is; when ownsSockets is false, ShutdownNetworking leaves it
            // open for the caller.
            InitializeNetworking(appID, socket, ownsSockets);
        }
        #endregion

        #region Initialization and Shutdown
        /// <summary>
        /// Initializes networking, allowing this NetworkMessenger to send and receive messages.
        /// </summary>
        /// <param name="appID">The application ID that uniquely identifies this application. All other devices on the network should use the same ID.</param>
        /// <param name="port">The port on which to send and receive messages.</param>
        /// <param name="broadcastPort">The port on which to listen for broadcast messages.</param>
        /// <param name="wrapSocket">A function to wrap the main socket in a new IVirtualSocket implementation.</param>
        public void InitializeNetworking(int appID, int port = 0, int broadcastPort = 0, Func<IVirtualSocket, IVirtualSocket> wrapSocket = null)
        {
            // Initialization is allowed only from NotInitialized; after a completed shutdown the
            // state returns there, so a messenger can be initialized again.
            if (State != NetworkMessengerState.NotInitialized)
            {
                throw new InvalidOperationException("Networking is already initialized.");
            }

            State = NetworkMessengerState.Initializing;
            NetworkingInitializing?.Invoke(this, EventArgs.Empty);

            ApplicationID = appID;
            _ownsSockets = true;
            // Port 0 lets the system pick a free port. The actual port is read back and used to
            // bind the IPv6 client too, so both address families listen on one port number.
            var unsocket = new UdpClient(port, AddressFamily.InterNetwork);
            Port = ((IPEndPoint)unsocket.Client.LocalEndPoint).Port;
            var usocket = new UdpClient(Port, AddressFamily.InterNetworkV6);
            _socket = new NonVirtualSocket(unsocket, usocket, true);
            if (wrapSocket != null)
            {
                // The wrapper gets the real socket and its result replaces it, so every send and
                // receive goes through the wrapper.
                _socket = wrapSocket(_socket);
            }

            // With no broadcast port given, broadcasts go to and are heard on the main port.
            _broadcaster = new InternalBroadcaster(this, (broadcastPort == 0) ? Port : broadcastPort);

            var host = Dns.GetHostName();
            try
            {
                // Takes the first IPv4 and first IPv6 address of the local host, falling back to
                // loopback; OnReceivedAsync uses these to drop packets this messenger sent to
                // itself.
                var ipHostEntry = Dns.GetHostEntry(host);
                var ipv4Addresses = ipHostEntry.AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork);
                IPV4Address = ipv4Addresses ?? IPAddress.Loopback;
                var ipv6Addresses = ipHostEntry.AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetworkV6);
                IPV6Address = ipv6Addresses ?? IPAddress.Parse("::1");
            }
            catch (Exception ex)
            {
                throw new Exception($"Could not get IP address from host name '{host}'.", ex);
            }

            _socket.PacketReceivedAsync += OnReceivedAsync;
            // A separate broadcast socket is opened only for a distinct broadcast port.
            // ReuseAddress and non-exclusive binding let several processes on one machine listen
            // on that port, and both sockets feed the same OnReceivedAsync.
            if (broadcastPort != 0)
            {
                var ubsocket = new UdpClient();
                ubsocket.ExclusiveAddressUse = false;
                ubsocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                ubsocket.Client.Bind(new IPEndPoint(IPAddress.Any, _broadcaster.BroadcastPort));
                _broadcastSocket = new NonVirtualSocket(ubsocket, null, true);
                if (wrapSocket != null)
                {
                    _broadcastSocket = wrapSocket(_broadcastSocket);
                }
                _broadcastSocket.PacketReceivedAsync += OnReceivedAsync;
            }

            State = NetworkMessengerState.Initialized;
            NetworkingInitialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Initializes networking with a user-provided socket. If ownsSocket is true, the socket is closed when networking
        /// is shut down.
        /// </summary>
        /// <param name="appID">The application ID that uniquely identifies this application. All other devices on the network should use the same ID.</param>
        /// <param name="socket">The socket to use to receive messages.</param>
        /// <param name="ownsSocket">Whether or not this messenger owns the socket, meaning networking shut down will close it.</param>
        public void InitializeNetworking(int appID, IVirtualSocket socket, bool ownsSocket = true)
        {
            if (State != NetworkMessengerState.NotInitialized)
            {
                throw new InvalidOperationException("Networking is already initialized.");
            }

            State = NetworkMessengerState.Initializing;
            NetworkingInitializing?.Invoke(this, EventArgs.Empty);

            ApplicationID = appID;
            _ownsSockets = ownsSocket;
            _socket = socket;
            // A broadcaster port of 0 makes BroadcastMessage send to the messenger's Port.
            _broadcaster = new InternalBroadcaster(this, 0);

            _socket.PacketReceivedAsync += OnReceivedAsync;
            if(_broadcastSocket != null)
            {
                _broadcastSocket.PacketReceivedAsync += OnReceivedAsync;
            }

            State = NetworkMessengerState.Initialized;
            NetworkingInitialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shuts down networking.
        /// Normally, shutdown waits until all sessions have ended before closing the socket. Setting the 'immediate' parameter 
        /// to 'true' will close the socket without waiting for any outgoing messages to be sent.
        /// </summary>
        public async Task ShutdownNetworking(bool immediate = false)
        {
            if (State != NetworkMessengerState.Initialized)
            {
                throw new InvalidOperationException("Networking is not initialized.");
            }

            // Switching to ShuttingDown first makes incoming connection requests get denied and
            // the broadcaster report closed, while the receive and send passes keep working.
            State = NetworkMessengerState.ShuttingDown;
            NetworkingShuttingDown?.Invoke(this, EventArgs.Empty);

            // Pending requests are cancelled and open connections closed before waiting, so each
            // peer is sent a ConnectionClose while the socket is still open.
            CancelAllConnectionRequests();
            RemoteConnections.CloseAllConnections();
            SendMessages();

            // Sessions leave _sessions only when they time out or are cancelled, so a
            // non-immediate shutdown completes once every remaining session has been quiet for
            // SESSION_TIMEOUT and the send pass has run.
            if (!immediate && _sessions.Count > 0)
            {
                _shutdownCompletionSource = new TaskCompletionSource<object>();
                await _shutdownCompletionSource.Task;
                _shutdownCompletionSource = null;
            }

            IPV6Address = null;
            IPV4Address = null;
            Port = 0;
            ApplicationID = 0;
            // Sockets supplied with ownsSocket false are left open; the references are dropped
            // either way.
            if (_ownsSockets)
            {
                _socket.Close();
                _broadcastSocket?.Close();
            }
            _socket = null;
            _broadcastSocket = null;
            _broadcaster.InvokeClosed();
            _broadcaster = null;
            // Returning to NotInitialized, after addresses, port and application ID are cleared,
            // allows InitializeNetworking to be called again.
            State = NetworkMessengerState.NotInitialized;
            NetworkingShutDown?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region Pings
        /// <summary>
        /// This method sends a ping to the specified node to determine if it is currently reachable.
        /// The returned time is the total round trip ping time, not the latency (latency is approximately half the ping time but it may vary).
        /// If target does not respond within the session timeout, the method returns null.
        /// </summary>
        public Task<Time?> Ping(IPEndPoint target)
        {
            if (State != NetworkMessengerState.Initialized)
            {
                throw new InvalidOperationException("Networking is not initialized.");
            }

            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            // Each ping gets its own random session, so concurrent pings to one target do not
            // share a session and cannot collide on the timestamp key.
            var sipid = new SessionIPID(target, CryptoRand.Instance.UInt32());
            // The returned time is the exact value written into the ping, which the PingReturn
            // echoes and which is the key registered below.
            var time = EnqueuePing(sipid);
            var state = GetSessionState(sipid);
            var tcs = new TaskCompletionSource<Time?>();
            // If no return arrives, ProcessUnresponsiveSessions sees this entry age past
            // SESSION_TIMEOUT and completes the task with null.
            state.AwaitingStandalonePingReturns.Add(time, tcs);
            return tcs.Task;
        }

        /// <summary>
        /// This method sends a ping to the specified node to determine if it is currently reachable.
        /// The returned time is the total round trip ping time, not the latency (latency is approximately half the ping time but it may vary).
        /// If target does not respond within the session timeout, the method returns null.
        /// </summary>
        public Task<Time?> Ping(IPAddress target)
        {
            // An address alone is paired with this messenger's own Port, assuming the peer listens
            // on the same port.
            return Ping(new IPEndPoint(target, Port));
        }
        /// <summary>
        /// This method sends a ping to the specified node to determine if it is currently reachable.
        /// The returned time is the total round trip ping time, not the latency (latency is approximately half the ping time but it may vary).
        /// If target does not respond within the session timeout, the method returns null.
        /// </summary>
        public Task<Time?> Ping(string target, int? defaultPort = null)
        {
            return Ping(ParseIPEndPoint(target, defaultPort));
        }
        #endregion

        #region Connections
        /// <summary>
        /// Try to establish a connection with the specified node.
        /// Since connecting is an asynchronous operation, await the returned task to learn whether the connection was opened.
        /// </summary>
        /// <param name="target">The end point of the node to connect to.</param>
        /// <param name="message">A message to send with the connection request.</param>
        public Task<ConnectionResult> ConnectTo(IPEndPoint target, MessageData message)
        {
            if (State != NetworkMessengerState.Initialized)
            {
                throw new InvalidOperationException("Networking is not initialized.");
            }

            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            if (IsConnectedTo(target))
            {
                throw new InvalidOperationException($"Already connected to '{target}'.");
            }

            if (IsConnectingTo(target))
            {
                throw new InvalidOperationException($"Already connecting to '{target}'.");
            }

            // A fresh random session ID ties the eventual accept or deny to this request; a reply
            // on any other session finds no pending entry and is ignored.
            var sipid = new SessionIPID(target, CryptoRand.Instance.UInt32());
            var pc = new PendingConnection(sipid);
            _pendingConnections.Add(pc);

            using (var messageData = MessageData.Alloc())
            {
                // The request payload is this messenger's UniqueID followed by the optional user
                // message; the receiver reads the ID first and hands the rest to its
                // ConnectionRequested handlers.
                var writer = messageData.GetWriter(true);
                writer.Write(UniqueID);
                message?.WriteTo(writer, false);
                // ConnectionRequest is a reliable type, so the request is re-sent until
                // acknowledged or until the session times out, which completes the task as timed
                // out.
                EnqueueMessage(MessageType.ConnectionRequest, messageData, sipid, 0);
            }
            return pc.CompletionSource.Task;
        }

        /// <summary>
        /// Try to establish a connection with the specified node.
        /// Since connecting is an asynchronous operation, await the returned task to learn whether the connection was opened.
        /// </summary>
        /// <param name="target">The address of the node to connect to.</param>
        /// <param name="message">A message to send with the connection request.</param>
        public Task<ConnectionResult> ConnectTo(IPAddress target, MessageData message)
        {
            return ConnectTo(new IPEndPoint(target, Port), message);
        }
        /// <summary>
        /// Try to establish a connection with the specified node.
        /// Since connecting is an asynchronous operation, await the returned task to learn whether the connection was opened.
        /// </summary>
        /// <param name="target">The address or host name of the node to connect to.</param>
        /// <param name="message">A message to send with the connection request.</param>
        public Task<ConnectionResult> ConnectTo(string target, MessageData message, int? defaultPort = null)
        {
            return ConnectTo(ParseIPEndPoint(target, defaultPort), message);
        }
        #endregion

        #region IPEndPoint Parsing
        /// <summary>
        /// Tries to get the IPEndPoint from the specified argument, which could be an IPAddress or hostname. If no port is supplied in the argument, the default NetworkMessenger port is used.
        /// </summary>
        public IPEndPoint ParseIPEndPoint(string target, int? defaultPort = null)
        {
            // Tries formats in order: bracketed IPv6 with port, any plain IP address with the
            // default port, "host:port" with a DNS lookup, then a bare host name with a DNS
            // lookup. For example, "[::1]:5000" yields ::1 on 5000, while "myhost" resolves myhost
            // and uses defaultPort or Port.
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            target = target.Trim();
            IPAddress addr;
            int port;

            var ipv6PortMatch = IPV6_WITH_PORT_RE.Match(target);
            if (ipv6PortMatch.Success)
            {
                addr = IPAddress.Parse(ipv6PortMatch.Groups[1].Value);
                // A port that is not an integer throws; a value outside the valid port range is
                // left to the IPEndPoint constructor to reject.
                if(!int.TryParse(ipv6PortMatch.Groups[2].Value, out port))
                {
                    throw new InvalidOperationException("Unable to parse port number.");
                }

                return new IPEndPoint(addr, port);
            }

            if (IPAddress.TryParse(target, out addr))
            {
                return new IPEndPoint(addr, defaultPort ?? Port);
            }

            var ipv4PortMatch = HOST_WITH_PORT_RE.Match(target);
            if (ipv4PortMatch.Success)
            {
                var hostname = ipv4PortMatch.Groups[1].Value;
                // The host part may still be a literal IPv4 address; otherwise the first address
                // DNS returns is used, whatever its family.
                if (!IPAddress.TryParse(hostname, out addr))
                {
                    var ipHostEntry = Dns.GetHostEntry(hostname);
                    addr = ipHostEntry.AddressList[0];
                }

                if (!int.TryParse(ipv4PortMatch.Groups[2].Value, out port))
                {
                    throw new InvalidOperationException("Unable to parse port number.");
                }

                return new IPEndPoint(addr, port);
            }

            if (!IPAddress.TryParse(target, out addr))
            {
                var ipHostEntry = Dns.GetHostEntry(target);
                addr = ipHostEntry.AddressList[0];
            }

            return new IPEndPoint(addr, defaultPort ?? Port);
        }
        #endregion

        #region Connection Management
        /// <summary>
        /// Returns whether or not a connection request has started with the specified end point. Note that if a connection request ends, 
        /// is cancelled, or fails, then this method will return false.
        /// </summary>
        public bool IsConnectingTo(IPEndPoint target)
        {
            // Endpoints match on address and port, so the same host on another port counts as a
            // different target.
            return _pendingConnections.Any(pc => pc.SessionIPID.EndPoint.Equals(target));
        }

        /// <summary>
        /// Returns whether or not a connection request has started with the specified end point. Note that if a connection request ends, 
        /// is cancelled, or fails, then this method will return false.
        /// </summary>
        public bool IsConnectingTo(IPAddress target)
        {
            return IsConnectingTo(new IPEndPoint(target, Port));
        }

        /// <summary>
        /// Returns whether or not a connection request has started with the specified end point. Note that if a connection request ends, 
        /// is cancelled, or fails, then this method will return false.
        /// </summary>
        public bool IsConnectingTo(string target, int? defaultPort = null)
        {
            return IsConnectingTo(ParseIPEndPoint(target, defaultPort));
        }

        /// <summary>
        /// Cancels the connection (if any) with the specified IP endpoint. If there is an open connection with the IP endpoint, it is unaffected by this method.
        /// </summary>
        public void CancelConnectionRequest(IPEndPoint target)
        {
            // ShuttingDown is allowed because ShutdownNetworking cancels pending requests after
            // entering that state.
            if (State != NetworkMessengerState.Initialized && State != NetworkMessengerState.ShuttingDown)
            {
                throw new InvalidOperationException("Networking is not initialized.");
            }

            if (_pendingConnections.TryFind(pc => pc.SessionIPID.EndPoint.Equals(target), out var pendingConnection))
            {
                _pendingConnections.Remove(pendingConnection);
                // Removing the session discards the queued ConnectionRequest, so it stops being
                // re-sent; a late accept on that session finds no pending entry and is ignored.
                _sessions.Remove(pendingConnection.SessionIPID);
                pendingConnection.CompletionSource.SetResult(ConnectionResult.CreateCanceled());
            }
        }

        /// <summary>
        /// Cancels the connection (if any) with the specified IP address. If there is an open connection with the IP address, it is unaffected by this method.
        /// </summary>
        public void CancelConnectionRequest(IPAddress target)
        {
            CancelConnectionRequest(new IPEndPoint(target, Port));
        }

        /// <summary>
        /// Cancels the connection (if any) with the specified IP address. If there is an open connection with the IP address, it is unaffected by this method.
        /// </summary>
        public void CancelConnectionRequest(string target, int? defaultPort = null)
        {
            CancelConnectionRequest(ParseIPEndPoint(target, defaultPort));
        }

        /// <summary>
        /// Cancels all connections in the pending connections list.
        /// </summary>
        public void CancelAllConnectionRequests()
        {
            if (State != NetworkMessengerState.Initialized && State != NetworkMessengerState.ShuttingDown)
            {
                throw new InvalidOperationException("Networking is not initialized.");
            }

            // Copied first because each cancel removes entries from the list that
            // PendingConnections projects.
            var ieps = new List<IPEndPoint>(PendingConnections);
            foreach(var iep in ieps)
            {
                CancelConnectionRequest(iep);
            }
        }

        /// <summary>
        /// Closes a connection with the specified messenger ID.
        /// </summary>
        public void CloseConnection(MessengerID messengerID, MessageData message)
        {
            // A base Messenger connection is closed through the base class, and the message
            // argument is not used for it.
            if (base.IsConnectedTo(messengerID))
            {
                base.CloseConnection(messengerID);
                return;
            }

            if (!_connectionsByID.TryGetValue(messengerID, out var remoteConnection))
            {
                throw new InvalidOperationException($"Connection {messengerID} is not open.");
            }

            remoteConnection.Close(message);
        }

        /// <summary>
        /// Closes a connection with the specified messenger ID.
        /// </summary>
        public override void CloseConnection(MessengerID messengerID)
        {
            CloseConnection(messengerID, null);
        }

        /// <summary>
        /// Closes a connection with the specified IP endpoint (that is, an open connection).
        /// </summary>
        public void CloseConnection(IPEndPoint endPoint, MessageData message)
        {
            if (endPoint == null)
            {
                throw new ArgumentNullException(nameof(endPoint));
            }

            if (!_connectionsByEP.TryGetValue(endPoint, out var remoteConnection))
            {
                throw new InvalidOperationException($"Connection {endPoint} is not open.");
            }

            remoteConnection.Close(message);
        }

        /// <summary>
        /// Closes a connection with the specified IP endpoint (that is, an open connection).
        /// </summary>
        public void CloseConnection(IPEndPoint endPoint)
        {
            CloseConnection(endPoint, null);
        }

        /// <summary>
        /// Closes all open connections.
        /// </summary>
        public void CloseAllConnections(MessageData message)
        {
            // Snapshots both base and network connections through GetEnumerator, because closing
            // removes entries from the collections being walked.
            foreach (var connection in this.ToList())
            {
                CloseConnection(connection.TargetID, message);
            }
        }

        /// <summary>
        /// Returns true if this messenger is connected to the specified messenger ID.
        /// </summary>
        public override bool IsConnectedTo(MessengerID messengerID)
        {
            return base.IsConnectedTo(messengerID) || _connectionsByID.ContainsKey(messengerID);
        }

        /// <summary>
        /// Returns true if this messenger is connected to the specified IP endpoint (that is, an open connection).
        /// </summary>
        public bool IsConnectedTo(IPEndPoint endPoint)
        {
            if (endPoint == null)
            {
                throw new ArgumentNullException(nameof(endPoint));
            }

            return _connectionsByEP.ContainsKey(endPoint);
        }

        /// <summary>
        /// Returns an object that can be used to enumerate all open connections.
        /// </summary>
        public override IEnumerator<Connection> GetEnumerator()
        {
            // Base connections come first, then network connections; the base sequence is reached
            // through EnumerateBaseConnections.
            foreach (var connection in EnumerateBaseConnections())
            {
                yield return connection;
            }

            foreach (var connection in _connectionsByID.Values)
            {
                yield return connection;
            }
        }
        #endregion

        #region Misc
        /// <summary>
        /// Sends a packet that carries no messages to a node.
        /// </summary>
        public void SendEmptyMessage(IPEndPoint target)
        {
            if (State != NetworkMessengerState.Initialized)
            {
                throw new InvalidOperationException("Networking is not initialized.");
            }

            // Session ID 0 with a null first message makes SendPacket write a header-only packet
            // with a message count of zero, which still counts as traffic for that session.
            var sipid = new SessionIPID(target, 0);
            var data = MessageData.Alloc();
            lock (_lockObj)
            {
                SendPacket(sipid, GetSessionState(sipid), null);
            }
            data.Release();
        }

        /// <summary>
        /// Returns a string of debug text describing the transfer rates and the state of every session.
        /// </summary>
        public override string GetDebugText()
        {
            using (var strBuilder = TempStringBuilder.Alloc())
            {
                strBuilder.StringBuilder.Append(base.GetDebugText());
                strBuilder.StringBuilder.Append($"\tSend Rate: {CurrentBytesSentPerSecond} bps\n");
                strBuilder.StringBuilder.Append($"\tReceive Rate: {CurrentBytesReceivedPerSecond} bps\n");
                strBuilder.StringBuilder.Append($"\tReceive Loss Rate: {(int)(CurrentUnreliableMessageLossRate * 100)}%\n");
                // One line per session identifier followed by that session's own indented report.
                foreach(var (sid, ss) in _sessions)
                {
                    strBuilder.StringBuilder.AppendLine($"\t{sid}");
                    strBuilder.StringBuilder.Append(ss.GetDebugText(ClockTime));
                }

                return strBuilder.ToString();
            }
        }

        /// <summary>
        /// Processes received packets and messages, queues acknowledgements and handles unresponsive sessions.
        /// </summary>
        protected override void SubclassReceiveMessages()
        {
            if (State == NetworkMessengerState.Initialized || State == NetworkMessengerState.ShuttingDown)
            {
                // Order matters: packets are parsed first, which records acks for reliable
                // arrivals; acks are queued before processing so they go out even for messages
                // that stay blocked; the timeout check runs after processing so only messages that
                // are still stuck can mark a session unresponsive.
                ProcessReceivedPackets();
                EnqueueOutgoingAcks();
                ProcessReceivedMessages();
                ProcessUnresponsiveSessions();
                // Forgetting runs after the timeout check, so a session that died in this pass
                // starts its DEAD_SESSION_TIMEOUT from now.
                ForgetDeadSessions();
            }

            // Rates are updated even when networking is off, so they decay to zero after shutdown.
            UpdateReceivedPerSecond();
        }

        /// <summary>
        /// Queues pings and sends all sendable packets.
        /// </summary>
        protected override void SubclassSendMessages()
        {
            if (State == NetworkMessengerState.Initialized || State == NetworkMessengerState.ShuttingDown)
            {
                // Pings are queued before SendPackets so they leave in the same pass.
                EnqueuePings();
                SendPackets();

                UpdateSentPerSecond();

                // Completes the wait in ShutdownNetworking on the first send pass that finds no
                // sessions left.
                if (_shutdownCompletionSource != null && _sessions.Count == 0)
                {
                    _shutdownCompletionSource.SetResult(null);
                }
            }
        }

        void UpdateReceivedPerSecond()
        {
            // Rates are computed over the actual time since the last reset, not assumed to be one
            // second: 3000 bytes over 1.5 seconds gives 2000.
            if (ClockTime >= _lastReceivedResetTime + 1.0f)
            {
                var timePassed = ClockTime - _lastReceivedResetTime;
                CurrentBytesReceivedPerSecond = (int)(_bytesReceivedThisSecond / timePassed);
                _bytesReceivedThisSecond = 0;
                // Loss rate is dropped over received plus dropped: 2 dropped and 8 received gives
                // 0.2. The zero-dropped case is short-circuited and the NaN check catches any
                // remaining 0/0.
                CurrentUnreliableMessageLossRate = 
                    (_unreliableMessagesDroppedThisSecond == 0) ? 0.0f : ((float)_unreliableMessagesDroppedThisSecond / (_unreliableMessagesReceivedThisSecond + _unreliableMessagesDroppedThisSecond));
                if (float.IsNaN(CurrentUnreliableMessageLossRate)) { CurrentUnreliableMessageLossRate = 0.0f; }
                _unreliableMessagesReceivedThisSecond = 0;
                _unreliableMessagesDroppedThisSecond = 0;
                foreach (var ss in _sessions.Values)
                {
                    ss.BytesReceivedLastSecond = (int)(ss.BytesReceivedThisSecond / timePassed);
                    ss.BytesReceivedThisSecond = 0;
                    // The same loss formula per session; a session with no unreliable traffic gets
                    // 0/0, which the NaN check turns into zero.
                    ss.CurrentUnreliableMessageLossRate = ((float)ss.UnreliableMessagesDroppedThisSecond / (ss.UnreliableMessagesReceivedThisSecond + ss.UnreliableMessagesDroppedThisSecond));
                    if (float.IsNaN(ss.CurrentUnreliableMessageLossRate)) { ss.CurrentUnreliableMessageLossRate = 0.0f; }
                    ss.UnreliableMessagesReceivedThisSecond = 0;
                    ss.UnreliableMessagesDroppedThisSecond = 0;
                }
                _lastReceivedResetTime = ClockTime;
            }
        }

        void UpdateSentPerSecond()
        {
            if (ClockTime >= _lastSentResetTime + 1.0f)
            {
                var timePassed = ClockTime - _lastSentResetTime;
                CurrentBytesSentPerSecond = (int)(_bytesSentThisSecond / timePassed);
                _bytesSentThisSecond = 0;
                foreach (var ss in _sessions.Values)
                {
                    ss.BytesSentLastSecond = (int)(ss.BytesSentThisSecond / timePassed);
                    ss.BytesSentThisSecond = 0;
                }
                _lastSentResetTime = ClockTime;
            }
        }

        IEnumerator<Connection> GetBaseEnumerator()
        {
            return base.GetEnumerator();
        }

        IEnumerable<Connection> EnumerateBaseConnections()
        {
            var baseEnumerator = GetBaseEnumerator();
            while (baseEnumerator.MoveNext())
            {
                yield return baseEnumerator.Current;
            }
        }
        #endregion

        #region Message Receiving
        void OnReceivedAsync(MessageData data, IPEndPoint sender)
        {
            // Runs on the socket callback, so it does only cheap filtering and queuing; all
            // parsing happens later in the receive pass.
            if (State != NetworkMessengerState.Initialized && State != NetworkMessengerState.ShuttingDown)
            {
                return;
            }

            // Broadcasts are also received by their sender, so packets from this messenger's own
            // port and addresses are dropped.
            if(sender.Port == Port && (sender.Address.Equals(IPV4Address) || sender.Address.Equals(IPV6Address)))
            {
                // Ignore own packets
                return;
            }

            // The extra reference keeps the packet alive after the callback returns, until
            // ProcessReceivedPackets has parsed it.
            data.Retain();
            _receivedPackets.Enqueue((data, sender));
        }


        void ProcessReceivedPackets()
        {
            while (_receivedPackets.TryDequeue(out var packetData))
            {
                // Disposing each packet's data after parsing balances the Retain taken in
                // OnReceivedAsync.
                using (packetData.data)
                {
                    ProcessReceivedPacket(packetData.data, packetData.sender);
                }
            }
        }

        /// <summary>
        /// Packet layout: int32 CRC, uint32 session ID, uint16 message count, then for each message
        /// a control byte, an optional ID and stream byte, an optional PrevReliableID, a
        /// variable-length length and the payload. Corrupt packets, or packets from another
        /// application ID, fail the CRC and are dropped silently.
        /// </summary>
        void ProcessReceivedPacket(MessageData data, IPEndPoint sender)
        {
            // The global counters include an IP and UDP header allowance, while the per-session
            // counters below count only the UDP payload.
            var dataLengthWithHeader = data.Length + IP_UDP_HEADER_LENGTH;
            _bytesReceivedThisSecond += dataLengthWithHeader;
            TotalBytesReceived += dataLengthWithHeader;

            var mainStream = data.GetStream(false);
            var mainReader = data.GetReader(false);
            var crc = mainReader.ReadInt32();

            _crc.Initialize();
            var computed = _crc.ComputeCrc(mainStream.GetBuffer(), (int)mainStream.Position, (int)(mainStream.Length - mainStream.Position));
            // The CRC covers everything after the CRC field and is XORed with ApplicationID, so
            // messengers with different application IDs reject each other's packets.
            var computedWithID = (int)computed ^ ApplicationID;
            if (crc != computedWithID) { return; } // CRC invalid for this protocol version

            var senderSessionID = mainReader.ReadUInt32();
            var sipid = new SessionIPID(sender, senderSessionID);
            // Sessionless packets are dropped when the broadcaster is not receiving, so they
            // create no session state.
            if(sipid.SessionID == 0 && !_broadcaster.EnableReceiving) { return; }
            // Packets from a session that timed out are ignored so they cannot rebuild its state
            // before DEAD_SESSION_TIMEOUT passes.
            if (_deadSessions.ContainsKey(sipid)) { return; }
            // Any valid packet with a new session ID creates a session here; that is how the
            // accepting side first learns of a ConnectionRequest.
            var ss = GetSessionState(sipid);
            ss.BytesReceivedThisSecond += (int)mainStream.Length;
            ss.TotalBytesReceived += (int)mainStream.Length;
            ss.LastSentOrReceivedTime = ClockTime;

            var messageCount = mainReader.ReadUInt16();
            var lastID = default(MsgID);
            byte lastStream = 0;
            var lastPrevReliableID = default(MsgID);
            for (var i = 0; i < messageCount; i++)
            {
                var messageControl = mainReader.ReadByte();
                // The low five bits hold the message type; bit 7 means the ID is the previous one
                // plus one on the same stream, bit 6 means the PrevReliableID repeats the previous
                // message's, and bit 5 means it equals the previous message's ID.
                var type = (MessageType)(byte)(messageControl & 0b00011111);
                var idRepeated = ((messageControl & 0b10000000) != 0);
                var prevReliableIDRepeated = ((messageControl & 0b01000000) != 0);
                var prevReliableIDPrev = ((messageControl & 0b00100000) != 0);
                var id = idRepeated ? (lastID + 1) : MsgID.ReadFrom(mainReader);
                // When bit 7 is set the sender also left out the stream byte, because it sets that
                // bit only for consecutive IDs on the same stream.
                var streamIndex = idRepeated ? lastStream : mainReader.ReadByte();
                var ss2 = ss.GetStreamState(streamIndex);
                // Every reliable arrival is acked, duplicates included, because a duplicate means
                // the sender missed the earlier ack and will keep re-sending until it gets one.
                if (IsTypeReliable(type)) { ss2.OutgoingAcks.Add(id); }
                var prevReliableID = prevReliableIDRepeated ? lastPrevReliableID : ((prevReliableIDPrev) ? lastID : MsgID.ReadFrom(mainReader));
                var length = (int)mainReader.ReadVariableLengthUInt32();

                // Takes the next length bytes of the packet as this message's payload, leaving the
                // reader at the start of the next message.
                var messageData = MessageData.Alloc(mainStream, length);
                // Ordered messages at or below LastReceivedOrderedID were already handled and are
                // dropped; unordered messages skip that test. A duplicate ID already waiting in
                // the queue is not added twice.
                if (id > ss2.LastReceivedOrderedID || IsTypeUnordered(type))
                {
                    if (!ss2.IncomingUnprocessedQueue.ContainsKey(id))
                    {
                        var queuedMessage = QueuedMessage.Alloc(id, streamIndex, type, messageData, ClockTime, prevReliableID, Time.Zero);
                        ss2.IncomingUnprocessedQueue.Add(queuedMessage.ID, queuedMessage);
                    }
                }

                // Releases the local reference; a queued envelope holds its own, and a rejected
                // payload is freed here.
                messageData.Release();
                lastID = id;
                lastStream = streamIndex;
                lastPrevReliableID = prevReliableID;
            }
        }

        void ProcessReceivedMessages()
        {
            // Sessions and streams are snapshotted because handlers run during processing can add
            // streams (by sending) or remove sessions (by cancelling); the ContainsKey check skips
            // sessions removed earlier in this pass.
            using (var sessions = TempList<KeyValuePair<SessionIPID, SessionState>>.Alloc())
            {
                using (var streams = TempList<KeyValuePair<byte, SessionStreamState>>.Alloc())
                {
                    sessions.AddRange(_sessions);
                    foreach (var (sipid, ss) in sessions)
                    {
                        if (!_sessions.ContainsKey(sipid)) { continue; }
                        streams.AddRange(ss.Streams);
                        foreach (var (streamIndex, sss) in streams)
                        {
                            if (sss.IncomingUnprocessedQueue.Count > 0)
                            {
                                ProcessReceivedMessages(sipid, streamIndex, ss, sss);
                            }
                        }
                        streams.Clear();
                    }
                }
            }
        }

        /// <summary>
        /// Runs in two phases: first move messages from the unprocessed queue into the
        /// half-processed queue in ID order while ordering allows it, then dispatch from the
        /// half-processed queue, holding a reliable split message until all its fragments are
        /// present.
        /// </summary>
        void ProcessReceivedMessages(SessionIPID sipid, byte streamIndex, SessionState ss, SessionStreamState sss)
        {
            while (sss.IncomingUnprocessedQueue.Count > 0)
            {
                var qm = sss.IncomingUnprocessedQueue.First().Value;
                // An ordered message waits while the reliable message it names as PrevReliableID
                // is not yet handled. For example, with LastReceivedOrderedID 4, unreliable 6
                // carrying PrevReliableID 5 stops the loop until a resend of 5 arrives and is
                // processed.
                if (qm.PrevReliableID > sss.LastReceivedOrderedID && !IsTypeUnordered(qm.Type)) { break; } // First message that can't be acted on out of non-reliable order

                // Loss is counted only for real sessions and only when a message moves the highest
                // seen ID forward. With LastReceivedID 7 and an arrival of 10, two IDs count as
                // missed, even if one of them later arrives as a reliable re-send.
                if (sipid.SessionID != 0 && qm.ID > sss.LastReceivedID)
                {
                    if (!IsTypeReliable(qm.Type))
                    {
                        _unreliableMessagesReceivedThisSecond++;
                        _totalUnreliableMessagesReceived++;
                        ss.UnreliableMessagesReceivedThisSecond++;
                        ss.TotalUnreliableMessagesReceived++;
                    }
                    var missed = qm.ID - sss.LastReceivedID - 1;
                    _unreliableMessagesDroppedThisSecond += missed;
                    _totalUnreliableMessagesDropped += missed;
                    ss.UnreliableMessagesDroppedThisSecond += missed;
                    ss.TotalUnreliableMessagesDropped += missed;
                }

                if (!sss.IncomingUnprocessedQueue.Remove(qm.ID))
                {
                    // Builds a diagnostic listing every queued key before throwing, so the failure
                    // shows what the queue held.
                    var sb = new StringBuilder("Failed to remove message from unprocessed queue.\n");
                    sb.AppendLine("Message ID: " + qm.ID);
                    sb.AppendLine("Queued messages: " + sss.IncomingUnprocessedQueue.Count);
                    foreach(var key in sss.IncomingUnprocessedQueue.Keys)
                    {
                        sb.AppendLine("\t" + key);
                    }
                    throw new Exception(sb.ToString());
                }

                // Ordered messages advance the ordered marker to their ID. Unordered messages only
                // pull it up to 10000 behind the newest ID, for example ID 15000 moves a marker of
                // 0 to 5000, so on unordered-only streams it never falls the 32768 steps behind
                // that would flip the wrap-aware comparison.
                if (!IsTypeUnordered(qm.Type))
                {
                    sss.LastReceivedOrderedID = qm.ID;
                }
                else if (qm.ID - 10000 > sss.LastReceivedOrderedID)
                {
                    sss.LastReceivedOrderedID = qm.ID - 10000;
                }
                if (qm.ID > sss.LastReceivedID)
                {
                    sss.LastReceivedID = qm.ID;
                }

                sss.IncomingHalfProcessedQueue.Add(qm.ID, qm);
            }

            while (sss.IncomingHalfProcessedQueue.Count > 0)
            {
                var qm = sss.IncomingHalfProcessedQueue.First().Value;
                switch (qm.Type)
                {
                    case MessageType.ReliableSplitMessageHeader:
                    case MessageType.UnreliableSplitMessageHeader:
                    case MessageType.UnreliableUnorderedSplitMessageHeader:
                        {
                            // A split header's payload starts with the total piece count, header
                            // included, and the original message type; the rest is the first slice
                            // of data.
                            var br = qm.Data.GetReader(true);
                            var fragmentCount = br.ReadInt16();
                            var originalType = (MessageType)br.ReadByte();
                            // Each fragment type is the header type plus one, matching how
                            // SplitAndEnqueueMessage labels the pieces.
                            var fragmentType = (MessageType)((byte)qm.Type + 1);

                            // Fragments follow the header with consecutive IDs. For example, a
                            // header at 20 with a count of 3 needs 21 and 22 in the half-processed
                            // queue.
                            if (HasAllMessages(sss, qm.ID + 1, fragmentCount - 1, fragmentType))
                            {
                                var rebuiltQM = RebuildSplitMessage(sss, qm.Data, qm.ID, qm.StreamIndex, fragmentCount, originalType);
                                ProcessReceivedMessage(rebuiltQM, sipid, streamIndex, ss);
                                rebuiltQM.Release();
                                RemoveAllMessages(sss, qm.ID, fragmentCount);
                            }
                            else
                            {
                                // A reliable header stops this stream's dispatch until re-sends
                                // fill in the missing fragments. An unreliable header is dropped
                                // with whatever fragments are present, since missing unreliable
                                // pieces are not re-sent.
                                if (qm.Type == MessageType.ReliableSplitMessageHeader) { return; }
                                else { RemoveAllMessages(sss, qm.ID, fragmentCount); }
                            }
                            break;
                        }

                    case MessageType.ReliableSplitMessageFragment:
                        {
                            // A fragment at the front has no header ahead of it, because that
                            // header was handled or dropped, so it is discarded.
                            if (!sss.IncomingHalfProcessedQueue.Remove(qm.ID)) { throw new Exception("Internal Error: Failed to remove message from half-processed queue."); }
                            qm.Release();
                            break;
                        }

                    case MessageType.UnreliableSplitMessageFragment:
                    case MessageType.UnreliableUnorderedSplitMessageFragment:
                        {
                            if (!sss.IncomingHalfProcessedQueue.Remove(qm.ID)) { throw new Exception("Internal Error: Failed to remove message from half-processed queue."); }
                            qm.Release();
                            break;
                        }

                    default:
                        {
                            // Dispatch happens before removal, so a handler sees the message while
                            // it is still the first entry of the queue.
                            ProcessReceivedMessage(qm, sipid, streamIndex, ss);
                            if (!sss.IncomingHalfProcessedQueue.Remove(qm.ID)) { throw new Exception("Internal Error: Failed to remove message from half-processed queue."); }
                            qm.Release();
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// The loop uses wrap-aware MsgID comparison, so a run that crosses the wrap still works:
        /// start 65535 with a count of 2 checks 65535 and 0.
        /// </summary>
        static bool HasAllMessages(SessionStreamState sss, MsgID startID, int count, MessageType type)
        {
            for (var i = startID; i < startID + count; i++)
            {
                if (!sss.IncomingHalfProcessedQueue.TryGetValue(i, out _))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Tolerates gaps, so it can clear a partially received unreliable split message as well as
        /// a complete one.
        /// </summary>
        static void RemoveAllMessages(SessionStreamState sss, MsgID startID, int count)
        {
            for (var i = startID; i < startID + count; i++)
            {
                if (sss.IncomingHalfProcessedQueue.TryGetValue(i, out var qm))
                {
                    if (!sss.IncomingHalfProcessedQueue.Remove(qm.ID)) { throw new Exception("Internal Error: Failed to remove message from half-processed queue."); }
                    qm.Release();
                }
            }
        }

        /// <summary>
        /// Concatenates the header's data after its 3-byte prefix with each fragment's full
        /// payload, in ID order, into one message that takes the header's ID and the original type.
        /// The caller must first confirm that every fragment is present, since the indexer throws
        /// on a missing ID.
        /// </summary>
        QueuedMessage RebuildSplitMessage(SessionStreamState sss, MessageData headerData, MsgID headerID, byte streamIndex, int count, MessageType combinedType)
        {
            // Do not have to worry about Acks, OutgoingAcks will have the indexes of the fragments removed. Everything that got acked will eventually be acked again if needed.

            var headerStream = headerData.GetStream(false);
            var rebuiltData = MessageData.Alloc();
            var writeStream = rebuiltData.GetStream(true);
            // The header stream is read without resetting, so copying starts just after the count
            // and type already read by the caller.
            writeStream.Write(headerStream.GetBuffer(), (int)headerStream.Position, (int)(headerStream.Length - headerStream.Position));

            for (var i = headerID + 1; i < headerID + count; i++)
            {
                var fragment = sss.IncomingHalfProcessedQueue[i];
                var fragmentStream = fragment.Data.GetStream(true);
                writeStream.Write(fragmentStream.GetBuffer(), 0, (int)fragmentStream.Length);
            }

            var msg = QueuedMessage.Alloc(headerID, streamIndex, combinedType, rebuiltData, ClockTime, default, Time.Zero);
            rebuiltData.Release();
            return msg;
        }

        void ProcessReceivedMessage(QueuedMessage qm, SessionIPID sipid, byte streamIndex, SessionState ss)
        {
            switch (qm.Type)
            {
                case MessageType.ConnectionRequest: ProcessConnectionRequestMessage(qm, sipid, streamIndex, ss); break;
                case MessageType.ConnectionAccept: ProcessConnectionAcceptMessage(qm, sipid, streamIndex, ss); break;
                case MessageType.ConnectionDeny: ProcessConnectionDenyMessage(qm, sipid, streamIndex, ss); break;
                case MessageType.ConnectionClose: ProcessConnectionCloseMessage(qm, sipid, streamIndex, ss); break;
                case MessageType.ReliableUserMessage:
                case MessageType.UnreliableUserMessage:
                case MessageType.UnreliableUnorderedUserMessage: ProcessReceivedUserMessage(qm, sipid, streamIndex, ss); break;
                case MessageType.Ack: ProcessAckMessage(qm, ss); break;
                case MessageType.Ping: ProcessPingMessage(qm, sipid); break;
                case MessageType.PingReturn: ProcessPingReturnMessage(qm, ss); break;
                default: throw new NotSupportedException($"Message type '{qm.Type}' is not supported.");
            }
        }

        /// <summary>
        /// Handlers get Accept and Deny callbacks and must call one of them during the event; if
        /// neither is called, the request is denied once the event returns, and any later call
        /// throws.
        /// </summary>
        void ProcessConnectionRequestMessage(QueuedMessage qm, SessionIPID sipid, byte streamIndex, SessionState ss)
        {
            var acceptedOrDenied = false;
            // During shutdown the request is denied at once and no handler is asked.
            if (State == NetworkMessengerState.ShuttingDown)
            {
                // Deny connections during shutdown since accepted ones would be dropped and leave the remote end hanging.
                Deny(null);
                return;
            }

            var reader = qm.Data.GetReader(true);
            var messengerID = reader.ReadMessengerID();
            // A request from an ID or endpoint that is already connected is ignored without a
            // reply, which covers a request repeated after acceptance.
            if (_connectionsByID.ContainsKey(messengerID) || _connectionsByEP.ContainsKey(sipid.EndPoint))
            {
                return;
            }
            var rc = new InternalRemoteConnection(ss, messengerID, sipid, this);
            var tm = GetTransmitMode(qm.Type);
            Message message;
            // The handler receives only the user part of the request, the bytes after the sender's
            // MessengerID.
            using (var messageData = MessageData.Alloc(qm.Data, (int)reader.BaseStream.Position, (int)reader.BaseStream.Length - (int)reader.BaseStream.Position))
            {
                message = Message.Alloc(messageData, messengerID, sipid.EndPoint, null, tm, streamIndex);
            }

            ConnectionRequested?.Invoke(this, new ConnectionRequestedEventArgs(rc, message, Accept, Deny));
            message.Release();
            if (!acceptedOrDenied)
            {
                Deny(null);
            }

            void Accept(MessageData returnMessage)
            {
                if (acceptedOrDenied)
                {
                    throw new InvalidOperationException("The connection request has already been explicitly accepted or denied.");
                }
                acceptedOrDenied = true;

                using (var messageData = MessageData.Alloc())
                {
                    var writer = messageData.GetWriter(true);
                    // The acceptance payload mirrors the request: this messenger's UniqueID
                    // followed by the optional reply message.
                    writer.Write(UniqueID);
                    returnMessage?.WriteTo(writer, false);

                    EnqueueMessage(MessageType.ConnectionAccept, messageData, sipid, 0);
                }
                // The connection is registered before the opened events so handlers can already
                // find it by ID or endpoint.
                _connectionsByID.Add(messengerID, rc);
                _connectionsByEP.Add(sipid.EndPoint, rc);
                ss.Connection = rc;
                RemoteConnections.InvokeConnectionOpened(rc);
                InvokeConnectionOpened(rc);
            }

            void Deny(MessageData returnMessage)
            {
                if (acceptedOrDenied)
                {
                    throw new InvalidOperationException("The connection request has already been explicitly accepted or denied.");
                }
                acceptedOrDenied = true;

                // A null reply becomes an empty payload. A given reply is retained so the Release
                // below balances it either way and leaves the caller's reference untouched.
                if (returnMessage == null) { returnMessage = MessageData.Alloc(); }
                else { returnMessage.Retain(); }
                EnqueueMessage(MessageType.ConnectionDeny, returnMessage, sipid, 0);
                returnMessage.Release();
            }
        }

        void ProcessConnectionAcceptMessage(QueuedMessage qm, SessionIPID sipid, byte streamIndex, SessionState ss)
        {
            var reader = qm.Data.GetReader(true);
            var messengerID = reader.ReadMessengerID();
            // A repeated accept for a connection that already exists is ignored.
            if (_connectionsByID.ContainsKey(messengerID))
            {
                return;
            }
            // Only an accept on the exact session of a pending request counts; one for a cancelled
            // or unknown request is dropped.
            if (!_pendingConnections.TryFind(pc => pc.SessionIPID == sipid, out var pc2)) { return; }

            var rc = new InternalRemoteConnection(ss, messengerID, sipid, this);
            _connectionsByID.Add(messengerID, rc);
            _connectionsByEP.Add(sipid.EndPoint, rc);
            ss.Connection = rc;
            _pendingConnections.Remove(pc2);
            var tm = GetTransmitMode(qm.Type);
            Message message;
            using (var messageData = MessageData.Alloc(qm.Data, (int)reader.BaseStream.Position, (int)reader.BaseStream.Length - (int)reader.BaseStream.Position))
            {
                message = Message.Alloc(messageData, messengerID, sipid.EndPoint, null, tm, streamIndex);
            }
            ConnectionAccepted?.Invoke(this, new ConnectionAcceptedEventArgs(rc, message));
            RemoteConnections.InvokeConnectionOpened(rc);
            InvokeConnectionOpened(rc);
            // The task completes after the events, so awaiting code runs with the connection
            // already registered.
            pc2.CompletionSource.SetResult(ConnectionResult.CreateAccepted(rc, message));
            message.Release();
        }

        void ProcessConnectionDenyMessage(QueuedMessage qm, SessionIPID sipid, byte streamIndex, SessionState ss)
        {
            // A deny is ignored once the session has a connection, so a late deny cannot undo an
            // accepted connection.
            if (ss.Connection != null) { return; }
            if (!_pendingConnections.TryFind(pc => pc.SessionIPID == sipid, out var pc2)) { return; }

            _pendingConnections.Remove(pc2);
            var tm = GetTransmitMode(qm.Type);
            var message = Message.Alloc(qm.Data, null, sipid.EndPoint, null, tm, streamIndex);
            ConnectionDenied?.Invoke(this, new ConnectionDeniedEventArgs(sipid.EndPoint, message));
            pc2.CompletionSource.SetResult(ConnectionResult.CreateDenied(message));
            message.Release();
        }

        static void ProcessConnectionCloseMessage(QueuedMessage qm, SessionIPID sipid, byte streamIndex, SessionState ss)
        {
            // A close for a session that has no connection, such as one already closed locally,
            // does nothing.
            if (ss.Connection != null)
            {
                var tm = GetTransmitMode(qm.Type);
                var message = Message.Alloc(qm.Data, ss.Connection.TargetID, sipid.EndPoint, null, tm, streamIndex);
                ss.Connection.OnClosed(message, DisconnectionCause.DeliberateRemote, ss);
                message.Release();
            }
        }

        void ProcessReceivedUserMessage(QueuedMessage qm, SessionIPID sipid, byte streamIndex, SessionState ss)
        {
            // Session ID 0 traffic goes to the broadcaster; user messages on a real session with
            // no connection are dropped.
            if(sipid.SessionID == 0)
            {
                _broadcaster.ReceiveMessage(qm.Data, sipid.EndPoint);
            }
            else if (ss.Connection != null)
            {
                var tm = GetTransmitMode(qm.Type);

                ss.Connection.ReceiveMessage(qm.Data, tm, streamIndex);
            }
        }

        /// <summary>
        /// The ack payload is the first ID, a count of additional IDs and the acked stream. It
        /// removes and releases queued outgoing messages on that stream in the inclusive range, for
        /// example first 40 and count 2 clears 40, 41 and 42.
        /// </summary>
        static void ProcessAckMessage(QueuedMessage qm, SessionState ss)
        {
            var reader = qm.Data.GetReader(false);
            var firstID = MsgID.ReadFrom(reader);
            var count = reader.ReadByte();
            var streamIndex = reader.ReadByte();
            var lastID = firstID + count;
            ss.OutgoingQueue.RemoveAll(qm2 =>
            {
                if (qm2.StreamIndex == streamIndex && qm2.ID >= firstID && qm2.ID <= lastID)
                {
                    qm2.Release();
                    return true;
                }
                return false;
            });
        }

        void ProcessPingMessage(QueuedMessage qm, SessionIPID sessionIPID)
        {
            // The ping carries the sender's clock time, which is echoed back untouched on the same
            // session.
            var reader = qm.Data.GetReader(true);
            var time = (Time)reader.ReadDouble();
            EnqueuePingReturn(time, sessionIPID);
        }

        void ProcessPingReturnMessage(QueuedMessage qm, SessionState ss)
        {
            var reader = qm.Data.GetReader(true);
            var time = (Time)reader.ReadDouble();
            // Elapsed is measured against this messenger's own clock, since the echoed time is the
            // value it wrote.
            var elapsed = ClockTime - time;
            ss.Connection?.ReceivePingReturn(elapsed);
            // A match means this return answers a standalone Ping call, whose task is completed
            // with the round trip.
            if (ss.AwaitingStandalonePingReturns.TryGetValue(time, out var tcs))
            {
                tcs.SetResult(elapsed);
                ss.AwaitingStandalonePingReturns.Remove(time);
            }
        }

        /// <summary>
        /// A session counts as unresponsive when a blocked incoming message, an unanswered
        /// standalone ping or the oldest outgoing message is older than SESSION_TIMEOUT, or when
        /// nothing was sent or received for that long. Sessions are collected first because
        /// handling them removes entries from _sessions.
        /// </summary>
        void ProcessUnresponsiveSessions()
        {
            using (var unresponsive = TempList<(SessionIPID, SessionState)>.Alloc())
            {
                foreach (var (sipid, ss) in _sessions)
                {
                    var isUnresponsive = false;

                    foreach (var sss in ss.Streams.Values)
                    {
                        if (sss.IncomingUnprocessedQueue.Count > 0)
                        {
                            if (sss.IncomingUnprocessedQueue.First().Value.TimeEnqueued < (ClockTime - SESSION_TIMEOUT)) { isUnresponsive = true; }
                        }
                    }

                    foreach (var t in ss.AwaitingStandalonePingReturns.Keys)
                    {
                        if (t < (ClockTime - SESSION_TIMEOUT)) { isUnresponsive = true; }
                    }

                    if (ss.OutgoingQueue.Count > 0 && ss.OutgoingQueue.First.Value.TimeEnqueued < (ClockTime - SESSION_TIMEOUT)) { isUnresponsive = true; }
                    if (ss.LastSentOrReceivedTime < (ClockTime - SESSION_TIMEOUT)) { isUnresponsive = true; }

                    if (isUnresponsive) { unresponsive.Add((sipid, ss)); }
                }

                if (unresponsive != null)
                {
                    foreach (var (sipid, ss) in unresponsive)
                    {
                        ProcessUnresponsiveSession(sipid, ss);
                    }
                }
            }
        }

        /// <summary>
        /// Releases every queued incoming and outgoing envelope, drops the session, then reports
        /// the outcome: an open connection closes as NotResponding, a pending request completes as
        /// timed out, and standalone pings complete with null.
        /// </summary>
        void ProcessUnresponsiveSession(SessionIPID sipid, SessionState ss)
        {
            foreach (var sss in ss.Streams.Values)
            {
                foreach (var qm in sss.IncomingUnprocessedQueue.Values)
                {
                    qm.Release();
                }
                sss.IncomingUnprocessedQueue.Clear();
            }
            ss.Streams.Clear();
            foreach (var qm in ss.OutgoingQueue)
            {
                qm.Release();
            }
            ss.OutgoingQueue.Clear();
            _sessions.Remove(sipid);
            // Only real sessions are remembered as dead; broadcaster traffic on session 0 may
            // restart at once.
            if (sipid.SessionID != 0)
            {
                _deadSessions.Add(sipid, ClockTime);
            }

            if (ss.Connection != null)
            {
                ss.Connection.OnClosed(null, DisconnectionCause.NotResponding, ss);
            }
            else
            {
                if (_pendingConnections.TryFind(pc => pc.SessionIPID == sipid, out var pc2))
                {
                    _pendingConnections.Remove(pc2);
                    ConnectionRequestTimedOut?.Invoke(this, new EndPointEventArgs(sipid.EndPoint));
                    pc2.CompletionSource.SetResult(ConnectionResult.CreateTimedOut());
                }
            }

            foreach (var tcs in ss.AwaitingStandalonePingReturns.Values)
            {
                tcs.SetResult(null);
            }
            ss.AwaitingStandalonePingReturns.Clear();
        }

        /// <summary>
        /// Collects first and removes afterwards, since a dictionary cannot be changed while it is
        /// enumerated.
        /// </summary>
        void ForgetDeadSessions()
        {
            using (var forget = TempList<SessionIPID>.Alloc())
            {
                foreach (var (sipid, time) in _deadSessions)
                {
                    if (ClockTime > (time + DEAD_SESSION_TIMEOUT))
                    {
                        forget.Add(sipid);
                    }
                }

                foreach (var sipid in forget)
                {
                    _deadSessions.Remove(sipid);
                }
            }
        }

        /// <summary>
        /// Creating on demand means any send or receive for a new session key starts tracking it,
        /// with its activity clock set to now.
        /// </summary>
        SessionState GetSessionState(SessionIPID sessionIPID)
        {
            if (_sessions.TryGetValue(sessionIPID, out SessionState sessionState))
            {
                return sessionState;
            }
            else
            {
                sessionState = new SessionState(ClockTime);
                _sessions.Add(sessionIPID, sessionState);
                return sessionState;
            }
        }
        #endregion

        #region Message Sending
        /// <summary>
        /// A null payload becomes an empty message. Otherwise the payload is retained and released
        /// around the work, so the caller keeps its own reference. Payloads over the size limit are
        /// split into several messages.
        /// </summary>
        void EnqueueMessage(MessageType type, MessageData data, SessionIPID sessionIPID, byte streamIndex)
        {
            if (data == null)
            {
                data = MessageData.Alloc();
            }
            else
            {
                data.Retain();
            }

            var maxLength = GetMaxMessageLength();
            if (data.Length > maxLength)
            {
                SplitAndEnqueueMessage(type, data, sessionIPID, streamIndex, maxLength);
                data.Release();
                return;
            }

            var ss = GetSessionState(sessionIPID);
            var sss = ss.GetStreamState(streamIndex);
            // The post-increment hands out the current ID and advances the counter, wrapping at
            // 65536.
            var id = sss.NextOutgoingMessageID++;
            // The new message carries the LastSentReliableID from before this call, so a reliable
            // message names the previous reliable message, not itself.
            ss.OutgoingQueue.AddLast(QueuedMessage.Alloc(id, streamIndex, type, data, ClockTime, sss.LastSentReliableID, Time.Zero));
            if (IsTypeReliable(type))
            {
                sss.LastSentReliableID = id;
            }
            else if(id - sss.LastSentReliableID > 10000)
            {
                sss.LastSentReliableID = id - 10000;
            }

            data.Release();
        }

        /// <summary>
        /// The header piece holds a 2-byte count and 1-byte type, so it carries maxLength - 3 bytes
        /// of data and each later fragment carries maxLength. For example, 2500 bytes with
        /// maxLength 1000 become 997, 1000 and 503, three pieces in total. All pieces are queued
        /// back to back on one stream, giving them the consecutive IDs the receiver expects.
        /// </summary>
        void SplitAndEnqueueMessage(MessageType type, MessageData data, SessionIPID sessionIPID, byte streamIndex, int maxLength)
        {
            var mainStream = data.GetStream(false);
            var remainingMsgLength = (int)mainStream.Length;
            if (remainingMsgLength <= maxLength)
            {
                EnqueueMessage(type, data, sessionIPID, streamIndex);
                return;
            }

            var totalLength = remainingMsgLength;
            short fragCount = 0;
            while (totalLength > 0)
            {
                if (fragCount == 0)
                {
                    totalLength -= (maxLength - 3);
                }
                else
                {
                    totalLength -= maxLength;
                }

                fragCount++;
            }

            var readIndex = 0;
            for (short i = 0; i < fragCount; i++)
            {
                if (i == 0)
                {
                    var messageData = MessageData.Alloc();
                    var messageWriter = messageData.GetWriter(true);
                    messageWriter.Write(fragCount);
                    messageWriter.Write((byte)type);
                    var dataLength = Mathx.Min(remainingMsgLength, maxLength - 3);
                    messageWriter.Write(mainStream.GetBuffer(), readIndex, dataLength);
                    readIndex += dataLength;
                    remainingMsgLength -= dataLength;

                    // The header type follows the original mode: reliable, unreliable unordered or
                    // unreliable ordered.
                    var fragType =
                        (IsTypeReliable(type)) ? MessageType.ReliableSplitMessageHeader :
                        (IsTypeUnordered(type)) ? MessageType.UnreliableUnorderedSplitMessageHeader :
                        MessageType.UnreliableSplitMessageHeader;
                    EnqueueMessage(fragType, messageData, sessionIPID, streamIndex);

                    messageData.Release();
                }
                else
                {
                    var dataLength = Mathx.Min(remainingMsgLength, maxLength);
                    var messageData = MessageData.Alloc();
                    var stream = messageData.GetStream(true);
                    stream.Write(mainStream.GetBuffer(), readIndex, dataLength);

                    var fragType =
                        (IsTypeReliable(type)) ? MessageType.ReliableSplitMessageFragment :
                        (IsTypeUnordered(type)) ? MessageType.UnreliableUnorderedSplitMessageFragment :
                        MessageType.UnreliableSplitMessageFragment;
                    EnqueueMessage(fragType, messageData, sessionIPID, streamIndex);

                    messageData.Release();

                    readIndex += dataLength;
                    remainingMsgLength -= dataLength;
                }
            }
        }

        void EnqueueOutgoingAcks()
        {
            foreach (var (sipid, ss) in _sessions)
            {
                // Creating stream 255 up front also means EnqueueAck's own GetStreamState(255)
                // does not add to ss.Streams while the loop below enumerates it.
                ss.GetStreamState(255); // Stream 255 is special for ACKs, so make sure it always exists on every node.
                foreach(var (streamIndex, sss) in ss.Streams)
                {
                    EnqueueOutgoingAcks(sss, streamIndex, sipid);
                }
            }
        }

        /// <summary>
        /// Drains the sorted IDs into runs of consecutive values, up to 256 per ack (the first plus
        /// 255 more). For example, {3, 4, 5, 9} becomes acks (3, 2) and (9, 0).
        /// </summary>
        void EnqueueOutgoingAcks(SessionStreamState sss, byte streamIndex, SessionIPID sessionIPID)
        {
            while (sss.OutgoingAcks.Count > 0)
            {
                var first = sss.OutgoingAcks.Min;
                if (!sss.OutgoingAcks.Remove(first)) { throw new Exception("Internal error: Failed to remove outgoing ack."); }

                byte additional = 0;
                while (sss.OutgoingAcks.Count > 0 && additional < 255)
                {
                    var next = sss.OutgoingAcks.Min;
                    if (next == first + additional + 1)
                    {
                        additional++;
                        if (!sss.OutgoingAcks.Remove(next)) { throw new Exception("Internal error: Failed to remove outgoing ack."); }
                    }
                    else
                    {
                        break;
                    }
                }

                EnqueueAck(first, additional, streamIndex, sessionIPID);
            }
        }

        void EnqueueAck(MsgID firstID, byte additionalIDs, byte streamIndex, SessionIPID sessionIPID)
        {
            // Payload layout is the first ID, the count of extra IDs and the stream being acked,
            // which ProcessAckMessage reads in the same order.
            var data = MessageData.Alloc();
            var writer = data.GetWriter(true);
            firstID.WriteTo(writer);
            writer.Write(additionalIDs);
            writer.Write(streamIndex);
            EnqueueMessage(MessageType.Ack, data, sessionIPID, 255); // Messages on channel 255 are special and used for acks.
            data.Release();
        }

        void EnqueuePings()
        {
            foreach (var rc in _connectionsByID.Values)
            {
                // Each connection keeps its own send time, so pings are spread per connection
                // rather than sent to all at once.
                if (ClockTime >= rc.LastPingSentTime + PING_INTERVAL)
                {
                    EnqueuePing(rc.SessionIPID);
                    rc.LastPingSentTime = ClockTime;
                }
            }
        }

        Time EnqueuePing(SessionIPID sessionIPID)
        {
            var data = MessageData.Alloc();
            var writer = data.GetWriter(true);
            writer.Write((double)ClockTime);
            EnqueueMessage(MessageType.Ping, data, sessionIPID, 254); // Messages on channel 254 are special and used for pings.
            data.Release();
            // Returns the same ClockTime that was written, which Ping uses as the lookup key for
            // the returning echo.
            return ClockTime;
        }

        void EnqueuePingReturn(Time time, SessionIPID sessionIPID)
        {
            var data = MessageData.Alloc();
            var writer = data.GetWriter(true);
            writer.Write((double)time);
            EnqueueMessage(MessageType.PingReturn, data, sessionIPID, 254); // Messages on channel 254 are special and used for pings.
            data.Release();
        }

        void SendPackets()
        {
            foreach (var (sipid, ss) in _sessions)
            {
                // Each SendPacket call fills one packet and returns the next sendable node, so
                // this loop stops once nothing in the queue is due.
                var qmNode = GetSendableMessage(ss.OutgoingQueue.First);
                while (qmNode != null)
                {
                    qmNode = SendPacket(sipid, ss, qmNode);
                }
            }
        }

        /// <summary>
        /// Works in two passes: first count how many due messages fit in the packet, then write a
        /// header with a placeholder CRC and those messages with their compression bits. Finally it
        /// computes the CRC over everything after the CRC field, XORs it with ApplicationID and
        /// writes it over the placeholder.
        /// </summary>
        LinkedListNode<QueuedMessage> SendPacket(SessionIPID sessionIPID, SessionState ss, LinkedListNode<QueuedMessage> firstMessage)
        {
            var mainData = MessageData.Alloc();
            var mainStream = mainData.GetStream(true);
            var mainWriter = mainData.GetWriter(false);

            // The 10 bytes reserved are the CRC, session ID and message count written below.
            var remainingLengthInPacket = _socket.MaxPacketSize - 10;
            ushort messageCount = 0;

            LinkedListNode<QueuedMessage> lastQM = null;
            var qmNode = firstMessage;
            while (qmNode != null)
            {
                var qm = qmNode.Value;
                // The size estimate must follow the same compression rules as the write pass, or
                // the packet could hold more or less than was counted.
                var messageLength = qm.Data.Length + GetOverheadForMessage(qm, lastQM?.Value);

                if (messageLength > remainingLengthInPacket)
                {
                    break;
                }
                else
                {
                    messageCount++;
                    remainingLengthInPacket -= messageLength;
                    lastQM = qmNode;
                }
                qmNode = GetSendableMessage(qmNode.Next);
            }

            mainWriter.Write(0u);
            var crcBegin = mainStream.Position;
            mainWriter.Write(sessionIPID.SessionID);
            mainWriter.Write(messageCount);

            var lastID = default(MsgID);
            byte lastStream = 0;
            var lastPrevReliableID = default(MsgID);
            var idRepeatedMask = 0b10000000;
            var prevReliableIDRepeatedMask = 0b01000000;
            var prevReliableIDPrevMask = 0b00100000;
            var c = 0;
            qmNode = firstMessage;
            while (c < messageCount && qmNode != null)
            {
                var qm = qmNode.Value;
                var msgStream = qm.Data.GetStream(true);
                // A field is compressed only when the previous message in the same packet was on
                // the same stream, since the receiver rebuilds it from that previous message.
                var idRepeatedBits = (c > 0 && qm.ID == (lastID + 1) && qm.StreamIndex == lastStream);
                var prevReliableIDRepeatedBits = (c > 0 && qm.PrevReliableID == lastPrevReliableID && qm.StreamIndex == lastStream);
                var prevReliableIDPrevBits = (c > 0 && qm.PrevReliableID == lastID && qm.StreamIndex == lastStream);

                byte typeByte = (byte)qm.Type;
                if (idRepeatedBits) { typeByte |= (byte)idRepeatedMask; }
                if (prevReliableIDRepeatedBits) { typeByte |= (byte)prevReliableIDRepeatedMask; }
                if (prevReliableIDPrevBits) { typeByte |= (byte)prevReliableIDPrevMask; }
                mainWriter.Write(typeByte);

                if (!idRepeatedBits)
                {
                    qm.ID.WriteTo(mainWriter);
                    mainWriter.Write(qm.StreamIndex);
                }
                if (!prevReliableIDRepeatedBits && !prevReliableIDPrevBits)
                {
                    qm.PrevReliableID.WriteTo(mainWriter);
                }

                mainWriter.WriteVariableLength((uint)msgStream.Length);
                mainWriter.Write(msgStream.GetBuffer(), 0, (int)msgStream.Length);

                lastID = qm.ID;
                lastStream = qm.StreamIndex;
                lastPrevReliableID = qm.PrevReliableID;

                // Unreliable messages need only be sent once. So once they are sent, they are removed from the queue.
                if (!IsTypeReliable(qm.Type))
                {
                    var backup = qmNode;
                    qmNode = GetSendableMessage(qmNode.Next);
                    ss.OutgoingQueue.Remove(backup);
                    backup.Value.Release();
                }
                // Reliable messages need to be resent until we receive an acknowledgement from the remote node.
                else
                {
                    // Without a connection there is no latency, so the longest resend delay is
                    // used.
                    var latency = ss.Connection?.Latency ?? Time.NaN;
                    var lossRate = 1.0f - (ss.Connection?.CurrentUnreliableMessageLossRate ?? 0.0f);
                    // The delay is latency times ResendDelayLatencyFraction times the delivery
                    // rate (one minus the loss rate), clamped to the min and max settings, so
                    // higher loss shortens the wait before a resend.
                    var resendDelay = Time.IsNaN(latency) ? ResendDelayMax : (Time)Mathx.Clamp((float)latency * (float)ResendDelayLatencyFraction * lossRate, (float)ResendDelayMin, (float)ResendDelayMax);
                    qmNode.Value.DontSendUntil = ClockTime + resendDelay;
                    qmNode = GetSendableMessage(qmNode.Next);
                }
                c++;
            }
            
            _crc.Initialize();
            var crc = _crc.ComputeCrc(mainStream.GetBuffer(), (int)crcBegin, (int)(mainStream.Length - crcBegin));
            var crcWithID = (int)crc ^ ApplicationID;
            mainStream.Position = 0;
            mainWriter.Write(crcWithID);
            // Per-session counters take the UDP payload length; SendRawPacket adds the header
            // allowance to the global counters.
            ss.BytesSentThisSecond += (int)mainStream.Length;
            ss.TotalBytesSent += (int)mainStream.Length;
            ss.LastSentOrReceivedTime = ClockTime;

            SendRawPacket(mainData, sessionIPID.EndPoint);
            mainData.Release();
            // The node where the next packet should start, or null when none is due.
            return qmNode;
        }

        LinkedListNode<QueuedMessage> GetSendableMessage(LinkedListNode<QueuedMessage> lln)
        {
            // Skips messages whose resend time has not arrived; new messages have DontSendUntil of
            // zero and are due at once.
            while(lln != null && lln.Value.DontSendUntil > ClockTime)
            {
                lln = lln.Next;
            }

            return lln;
        }

        static int GetOverheadForMessage(QueuedMessage qm, QueuedMessage prevQM)
        {
            // One type byte, plus 3 bytes for ID and stream unless the message directly follows
            // the previous one on the same stream, plus 2 bytes for PrevReliableID unless it can
            // be derived, plus the variable-length size field.
            int length = 1/*message type*/;
            if (prevQM == null || qm.ID != prevQM.ID + 1 || qm.StreamIndex != prevQM.StreamIndex)
            {
                length += 3; // {MsgID, StreamIndex}
            }
            if(prevQM == null || ((qm.PrevReliableID != prevQM.PrevReliableID && qm.PrevReliableID != prevQM.ID) || qm.StreamIndex != prevQM.StreamIndex))
            {
                length += 2; // {MsgID}
            }
            length += ((uint)qm.Data.Length).GetVariableLengthBytes();
            return length;
        }

        void SendRawPacket(MessageData data, IPEndPoint dest)
        {
            var stream = data.GetStream(true);
            var lengthWithoutHeader = (int)stream.Length;
            var lengthWithHeader = lengthWithoutHeader + IP_UDP_HEADER_LENGTH;
            _bytesSentThisSecond += lengthWithHeader;
            TotalBytesSent += lengthWithHeader;
            // Send failures are swallowed; reliable messages stay queued and go out again once
            // their resend delay passes.
            try
            {
                _socket.SendPacket(data, dest);
            }
            catch
            {
            }
        }
        #endregion

        #region Helpers
        /// <summary>
        /// Handshake, reliable user, reliable split and ping types are reliable; acks and all
        /// unreliable types fall to false and are sent once.
        /// </summary>
        static bool IsTypeReliable(MessageType type)
        {
            switch(type)
            {
                case MessageType.ConnectionRequest: return true;
                case MessageType.ConnectionAccept: return true;
                case MessageType.ConnectionDeny: return true;
                case MessageType.ConnectionClose: return true;
                case MessageType.ReliableUserMessage: return true;
                case MessageType.ReliableSplitMessageHeader: return true;
                case MessageType.ReliableSplitMessageFragment: return true;
                case MessageType.Ping: return true;
                case MessageType.PingReturn: return true;
                default: return false;
            }
        }

        static bool IsTypeUnordered(MessageType type)
        {
            // Casting the difference to uint turns types below the unordered split header into
            // huge values, so only that header and the two enum values after it pass the test.
            return ((type == MessageType.UnreliableUnorderedUserMessage) || ((uint)(((byte)type) - ((byte)MessageType.UnreliableUnorderedSplitMessageHeader)) <= 2));
        }

        static TransmitMode GetTransmitMode(MessageType type)
        {
            if (IsTypeReliable(type)) { return TransmitMode.Reliable; }
            else if(IsTypeUnordered(type)) { return TransmitMode.UnreliableUnordered; }
            else { return TransmitMode.Unreliable; }
        }

        int GetMaxMessageLength()
        {
            // Reserves 10 bytes for the packet header and 10 for one message's framing, so any
            // single message no longer than this fits alone in a packet.
            return (_socket.MaxPacketSize - 10/*packet header*/ - 10/*max message overhead*/);
        }
        #endregion
    }
}
