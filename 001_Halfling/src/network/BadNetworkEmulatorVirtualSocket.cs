/*
 * Wraps a virtual socket and makes traffic in both directions unreliable on purpose, dropping,
 * corrupting, delaying and duplicating packets at configurable rates. Outgoing packets enter
 * through SendPacket and incoming ones through the wrapped socket's receive event. Both take the
 * same steps and either pass a packet on at once or retain it in a due-time-ordered queue. A
 * background thread started by the constructor polls a clock, forwards due entries to the wrapped
 * socket or to this object's PacketReceivedAsync, and releases them. Close sets the flag that ends
 * that thread.
 */
using System;
using System.Net;
using System.Threading;
using Halfling.Collections;
using Halfling.Random;
using Halfling.Timing;

namespace Halfling.Network
{
    public partial class BadNetworkEmulatorVirtualSocket
    {
        /// <summary>
        /// Raised for each received packet that survives emulation: on the wrapped socket's
        /// callback when there is no delay, or on the queue thread when delayed.
        /// </summary>
        public event PacketReceiveHandler PacketReceivedAsync;


        /// <summary>
        ///   The chance [0-1] that a sent packet is lost
        /// </summary>
        public float SentPacketLoss
        {
            get
            {
                return p_sentPacketLoss;
            }
            set
            {
                // Each chance setter accepts only values from 0 to 1 inclusive and throws
                // ArgumentOutOfRangeException for anything else.
                if( value < 0.0f || value > 1.0f )
                    throw new ArgumentOutOfRangeException( "value" );
                p_sentPacketLoss = value;
            }
        }

        /// <summary>
        ///   The chance [0-1] that a received packet is lost
        /// </summary>
        public float ReceivedPacketLoss
        {
            get
            {
                return p_receivedPacketLoss;
            }
            set
            {
                if( value < 0.0f || value > 1.0f )
                    throw new ArgumentOutOfRangeException( "value" );
                p_receivedPacketLoss = value;
            }
        }

        /// <summary>
        ///   The range from which the random delay of a sent packet is taken
        /// </summary>
        public Range<Time> SentPacketDelay
        {
            get
            {
                return p_sentPacketDelay;
            }
            set
            {
                // Delay ranges must be non-negative with Min not above Max; a range of zero to
                // zero turns the delay off.
                if( value.Min < 0 || value.Max < 0 || value.Min > value.Max )
                    throw new ArgumentOutOfRangeException( "value" );
                p_sentPacketDelay = value;
            }
        }

        /// <summary>
        ///   The range from which the random delay of a received packet is taken
        /// </summary>
        public Range<Time> ReceivedPacketDelay
        {
            get
            {
                return p_receivedPacketDelay;
            }
            set
            {
                if( value.Min < 0 || value.Max < 0 || value.Min > value.Max )
                    throw new ArgumentOutOfRangeException( "value" );
                p_receivedPacketDelay = value;
            }
        }


        /// <summary>
        ///   The chance [0-1] that a sent packet is corrupted during its transit
        /// </summary>
        public float SentPacketCorruption
        {
            get
            {
                return p_sentPacketCorruption;
            }
            set
            {
                if( value < 0.0f || value > 1.0f )
                    throw new ArgumentOutOfRangeException( "value" );
                p_sentPacketCorruption = value;
            }
        }

        /// <summary>
        ///   The chance [0-1] that a received packet is corrupted during its transit
        /// </summary>
        public float ReceivedPacketCorruption
        {
            get
            {
                return p_receivedPacketCorruption;
            }
            set
            {
                if( value < 0.0f || value > 1.0f )
                    throw new ArgumentOutOfRangeException( "value" );
                p_receivedPacketCorruption = value;
            }
        }



        /// <summary>
        ///   THe chance [0-1] that a sent packet is duplicated n times
        /// </summary>
        public float SentPacketDuplication
        {
            get
            {
                return p_sentPacketDuplication;
            }
            set
            {
                if( value < 0.0f || value > 1.0f )
                    throw new ArgumentOutOfRangeException( "value" );
                p_sentPacketDuplication = value;
            }
        }


        /// <summary>
        ///   THe chance [0-1] that a received packet is duplicated n times
        /// </summary>
        public float ReceivedPacketDuplication
        {
            get
            {
                return p_receivedPacketDuplication;
            }
            set
            {
                if( value < 0.0f || value > 1.0f )
                    throw new ArgumentOutOfRangeException( "value" );
                p_receivedPacketDuplication = value;
            }
        }


        public int MaxPacketSize => _socket.MaxPacketSize;

        public BadNetworkEmulatorVirtualSocket( IVirtualSocket socket, bool ownsSocket = true )
        {
            // The clock, generator and both queues exist before the thread starts or the receive
            // handler is attached, since both use them at once.
            _clock = new HighResClock();
            _rand = new FastRand();
            _receiveQueue = new MinQueue<QueuedMessage>();
            _sendQueue = new MinQueue<QueuedMessage>();
            if( socket == null )
                throw new ArgumentNullException( "socket" );

            _socket = socket;
            _ownsSocket = ownsSocket;
            // The queue thread is running before the handler subscribes, so delayed received
            // packets already have a consumer.
            var processThread = new Thread( QueueProcessThread );
            processThread.Start();
            socket.PacketReceivedAsync += OnPacketReceivedAsync;
        }

        public void Close()
        {
            // A second Close throws ObjectDisposedException.
            if( _closed )
                throw new ObjectDisposedException( nameof( BadNetworkEmulatorVirtualSocket ) );
            // Setting the flag stops the queue thread's loop and makes OnPacketReceivedAsync
            // ignore later packets.
            _closed = true;
            _socket.PacketReceivedAsync -= OnPacketReceivedAsync;
            // Closes the wrapped socket only when ownership was given in the constructor.
            if( _ownsSocket )
                _socket.Close();
        }

        public void SendPacket( MessageData data, IPEndPoint destination )
        {
            if( data == null )
                throw new ArgumentNullException( "data" );
            if( destination == null )
                throw new ArgumentNullException( "destination" );
            if( _closed )
                throw new ObjectDisposedException( nameof( BadNetworkEmulatorVirtualSocket ) );

            // The zero check keeps a 0 chance from dropping a packet even when Single returns 0;
            // e.g. with loss 0.25 a draw of 0.2 drops the packet and 0.3 keeps it.
            if( SentPacketLoss > 0.0f && _rand.Single() <= SentPacketLoss )
                return;

            MessageData newData = null;
            // Corruption allocates new message data from the original and overwrites one randomly
            // chosen byte of its buffer with a random byte; every later step uses that new data.
            if( SentPacketCorruption > 0.0f && _rand.Single() <= SentPacketCorruption )
            {
                newData = MessageData.Alloc( data );
                var bytes = newData.GetStream( true ).GetBuffer();
                bytes[ _rand.Int32( 0, bytes.Length - 1 ) ] = _rand.UInt8();
                data = newData;
            }

            Time time;
            // The delay is drawn once, so every duplicate sent by the loop below shares the same
            // due time.
            if( SentPacketDelay.Min != 0 || SentPacketDelay.Max != 0 )
                time = _rand.Time( SentPacketDelay );
            else
                time = Time.Zero;

            // Runs at least once and repeats with the duplication chance each pass; e.g. at 0.5
            // there is at least one extra copy half the time and at least two a quarter of the
            // time.
            do
            {
                if( time > Time.Zero )
                {
                    // Each queued copy takes its own reference, which the queue thread releases
                    // after delivery.
                    data.Retain();
                    lock( _sendQueue )
                        _sendQueue.Enqueue( new QueuedMessage( data, _clock.Time + time, destination ) );
                }
                else
                {
                    _socket.SendPacket( data, destination );
                }

            } while( SentPacketDuplication > 0.0f && _rand.Single() <= SentPacketDuplication );

            // Drops this method's own reference to the corrupted data; queued copies still hold
            // theirs, and data that was not corrupted is not released here.
            newData?.Release();
        }

        private void QueueProcessThread()
        {
            while( !_closed )
            {
                // Polls the clock on each pass so that _clock.Time advances for the due-time
                // checks in TryDequeue.
                _clock.Poll();

                QueuedMessage qm;
                // Sends are drained before receives, and each entry is delivered after TryDequeue
                // has already left the queue lock.
                while( TryDequeue( _sendQueue, out qm ) )
                {
                    _socket.SendPacket( qm.Data, qm.EndPoint );
                    qm.Data.Release();
                }

                while( TryDequeue( _receiveQueue, out qm ) )
                {
                    PacketReceivedAsync?.Invoke( qm.Data, qm.EndPoint );
                    qm.Data.Release();
                }

                // Sleeps 1 ms between passes, so a delayed packet goes out no earlier than its due
                // time but may lag it by the sleep.
                Thread.Sleep( 1 );
            }
        }

        /// <summary>
        /// Removes the head only when its due time has passed. The min-queue keeps the earliest due
        /// time at the head through QueuedMessage.CompareTo, and the lock guards against enqueues
        /// from the sending and receiving threads.
        /// </summary>
        private bool TryDequeue( MinQueue<QueuedMessage> queue, out QueuedMessage qm )
        {
            lock( queue )
            {
                if( queue.Count > 0 && queue.Peek().Time <= _clock.Time )
                {
                    qm = queue.Dequeue();
                    return true;
                }
            }
            qm = default( QueuedMessage );
            return false;
        }

        private void OnPacketReceivedAsync( MessageData data, IPEndPoint sender )
        {
            // Packets that arrive after Close are ignored.
            if( _closed )
                return;

            // Applies the same loss, corruption, delay and duplication steps as SendPacket, but
            // delivers to this object's PacketReceivedAsync instead of the wrapped socket.
            if( ReceivedPacketLoss > 0.0f && _rand.Single() <= ReceivedPacketLoss )
                return;

            MessageData newData = null;
            if( ReceivedPacketCorruption > 0.0f && _rand.Single() <= ReceivedPacketCorruption )
            {
                newData = MessageData.Alloc( data );
                var bytes = newData.GetStream( true ).GetBuffer();
                bytes[ _rand.Int32( 0, bytes.Length - 1 ) ] = _rand.UInt8();
                data = newData;
            }

            Time time;
            if( ReceivedPacketDelay.Min != 0 || ReceivedPacketDelay.Max != 0 )
                time = _rand.Time( ReceivedPacketDelay );
            else
                time = Time.Zero;

            do
            {
                if( time > Time.Zero )
                {
                    data.Retain();
                    lock( _receiveQueue )
                        _receiveQueue.Enqueue( new QueuedMessage( data, _clock.Time + time, sender ) );
                }
                else
                {
                    PacketReceivedAsync?.Invoke( data, sender );
                }

            } while( ReceivedPacketDuplication > 0.0f && _rand.Single() <= ReceivedPacketDuplication );

            newData?.Release();
        }

        partial struct QueuedMessage
        {
            public QueuedMessage( MessageData data, Time time, IPEndPoint endPoint )
            {
                Data = data;
                // Time holds the absolute due time: the clock time at enqueue plus the drawn
                // delay.
                Time = time;
                EndPoint = endPoint;
            }
            /// <summary>
            /// Orders entries by due time, putting the earliest first in the min-queue.
            /// </summary>
            public int CompareTo( QueuedMessage other )
            {
                return Time.CompareTo( other.Time );
            }
        }
    }
}
