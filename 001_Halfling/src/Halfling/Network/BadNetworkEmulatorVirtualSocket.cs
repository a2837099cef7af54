/*
 * Wraps an IVirtualSocket and simulates a poor network in both directions: each outgoing or
 * incoming packet may be dropped, have one random byte overwritten, be held back by a random
 * delay, and be repeated. Undelayed packets pass straight through on the calling thread or the
 * inner socket's callback thread. Delayed packets are retained and put into a MinQueue ordered by
 * due time. A worker thread started in the constructor drains that queue against a HighResClock,
 * sleeping 1 ms between passes, until Close sets _closed. Both queues are locked wherever they are
 * touched.
 */
using Halfling.Collections;
using Halfling.Random;
using Halfling.Timing;

using System;
using System.Net;
using System.Threading;

namespace Halfling.Network
{
    public partial class BadNetworkEmulatorVirtualSocket
    {
        /// <summary>
        /// Raised for each received packet that is not dropped: on the inner socket's callback
        /// thread when undelayed, on the worker thread when delayed.
        /// </summary>
        public event PacketReceiveHandler PacketReceivedAsync;

        /// <summary>
        /// Probability in [0,1] that a sent packet is dropped; at 0 the random draw is skipped
        /// entirely.
        /// </summary>
        public float SentPacketLoss
        {
            get { return p_sentPacketLoss; }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException("value");
                p_sentPacketLoss = value;
            }
        }
        public float ReceivedPacketLoss
        {
            get { return p_receivedPacketLoss; }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException("value");
                p_receivedPacketLoss = value;
            }
        }
        /// <summary>
        /// Delay bounds must be non-negative with Min &lt;= Max; a range from zero to zero disables
        /// queuing.
        /// </summary>
        public Range<Time> SentPacketDelay
        {
            get { return p_sentPacketDelay; }
            set
            {
                if (value.Min < 0 || value.Max < 0 || value.Min > value.Max)
                    throw new ArgumentOutOfRangeException("value");
                p_sentPacketDelay = value;
            }
        }
        public Range<Time> ReceivedPacketDelay
        {
            get { return p_receivedPacketDelay; }
            set
            {
                if (value.Min < 0 || value.Max < 0 || value.Min > value.Max)
                    throw new ArgumentOutOfRangeException("value");
                p_receivedPacketDelay = value;
            }
        }
        public float SentPacketCorruption
        {
            get { return p_sentPacketCorruption; }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException("value");
                p_sentPacketCorruption = value;
            }
        }
        public float ReceivedPacketCorruption
        {
            get { return p_receivedPacketCorruption; }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException("value");
                p_receivedPacketCorruption = value;
            }
        }

        /// <summary>
        /// Probability of each further copy. After every send another draw decides whether to
        /// repeat, so 0.5 gives 1 send half the time and 2 sends a quarter of the time, averaging
        /// 2.
        /// </summary>
        public float SentPacketDuplication
        {
            get { return p_sentPacketDuplication; }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException("value");
                p_sentPacketDuplication = value;
            }
        }

        public float ReceivedPacketDuplication
        {
            get { return p_receivedPacketDuplication; }
            set
            {
                if (value < 0 || value > 1)
                    throw new ArgumentOutOfRangeException("value");
                p_receivedPacketDuplication = value;
            }
        }

        public int MaxPacketSize
        {
            get { return _socket.MaxPacketSize; }
        }

        /// <summary>
        /// Creates the clock, random source and both queues, starts the worker thread, then
        /// subscribes to the inner socket's receive event. ownsSocket decides whether Close also
        /// closes the inner socket.
        /// </summary>
        public BadNetworkEmulatorVirtualSocket(IVirtualSocket socket, bool ownsSocket = true)
        {
            _clock = new HighResClock();
            _rand = new FastRand();
            _receiveQueue = new MinQueue<QueuedMessage>();
            _sendQueue = new MinQueue<QueuedMessage>();
            if (socket == null)
                throw new ArgumentNullException("socket");
            _socket = socket;
            _ownsSocket = ownsSocket;
            var thr = new Thread(QueueProcessThread);
            thr.Start();
            socket.PacketReceivedAsync += OnPacketReceivedAsync;
        }

        /// <summary>
        /// A second Close throws ObjectDisposedException. Setting _closed lets the worker thread
        /// leave its loop after the current pass and makes later receive callbacks return early.
        /// </summary>
        public void Close()
        {
            if (_closed)
                throw new ObjectDisposedException("BadNetworkEmulatorVirtualSocket");
            _closed = true;
            _socket.PacketReceivedAsync -= OnPacketReceivedAsync;
            if (_ownsSocket)
                _socket.Close();
        }

        /// <summary>
        /// Applies the send-side effects in this order: loss, corruption, delay, duplication.
        /// Duplicates reuse the same data and the same delay, so delayed copies become due at about
        /// the same moment.
        /// </summary>
        public void SendPacket(MessageData data, IPEndPoint destination)
        {
            if (data == null)
                throw new ArgumentNullException("data");
            if (destination == null)
                throw new ArgumentNullException("destination");
            if (_closed)
                throw new ObjectDisposedException("BadNetworkEmulatorVirtualSocket");
            if (SentPacketLoss > 0 && _rand.Single() <= SentPacketLoss)
                return; //dropped
            MessageData corruptedData = null;
            // Corruption writes into the MessageData allocated from data and sends that instead.
            // One byte at a random index of its buffer is set to a random value, which may equal
            // the old one.
            if (SentPacketCorruption > 0 && _rand.Single() <= SentPacketCorruption)
            {
                corruptedData = MessageData.Alloc(data);
                var buff = corruptedData.GetStream(true).GetBuffer();
                buff[_rand.Int32(0, buff.Length - 1)] = _rand.UInt8();
                data = corruptedData;
            }
            Time delay;
            if (SentPacketDelay.Min != 0 || SentPacketDelay.Max != 0)
                delay = _rand.Time(SentPacketDelay);
            else
                delay = Time.Zero;

            bool dupe;
            do
            {
                // Each queued copy takes its own Retain, which the worker thread releases after
                // sending it.
                if (delay > Time.Zero)
                {
                    data.Retain();
                    lock (_sendQueue)
                    {
                        _sendQueue.Enqueue(new QueuedMessage(data, _clock.Time + delay, destination));
                    }
                }
                else
                {
                    _socket.SendPacket(data, destination);
                }
                dupe = SentPacketDuplication > 0 && _rand.Single() <= SentPacketDuplication;
            } while (dupe);
            // Releases this method's reference to the corrupted buffer; queued copies still hold
            // their own retains.
            corruptedData?.Release();
        }

        #region Private Members

        private partial struct QueuedMessage : IComparable<QueuedMessage>
        {
            public QueuedMessage(MessageData data, Time time, IPEndPoint endPoint)
            {
                Data = data;
                Time = time;
                EndPoint = endPoint;
            }

            /// <summary>
            /// Ordering by due time makes the MinQueue return the earliest-due message first.
            /// </summary>
            public int CompareTo(QueuedMessage other)
            {
                return Time.CompareTo(other.Time);
            }
        }

        /// <summary>
        /// Each pass polls the clock once, sends every due outgoing message, raises the event for
        /// every due incoming one, then sleeps 1 ms.
        /// </summary>
        private void QueueProcessThread()
        {
            while (!_closed)
            {
                _clock.Poll();
                while (true)
                {
                    if (!TryDequeue(_sendQueue, out var qm))
                        break;
                    // Sending happens outside the queue lock, so SendPacket and receive callbacks
                    // can keep enqueuing in the meantime.
                    _socket.SendPacket(qm.Data, qm.EndPoint);
                    qm.Data.Release();
                }
                while (true)
                {
                    if (!TryDequeue(_receiveQueue, out var qm))
                        break;
                    PacketReceivedAsync?.Invoke(qm.Data, qm.EndPoint);
                    qm.Data.Release();
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Dequeues only when the earliest message is due. Because the queue is ordered, a head
        /// that is not yet due means nothing behind it is due either.
        /// </summary>
        private bool TryDequeue(MinQueue<QueuedMessage> queue, out QueuedMessage qm)
        {
            lock (queue)
            {
                if (queue.Count > 0 && queue.Peek().Time <= _clock.Time)
                {
                    qm = queue.Dequeue();
                    return true;
                }
            }
            qm = default(QueuedMessage);
            return false;
        }

        /// <summary>
        /// Mirrors SendPacket for incoming packets, but returns quietly after Close instead of
        /// throwing.
        /// </summary>
        private void OnPacketReceivedAsync(MessageData data, IPEndPoint sender)
        {
            if (_closed)
                return;
            if (ReceivedPacketLoss > 0 && _rand.Single() <= ReceivedPacketLoss)
                return; //dropped
            MessageData corruptedData = null;
            if (ReceivedPacketCorruption > 0 && _rand.Single() <= ReceivedPacketCorruption)
            {
                corruptedData = MessageData.Alloc(data);
                var buff = corruptedData.GetStream(true).GetBuffer();
                buff[_rand.Int32(0, buff.Length - 1)] = _rand.UInt8();
                data = corruptedData;
            }
            Time delay;
            if (ReceivedPacketDelay.Min != 0 || ReceivedPacketDelay.Max != 0)
                delay = _rand.Time(ReceivedPacketDelay);
            else
                delay = Time.Zero;

            bool dupe;
            do
            {
                if (delay > Time.Zero)
                {
                    data.Retain();
                    lock (_receiveQueue)
                    {
                        _receiveQueue.Enqueue(new QueuedMessage(data, _clock.Time + delay, sender));
                    }
                }
                else
                {
                    // Undelayed packets reach subscribers synchronously on the inner socket's
                    // callback thread.
                    PacketReceivedAsync?.Invoke(data, sender);
                }
                dupe = ReceivedPacketDuplication > 0 && _rand.Single() <= ReceivedPacketDuplication;
            } while (dupe);
            corruptedData?.Release();
        }

        #endregion
    }
}
