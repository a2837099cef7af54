using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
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
    /// A connection-based Messenger that communicates over a network using the IP protocol and UDP transport.
    /// </summary>
    public partial class NetworkMessenger : Messenger
    {
        /// <summary>
        /// Indicates that the NetworkMessenger is starting up but has not yet bound its network socket.
        /// </summary>
        public event EventHandler<EventArgs> NetworkingInitializing;

        /// <summary>
        /// Indicates that the NetworkMessenger is started up and has its network socket bound.
        /// </summary>
        public event EventHandler<EventArgs> NetworkingInitialized;

        /// <summary>
        /// Indicates that the NetworkMessenger is shutting down but has not yet cleaned up its network socket.
        /// </summary>
        public event EventHandler<EventArgs> NetworkingShuttingDown;

        /// <summary>
        /// Indicates that the NetworkMessenger is shut down and has cleaned up its network socket.
        /// </summary>
        public event EventHandler<EventArgs> NetworkingShutDown;

        /// <summary>
        /// Occurs when a connection request this NetworkMessenger initiated does not receive a response after a timeout period.
        /// </summary>
        public event EventHandler<EndPointEventArgs> ConnectionRequestTimedOut;

        /// <summary>
        /// Occurs when a connection this NetworkMessenger initiated has been accepted.
        /// </summary>
        public event EventHandler<ConnectionAcceptedEventArgs> ConnectionAccepted;

        /// <summary>
        /// Occurs when a connection this NetworkMessenger initiated has been denied.
        /// </summary>
        public event EventHandler<ConnectionDeniedEventArgs> ConnectionDenied;

        /// <summary>
        /// Occurs when this NetworkMessenger has received a request from a remote host to connect.
        /// </summary>
        public event EventHandler<ConnectionRequestedEventArgs> ConnectionRequested;

        /// <summary>
        /// Occurs when a connection that was fully open has been closed.
        /// </summary>
        public event EventHandler<ConnectionClosedEventArgs<RemoteConnection>> RemoteConnectionClosed;

        /// <summary>
        /// Gets the number of open Connections.
        /// </summary>
        public override int ConnectionCount => base.ConnectionCount + _connectionsByID.Count;

        /// <summary>
        /// Gets the Connection with the given MessengerID.
        /// </summary>
        /// <param name="messengerID">The MessengerID of the Connection to retreive.</param>
        /// <returns>The Connection with the given MessengerID, or null if there is none.</returns>
        public override Connection this[MessengerID messengerID]
        {
            get
            {
                if (base.IsConnectedTo(messengerID)) return base[messengerID];
                else return _connectionsByID[messengerID];
            }
        }

        /// <summary>
        /// Gets the RemoteConnection with the given IPEndPoint.
        /// </summary>
        /// <param name="endPoint">The IPEndPoint of the RemoteConnection to retreive.</param>
        /// <returns>The RemoteConnection with the given IPEndPoint, or null if there is none.</returns>
        public RemoteConnection this[IPEndPoint endPoint] => _connectionsByEP[endPoint];

        /// <summary>
        /// Gets the RemoteEndPoints for all pending outgoing connection requests.
        /// </summary>
        public IEnumerable<IPEndPoint> PendingConnections => _pendingConnections.Select(pc => pc.SessionIPID.EndPoint);

        /// <summary>
        /// Gets the Broadcaster object that allows broadcasting unreliable messages to all hosts on the local network.
        /// </summary>
        public Broadcaster Broadcaster => _broadcaster;

        /// <summary>
        /// Gets the average number of bytes sent per second to all remote connections since networking was initialized.
        /// </summary>
        public long AverageBytesSentPerSecond => (long)((Time)(float)TotalBytesSent / ClockTime);

        /// <summary>
        /// Gets the average number of bytes sent per second from all remote connections since networking was initialized.
        /// </summary>
        public long AverageBytesReceivedPerSecond => (long)((Time)(float)TotalBytesReceived / ClockTime);

        /// <summary>
        /// Gets a value representing the percentage of unreliable messages that have been dropped.
        /// </summary>
        public float AverageUnreliableMessageLossRate
        {
            get
            {
                float rate = (float)_totalUnreliableMessagesDropped / (float)(_totalUnreliableMessagesReceived + _totalUnreliableMessagesDropped);
                return float.IsNaN(rate) ? 0f : rate;
            }
        }

        /// <summary>
        /// Initializes a new instance of the NetworkMessenger class.
        /// </summary>
        /// <param name="appID">The application ID.</param>
        /// <param name="port">The port number to use for sending and receiving network data.</param>
        /// <param name="wrapSocket">A function that receives the internal socket and produces an IVirtualSocket object.</param>
        /// <param name="broadcastPort">The port number to use for sending and receiving broadcast data.</param>
        public NetworkMessenger(int appID, int port = 0, int broadcastPort = 0, Func<IVirtualSocket, IVirtualSocket> wrapSocket = null)
            : this()
        {
            InitializeNetworking(appID, port, broadcastPort, wrapSocket);
        }

        /// <summary>
        /// Initializes a new instance of the NetworkMessenger class.
        /// </summary>
        /// <param name="appID">The application ID.</param>
        /// <param name="socket">The IVirtualSocket instance to send and receive network data with.</param>
        /// <param name="ownsSockets">Whether this NetworkMessenger should take ownership of the socket object.</param>
        public NetworkMessenger(int appID, IVirtualSocket socket, bool ownsSockets = true)
            : this()
        {
            InitializeNetworking(appID, socket, ownsSockets);
        }

        /// <summary>
        /// Initializes network communcation for this NetworkMessenger.
        /// </summary>
        /// <param name="appID">The application ID.</param>
        /// <param name="port">The port number to use for sending and receiving network data.</param>
        /// <param name="wrapSocket">A function that receives the internal socket and produces an IVirtualSocket object.</param>
        /// <param name="broadcastPort">The port number to use for sending and receiving broadcast data.</param>
        public void InitializeNetworking(int appID, int port = 0, int broadcastPort = 0, Func<IVirtualSocket, IVirtualSocket> wrapSocket = null)
        {
            if (State != NetworkMessengerState.NotInitialized) throw new InvalidOperationException("Networking is already initialized.");

            State = NetworkMessengerState.Initializing;
            NetworkingInitializing?.Invoke(this, EventArgs.Empty);

            ApplicationID = appID;
            _ownsSockets = true;

            var ip4socket = new UdpClient(port, AddressFamily.InterNetwork);
            Port = ((IPEndPoint)ip4socket.Client.LocalEndPoint).Port;
            var ip6socket = new UdpClient(Port, AddressFamily.InterNetworkV6);
            _socket = new NonVirtualSocket(ip4socket, ip6socket, true);
            if (wrapSocket != null) _socket = wrapSocket(_socket);

            _broadcaster = new InternalBroadcaster(this, broadcastPort == 0 ? Port : broadcastPort);

            string hostName = Dns.GetHostName();
            try
            {
                // Find the first IPv4 and IPv6 addresses.
                IPAddress[] addresses = Dns.GetHostEntry(hostName).AddressList;
                IPV4Address = addresses.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork) ?? IPAddress.Loopback;
                IPV6Address = addresses.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetworkV6) ?? IPAddress.Parse("::1");
            }
            catch (Exception ex)
            {
                throw new Exception($"Could not get IP address from host name '{hostName}'.", ex);
            }

            _socket.PacketReceivedAsync += OnReceivedAsync;

            if (broadcastPort != 0)
            {
                var bsock = new UdpClient();
                bsock.ExclusiveAddressUse = false;
                bsock.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                bsock.Client.Bind(new IPEndPoint(IPAddress.Any, _broadcaster.BroadcastPort));
                _broadcastSocket = new NonVirtualSocket(bsock, null, true);
                if (wrapSocket != null) _broadcastSocket = wrapSocket(_broadcastSocket);
                _broadcastSocket.PacketReceivedAsync += OnReceivedAsync;
            }

            State = NetworkMessengerState.Initialized;
            NetworkingInitialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Initializes network communcation for this NetworkMessenger.
        /// </summary>
        /// <param name="appID">The application ID.</param>
        /// <param name="socket">The IVirtualSocket instance to send and receive network data with.</param>
        /// <param name="ownsSocket">Whether this NetworkMessenger should take ownership of the socket object.</param>
        public void InitializeNetworking(int appID, IVirtualSocket socket, bool ownsSocket = true)
        {
            if (State != NetworkMessengerState.NotInitialized) throw new InvalidOperationException("Networking is already initialized.");

            State = NetworkMessengerState.Initializing;
            NetworkingInitializing?.Invoke(this, EventArgs.Empty);

            ApplicationID = appID;
            _ownsSockets = ownsSocket;

            _socket = socket;
            _broadcaster = new InternalBroadcaster(this, 0);

            _socket.PacketReceivedAsync += OnReceivedAsync;

            if (_broadcastSocket != null)
            {
                _broadcastSocket.PacketReceivedAsync += OnReceivedAsync;
            }

            State = NetworkMessengerState.Initialized;
            NetworkingInitialized?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Shuts down network communication on this NetworkMessenger.
        /// </summary>
        public async Task ShutdownNetworking(bool immediate = false)
        {
            if (State != NetworkMessengerState.Initialized) throw new InvalidOperationException("Networking is not initialized.");

            State = NetworkMessengerState.ShuttingDown;
            NetworkingShuttingDown?.Invoke(this, EventArgs.Empty);

            CancelAllConnectionRequests();
            RemoteConnections.CloseAllConnections();
            SendMessages();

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
            if (_ownsSockets)
            {
                _socket.Close();
                _broadcastSocket?.Close();
            }
            _socket = null;
            _broadcastSocket = null;

            _broadcaster.InvokeClosed();
            _broadcaster = null;

            State = NetworkMessengerState.NotInitialized;
            NetworkingShutDown?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Sends a Ping to an IPEndPoint.
        /// </summary>
        /// <param name="target">The IPEndPoint to send the Ping to.</param>
        /// <returns>A Task returning a nullable Time value; the Time is the round-trip duration, or null if the Ping timed out.</returns>
        public Task<Time?> Ping(IPEndPoint target)
        {
            if (State != NetworkMessengerState.Initialized) throw new InvalidOperationException("Networking is not initialized.");
            if (target == null) throw new ArgumentNullException("target");

            var sipid = new SessionIPID(target, CryptoRand.Instance.UInt32());
            var time = EnqueuePing(sipid);
            var ss = GetSessionState(sipid);
            var tcs = new TaskCompletionSource<Time?>();
            ss.AwaitingStandalonePingReturns.Add(time, tcs);
            return tcs.Task;
        }

        /// <summary>
        /// Sends a Ping to an IPAddress.
        /// </summary>
        /// <param name="target">The IPAddress to send the Ping to.</param>
        /// <returns>A Task returning a nullable Time value; the Time is the round-trip duration, or null if the Ping timed out.</returns>
        public Task<Time?> Ping(IPAddress target)
        {
            return Ping(new IPEndPoint(target, Port));
        }

        /// <summary>
        /// Sends a Ping to a string representation of an IPEndPoint.
        /// </summary>
        /// <param name="target">A string representation of the IPEndPoint to send the Ping to.</param>
        /// <param name="defaultPort">A default port number to target if the string does not contain one.</param>
        /// <returns>A Task returning a nullable Time value; the Time is the round-trip duration, or null if the Ping timed out.</returns>
        public Task<Time?> Ping(string target, int? defaultPort = null)
        {
            return Ping(ParseIPEndPoint(target, defaultPort));
        }

        /// <summary>
        /// Connects to an IPEndPoint.
        /// </summary>
        /// <param name="target">The IPEndPoint of the target to connect to.</param>
        /// <param name="message">An optional message to send with the request.</param>
        /// <returns>A Task returning a ConnectionResult that reports information about the connection attempt.</returns>
        public Task<ConnectionResult> ConnectTo(IPEndPoint target, MessageData message)
        {
            if (State != NetworkMessengerState.Initialized) throw new InvalidOperationException("Networking is not initialized.");
            if (target == null) throw new ArgumentNullException("target");
            if (IsConnectedTo(target)) throw new InvalidOperationException($"Already connected to '{target}'.");
            if (IsConnectingTo(target)) throw new InvalidOperationException($"Already connecting to '{target}'.");

            var sipid = new SessionIPID(target, CryptoRand.Instance.UInt32());
            var pendingConnection = new PendingConnection(sipid);
            _pendingConnections.Add(pendingConnection);

            using (var messageData = MessageData.Alloc(0))
            {
                var writer = messageData.GetWriter(true);
                writer.Write(UniqueID);
                message?.WriteTo(writer, false);

                EnqueueMessage(MessageType.ConnectionRequest, messageData, sipid, 0);
            }

            return pendingConnection.CompletionSource.Task;
        }

        /// <summary>
        /// Connects to an IPAddress.
        /// </summary>
        /// <param name="target">The IPAddress of the target to connect to.</param>
        /// <param name="message">An optional message to send with the request.</param>
        /// <returns>A Task returning a ConnectionResult that reports information about the connection attempt.</returns>
        public Task<ConnectionResult> ConnectTo(IPAddress target, MessageData message)
        {
            return ConnectTo(new IPEndPoint(target, Port), message);
        }

        /// <summary>
        /// Connects to a string representation of an IPEndPoint.
        /// </summary>
        /// <param name="target">A string representation of the IPEndPoint to connect to.</param>
        /// <param name="message">An optional message to send with the request.</param>
        /// <param name="defaultPort">A default port number to target if the string does not contain one.</param>
        /// <returns>A Task returning a ConnectionResult that reports information about the connection attempt.</returns>
        public Task<ConnectionResult> ConnectTo(string target, MessageData message, int? defaultPort = null)
        {
            return ConnectTo(ParseIPEndPoint(target, defaultPort), message);
        }

        /// <summary>
        /// Parses an IPEndPoint from its string representation.
        /// </summary>
        /// <param name="target">A string representation of the IPEndPoint to connect to.</param>
        /// <param name="defaultPort">A default port number to assign if the string does not contain one.</param>
        /// <returns>The parsed IPEndPoint.</returns>
        public IPEndPoint ParseIPEndPoint(string target, int? defaultPort = null)
        {
            if (target == null) throw new ArgumentNullException("target");

            target = target.Trim();

            // Parse [address]:port
            Match match = IPV6_WITH_PORT_RE.Match(target);
            if (match.Success)
            {
                var address = IPAddress.Parse(match.Groups[1].Value);
                if (!int.TryParse(match.Groups[2].Value, out int port)) throw new InvalidOperationException("Unable to parse port number.");
                return new IPEndPoint(address, port);
            }

            // Parse address
            if (IPAddress.TryParse(target, out var addr))
            {
                return new IPEndPoint(addr, defaultPort ?? Port);
            }

            // Parse host:port
            match = HOST_WITH_PORT_RE.Match(target);
            if (match.Success)
            {
                var host = match.Groups[1].Value;
                if (!IPAddress.TryParse(host, out addr)) addr = Dns.GetHostEntry(host).AddressList[0];
                if (!int.TryParse(match.Groups[2].Value, out int port)) throw new InvalidOperationException("Unable to parse port number.");
                return new IPEndPoint(addr, port);
            }

            // Parse host
            if (!IPAddress.TryParse(target, out addr)) addr = Dns.GetHostEntry(target).AddressList[0];
            return new IPEndPoint(addr, defaultPort ?? Port);
        }

        /// <summary>
        /// Determines whether a connection request is pending to the specified IPEndPoint.
        /// </summary>
        /// <param name="target">The remote IPEndPoint to test.</param>
        /// <returns>True if a connection request is pending to the specified IPEndPoint, or false otherwise.</returns>
        public bool IsConnectingTo(IPEndPoint target)
        {
            return _pendingConnections.Any(pc => pc.SessionIPID.EndPoint.Equals(target));
        }

        /// <summary>
        /// Determines whether a connection request is pending to the specified IPAddress.
        /// </summary>
        /// <param name="target">The remote IPAddress to test.</param>
        /// <returns>True if a connection request is pending to the specified IPAddress, or false otherwise.</returns>
        public bool IsConnectingTo(IPAddress target)
        {
            return IsConnectingTo(new IPEndPoint(target, Port));
        }

        /// <summary>
        /// Determines whether a connection request is pending to the specified host.
        /// </summary>
        /// <param name="target">A string representation of an IPEndPoint to test.</param>
        /// <param name="defaultPort">A default port number to assume if the string does not contain one.</param>
        /// <returns>True if a connection request to the specified host is pending, or false otherwise.</returns>
        public bool IsConnectingTo(string target, int? defaultPort = null)
        {
            return IsConnectingTo(ParseIPEndPoint(target, defaultPort));
        }

        /// <summary>
        /// Cancels a pending connection request.
        /// </summary>
        /// <param name="target">The IPEndPoint to cancel the request to.</param>
        public void CancelConnectionRequest(IPEndPoint target)
        {
            if (State != NetworkMessengerState.Initialized && State != NetworkMessengerState.ShuttingDown) throw new InvalidOperationException("Networking is not initialized.");

            if (_pendingConnections.TryFind(pc2 => pc2.SessionIPID.EndPoint.Equals(target), out var pendingConnection))
            {
                _pendingConnections.Remove(pendingConnection);
                _sessions.Remove(pendingConnection.SessionIPID);
                pendingConnection.CompletionSource.SetResult(ConnectionResult.CreateCanceled());
            }
        }

        /// <summary>
        /// Cancels a pending connection request.
        /// </summary>
        /// <param name="target">The IPAddress to cancel the request to.</param>
        public void CancelConnectionRequest(IPAddress target)
        {
            CancelConnectionRequest(new IPEndPoint(target, Port));
        }

        /// <summary>
        /// Cancels a pending connection request.
        /// </summary>
        /// <param name="target">A string representation of an IPEndPoint to cancel the request to.</param>
        /// <param name="defaultPort">A default port number to target if the string does not contain one.</param>
        public void CancelConnectionRequest(string target, int? defaultPort = null)
        {
            CancelConnectionRequest(ParseIPEndPoint(target, defaultPort));
        }

        /// <summary>
        /// Cancels all pending connection requests.
        /// </summary>
        public void CancelAllConnectionRequests()
        {
            if (State != NetworkMessengerState.Initialized && State != NetworkMessengerState.ShuttingDown) throw new InvalidOperationException("Networking is not initialized.");

            var remoteEPs = new List<IPEndPoint>(PendingConnections);
            foreach (var remoteEP in remoteEPs) CancelConnectionRequest(remoteEP);
        }

        /// <summary>
        /// Closes an open connection.
        /// </summary>
        /// <param name="messengerID">The MessengerID of the connection to close.</param>
        /// <param name="message">An optional message to send with the closure notification.</param>
        public void CloseConnection(MessengerID messengerID, MessageData message)
        {
            if (base.IsConnectedTo(messengerID)) base.CloseConnection(messengerID);
            else
            {
                if (!_connectionsByID.TryGetValue(messengerID, out var connection)) throw new InvalidOperationException($"Connection {messengerID} is not open.");
                connection.Close(message);
            }
        }

        /// <summary>
        /// Closes an open connection.
        /// </summary>
        /// <param name="messengerID">The MessengerID of the connection to close.</param>
        public override void CloseConnection(MessengerID messengerID)
        {
            CloseConnection(messengerID, null);
        }

        /// <summary>
        /// Closes an open connection.
        /// </summary>
        /// <param name="endPoint">The endpoint of the remote host to close the connection to.</param>
        /// <param name="message">An optional message to send with the closure notification.</param>
        public void CloseConnection(IPEndPoint endPoint, MessageData message)
        {
            if (endPoint == null) throw new ArgumentNullException("endPoint");

            if (!_connectionsByEP.TryGetValue(endPoint, out var connection)) throw new InvalidOperationException($"Connection {endPoint} is not open.");
            connection.Close(message);
        }

        /// <summary>
        /// Closes an open connection.
        /// </summary>
        /// <param name="endPoint">The endpoint of the remote host to close the connection to.</param>
        public void CloseConnection(IPEndPoint endPoint)
        {
            CloseConnection(endPoint, null);
        }

        /// <summary>
        /// Closes all open connections.
        /// </summary>
        /// <param name="message">An optional message to send with the closure notifications.</param>
        public void CloseAllConnections(MessageData message)
        {
            foreach (var connection in new List<Connection>(this)) CloseConnection(connection.TargetID, message);
        }

        /// <summary>
        /// Determines whether this Messenger is connected to a Connection with the specified MessengerID.
        /// </summary>
        /// <param name="messengerID">The MessengerID of the potentially connected Messenger.</param>
        /// <returns>True if a connection exists between the specified Messenger and this one, or false otherwise.</returns>
        public override bool IsConnectedTo(MessengerID messengerID)
        {
            return base.IsConnectedTo(messengerID) || _connectionsByID.ContainsKey(messengerID);
        }

        /// <summary>
        /// Determines whether this Messenger is connected to a connection with the specified IPEndPoint.
        /// </summary>
        /// <param name="endPoint">The IPEndPoint of the potentially connected remote host.</param>
        /// <returns>True if a connection exists between the remote host and this Messenger, or false otherwise.</returns>
        public bool IsConnectedTo(IPEndPoint endPoint)
        {
            if (endPoint == null) throw new ArgumentNullException("endPoint");
            return _connectionsByEP.ContainsKey(endPoint);
        }

        /// <summary>
        /// Returns an enumerator of this Messenger's connections.
        /// </summary>
        /// <returns>An enumerator that can be used to iterate through the connections.</returns>
        public override IEnumerator<Connection> GetEnumerator()
        {
            foreach (var c in EnumerateBaseConnections()) yield return c;
            foreach (var rc in _connectionsByID.Values) yield return rc;
        }

        /// <summary>
        /// Sends an empty message to a target IPEndPoint. This can be useful for reserving a port for communication in a NAT environment.
        /// </summary>
        /// <param name="target">The IPEndPoint to send the message to.</param>
        public void SendEmptyMessage(IPEndPoint target)
        {
            if (State != NetworkMessengerState.Initialized) throw new InvalidOperationException("Networking is not initialized.");

            var sipid = new SessionIPID(target, 0);
            var messageData = MessageData.Alloc(0);
            lock (_lockObj)
            {
                SendPacket(sipid, GetSessionState(sipid), null);
            }
            messageData.Release();
        }

        public override string GetDebugText()
        {
            using (var tempSB = TempStringBuilder.Alloc())
            {
                tempSB.StringBuilder.Append(base.GetDebugText());
                tempSB.StringBuilder.Append($"\tSend Rate: {CurrentBytesSentPerSecond} bps\n");
                tempSB.StringBuilder.Append($"\tReceive Rate: {CurrentBytesReceivedPerSecond} bps\n");
                tempSB.StringBuilder.Append($"\tReceive Loss Rate: {(int)(CurrentUnreliableMessageLossRate * 100f)}%\n");

                foreach (var (sid, ss) in _sessions)
                {
                    tempSB.StringBuilder.AppendLine($"\t{sid}");
                    tempSB.StringBuilder.Append(ss.GetDebugText(ClockTime));
                }

                return tempSB.ToString();
            }
        }

        private IEnumerator<Connection> GetBaseEnumerator()
        {
            return base.GetEnumerator();
        }

        private IEnumerable<Connection> EnumerateBaseConnections()
        {
            var baseEnumerator = GetBaseEnumerator();
            while (baseEnumerator.MoveNext()) yield return baseEnumerator.Current;
        }

        protected override void SubclassReceiveMessages()
        {
            if (State == NetworkMessengerState.Initialized || State == NetworkMessengerState.ShuttingDown)
            {
                ProcessReceivedPackets();
                EnqueueOutgoingAcks();
                ProcessReceivedMessages();
                ProcessUnresponsiveSessions();
                ForgetDeadSessions();
            }

            UpdateReceivedPerSecond();
        }

        protected override void SubclassSendMessages()
        {
            if (State == NetworkMessengerState.Initialized || State == NetworkMessengerState.ShuttingDown)
            {
                EnqueuePings();
                SendPackets();

                UpdateSentPerSecond();

                if (_shutdownCompletionSource != null && _sessions.Count == 0) _shutdownCompletionSource.SetResult(null);
            }
        }

        private void UpdateReceivedPerSecond()
        {
            if (ClockTime >= _lastReceivedResetTime + 1f)
            {
                Time difference = ClockTime - _lastReceivedResetTime;

                CurrentBytesReceivedPerSecond = (int)((Time)(float)_bytesReceivedThisSecond / difference);
                _bytesReceivedThisSecond = 0;

                CurrentUnreliableMessageLossRate = _unreliableMessagesDroppedThisSecond == 0 ? 0f :
                    (float)_unreliableMessagesDroppedThisSecond / (float)(_unreliableMessagesReceivedThisSecond + _unreliableMessagesDroppedThisSecond);
                if (float.IsNaN(CurrentUnreliableMessageLossRate)) CurrentUnreliableMessageLossRate = 0f;
                _unreliableMessagesReceivedThisSecond = 0;
                _unreliableMessagesDroppedThisSecond = 0;

                foreach (var ss in _sessions.Values)
                {
                    ss.BytesReceivedLastSecond = (int)((Time)(float)ss.BytesReceivedThisSecond / difference);
                    ss.BytesReceivedThisSecond = 0;
                    ss.CurrentUnreliableMessageLossRate = (float)ss.UnreliableMessagesDroppedThisSecond /
                        (float)(ss.UnreliableMessagesReceivedThisSecond + ss.UnreliableMessagesDroppedThisSecond);
                    if (float.IsNaN(ss.CurrentUnreliableMessageLossRate)) ss.CurrentUnreliableMessageLossRate = 0f;
                    ss.UnreliableMessagesReceivedThisSecond = 0;
                    ss.UnreliableMessagesDroppedThisSecond = 0;
                }

                _lastReceivedResetTime = ClockTime;
            }
        }

        private void UpdateSentPerSecond()
        {
            if (ClockTime >= _lastSentResetTime + 1f)
            {
                Time difference = ClockTime - _lastSentResetTime;

                CurrentBytesSentPerSecond = (int)((Time)(float)_bytesSentThisSecond / difference);
                _bytesSentThisSecond = 0;

                foreach (var ss in _sessions.Values)
                {
                    ss.BytesSentLastSecond = (int)((Time)(float)ss.BytesSentThisSecond / difference);
                    ss.BytesSentThisSecond = 0;
                }

                _lastSentResetTime = ClockTime;
            }
        }

        private void OnReceivedAsync(MessageData data, IPEndPoint sender)
        {
            if (State != NetworkMessengerState.Initialized && State != NetworkMessengerState.ShuttingDown) return;

            if (sender.Port != Port || (!sender.Address.Equals(IPV4Address) && !sender.Address.Equals(IPV6Address)))
            {
                data.Retain();
                _receivedPackets.Enqueue((data, sender));
            }
        }

        private void ProcessReceivedPackets()
        {
            while (true)
            {
                if (!_receivedPackets.TryDequeue(out var packetInfo)) break;
                using (packetInfo.Item1)
                {
                    ProcessReceivedPacket(packetInfo.Item1, packetInfo.Item2);
                }
            }
        }

        private void ProcessReceivedPacket(MessageData data, IPEndPoint sender)
        {
            int packetLength = data.Length + IP_UDP_HEADER_LENGTH;
            _bytesReceivedThisSecond += packetLength;
            TotalBytesReceived += packetLength;

            MemoryStream stream = data.GetStream();
            var reader = data.GetReader();
            int crc32 = reader.ReadInt32();

            _crc.Initialize();
            var actualCrc32 = _crc.ComputeCrc(stream.GetBuffer(), (int)stream.Position, (int)(stream.Length - stream.Position));
            int expectedCrc32 = (int)actualCrc32 ^ ApplicationID;
            if (crc32 != expectedCrc32) return;

            uint sessionID = reader.ReadUInt32();
            var sipid = new SessionIPID(sender, sessionID);

            if (sipid.SessionID == 0 && !_broadcaster.EnableReceiving)
                return;

            if (_deadSessions.ContainsKey(sipid)) return;

            var ss = GetSessionState(sipid);
            ss.BytesReceivedThisSecond += (int)stream.Length;
            ss.TotalBytesReceived += (int)stream.Length;
            ss.LastSentOrReceivedTime = ClockTime;

            ushort numMessages = reader.ReadUInt16();

            MsgID prevID = new MsgID();
            byte prevStreamIndex = 0;
            MsgID prevRelID = new MsgID();
            for (int i = 0; i < numMessages; i++)
            {
                byte b1 = reader.ReadByte();
                MessageType type = (MessageType)(byte)(b1 & 0b00011111);
                bool idIncremented = (b1 & 0b10000000) != 0;
                bool prevReliableIDEqualsID = (b1 & 0b01000000) != 0;
                bool prevReliableIDEqualsPrevID = (b1 & 0b00100000) != 0;

                MsgID msgID = idIncremented ? prevID + 1 : MsgID.ReadFrom(reader);
                byte streamIndex = idIncremented ? prevStreamIndex : reader.ReadByte();
                var sss = ss.GetStreamState(streamIndex);

                if (IsTypeReliable(type))
                {
                    sss.OutgoingAcks.Add(msgID);
                }

                MsgID prevReliableID = prevReliableIDEqualsID ? prevRelID : prevReliableIDEqualsPrevID ? prevID : MsgID.ReadFrom(reader);
                int length = (int)reader.ReadVariableLengthUInt32();

                // Read the data.
                var messageData = MessageData.Alloc(stream, length);

                // If we've already received this message or an ordered message that comes after it, ignore it.
                // Also ignore the message if it's already in the unprocessed queue.
                bool isUnordered = IsTypeUnordered(type);
                if ((msgID > sss.LastReceivedOrderedID || isUnordered) && !sss.IncomingUnprocessedQueue.ContainsKey(msgID))
                {
                    // Add the message to the queue.
                    var qm0 = QueuedMessage.Alloc(msgID, streamIndex, type, messageData, ClockTime, prevReliableID, 0);
                    sss.IncomingUnprocessedQueue.Add(qm0.ID, qm0);
                }

                // Iterate to the remaining messages.
                messageData.Release();
                prevID = msgID;
                prevStreamIndex = streamIndex;
                prevRelID = prevReliableID;
            }

            Debug.Assert(stream.Position == stream.Length);
        }

        private void ProcessReceivedMessages()
        {
            using (var tempSessionStates = TempList<KeyValuePair<SessionIPID, SessionState>>.Alloc())
            using (var tempSessionStateStreams = TempList<KeyValuePair<byte, SessionStreamState>>.Alloc())
            {
                tempSessionStates.AddRange(_sessions);
                foreach (var (sipid, ss) in tempSessionStates)
                {
                    if (!_sessions.ContainsKey(sipid)) continue;

                    tempSessionStateStreams.AddRange(ss.Streams);
                    foreach (var (streamIndex, sss) in tempSessionStateStreams)
                    {
                        if (sss.IncomingUnprocessedQueue.Count > 0) ProcessReceivedMessages(sipid, streamIndex, ss, sss);
                    }
                    tempSessionStateStreams.Clear();
                }
            }
        }

        private void ProcessReceivedMessages(SessionIPID sipid, byte streamIndex, SessionState ss, SessionStreamState sss)
        {
            // If the oldest unprocessed message has all previous messages or is unordered ready, process it.
            while (sss.IncomingUnprocessedQueue.Count > 0 && (sss.IncomingUnprocessedQueue.First().Value.PrevReliableID <= sss.LastReceivedOrderedID || IsTypeUnordered(sss.IncomingUnprocessedQueue.First().Value.Type)))
            {
                var qm = sss.IncomingUnprocessedQueue.First().Value;
                Debug.Assert(qm.StreamIndex == streamIndex);

                // Calculate packet loss.
                if (sipid.SessionID != 0 && qm.ID > sss.LastReceivedID)
                {
                    if (!IsTypeReliable(qm.Type))
                    {
                        _unreliableMessagesReceivedThisSecond++;
                        _totalUnreliableMessagesReceived++;
                        ss.UnreliableMessagesReceivedThisSecond++;
                        ss.TotalUnreliableMessagesReceived++;
                    }

                    int dropped = qm.ID - sss.LastReceivedID - 1;
                    _unreliableMessagesDroppedThisSecond += dropped;
                    _totalUnreliableMessagesDropped += dropped;
                    ss.UnreliableMessagesDroppedThisSecond += dropped;
                    ss.TotalUnreliableMessagesDropped += dropped;
                }

                if (!sss.IncomingUnprocessedQueue.Remove(qm.ID))
                {
                    var sb = new StringBuilder("Failed to remove message from unprocessed queue.\n");
                    sb.AppendLine("Message ID: " + qm.ID);
                    sb.AppendLine("Queued messages: " + sss.IncomingUnprocessedQueue.Count);
                    foreach (var msgID in sss.IncomingUnprocessedQueue.Keys) sb.AppendLine("\t" + msgID);
                    throw new Exception(sb.ToString());
                }

                if (!IsTypeUnordered(qm.Type)) sss.LastReceivedOrderedID = qm.ID;
                else
                {
                    if (qm.ID - 10000 > sss.LastReceivedOrderedID) sss.LastReceivedOrderedID = qm.ID - 10000;
                }
                if (qm.ID > sss.LastReceivedID) sss.LastReceivedID = qm.ID;
                sss.IncomingHalfProcessedQueue.Add(qm.ID, qm);
            }

            while (sss.IncomingHalfProcessedQueue.Count > 0)
            {
                var msg = sss.IncomingHalfProcessedQueue.First().Value;
                Debug.Assert(msg.StreamIndex == streamIndex);

                switch (msg.Type)
                {
                    // Handle split message headers.
                    case MessageType.ReliableSplitMessageHeader:
                    case MessageType.UnreliableSplitMessageHeader:
                    case MessageType.UnreliableUnorderedSplitMessageHeader:
                        var msgReader = msg.Data.GetReader(true);
                        short count = msgReader.ReadInt16();
                        MessageType innerType = (MessageType)msgReader.ReadByte();
                        MessageType expectedType = (MessageType)((byte)msg.Type + 1);

                        if (HasAllMessages(sss, msg.ID + 1, count - 1, expectedType))
                        {
                            var combinedMessage = RebuildSplitMessage(sss, msg.Data, msg.ID, msg.StreamIndex, count, innerType);
                            ProcessReceivedMessage(combinedMessage, sipid, streamIndex, ss);
                            combinedMessage.Release();
                            RemoveAllMessages(sss, msg.ID, count);
                        }
                        else
                        {
                            if (msg.Type == MessageType.ReliableSplitMessageHeader) return;
                            RemoveAllMessages(sss, msg.ID, count);
                        }
                        break;

                    case MessageType.ReliableSplitMessageFragment:
                        if (!sss.IncomingHalfProcessedQueue.Remove(msg.ID)) throw new Exception("Internal Error: Failed to remove message from half-processed queue.");
                        msg.Release();
                        Debug.Fail("Internal error: Received reliable split message fragment without header first.");
                        break;

                    case MessageType.UnreliableSplitMessageFragment:
                    case MessageType.UnreliableUnorderedSplitMessageFragment:
                        if (!sss.IncomingHalfProcessedQueue.Remove(msg.ID)) throw new Exception("Internal Error: Failed to remove message from half-processed queue.");
                        msg.Release();
                        break;

                    default:
                        ProcessReceivedMessage(msg, sipid, streamIndex, ss);
                        if (!sss.IncomingHalfProcessedQueue.Remove(msg.ID)) throw new Exception("Internal Error: Failed to remove message from half-processed queue.");
                        msg.Release();
                        break;
                }
            }
        }

        private static bool HasAllMessages(SessionStreamState sss, MsgID startID, int count, MessageType type)
        {
            for (var id = startID; id < startID + count; id++)
            {
                if (!sss.IncomingHalfProcessedQueue.TryGetValue(id, out var msg)) return false;
                Debug.Assert(msg.Type == type);
            }
            return true;
        }

        private static void RemoveAllMessages(SessionStreamState sss, MsgID startID, int count)
        {
            for (var id = startID; id < startID + count; id++)
            {
                if (sss.IncomingHalfProcessedQueue.TryGetValue(id, out var msg))
                {
                    if (!sss.IncomingHalfProcessedQueue.Remove(msg.ID)) throw new Exception("Internal Error: Failed to remove message from half-processed queue.");
                    msg.Release();
                }
            }
        }

        private QueuedMessage RebuildSplitMessage(SessionStreamState sss, MessageData headerData, MsgID headerID, byte streamIndex, int count, MessageType combinedType)
        {
            var headerStream = headerData.GetStream();

            var combinedData = MessageData.Alloc(0);
            var combinedStream = combinedData.GetStream(true);

            combinedStream.Write(headerStream.GetBuffer(), (int)headerStream.Position, (int)(headerStream.Length - headerStream.Position));

            for (var id = headerID + 1; id < headerID + count; id++)
            {
                var qm = sss.IncomingHalfProcessedQueue[id];
                var fragmentStream = qm.Data.GetStream(true);
                combinedStream.Write(fragmentStream.GetBuffer(), 0, (int)fragmentStream.Length);
            }

            var combinedMessage = QueuedMessage.Alloc(headerID, streamIndex, combinedType, combinedData, ClockTime, new MsgID(), Time.Zero);
            combinedData.Release();

            return combinedMessage;
        }

        private void ProcessReceivedMessage(QueuedMessage qm, SessionIPID sipid, byte streamIndex, SessionState ss)
        {
            switch (qm.Type)
            {
                case MessageType.ConnectionRequest:
                    ProcessConnectionRequestMessage(qm, sipid, streamIndex, ss);
                    break;
                case MessageType.ConnectionAccept:
                    ProcessConnectionAcceptMessage(qm, sipid, streamIndex, ss);
                    break;
                case MessageType.ConnectionDeny:
                    ProcessConnectionDenyMessage(qm, sipid, streamIndex, ss);
                    break;
                case MessageType.ConnectionClose:
                    ProcessConnectionCloseMessage(qm, sipid, streamIndex, ss);
                    break;
                case MessageType.ReliableUserMessage:
                case MessageType.UnreliableUserMessage:
                case MessageType.UnreliableUnorderedUserMessage:
                    ProcessReceivedUserMessage(qm, sipid, streamIndex, ss);
                    break;
                case MessageType.Ack:
                    ProcessAckMessage(qm, ss);
                    break;
                case MessageType.Ping:
                    ProcessPingMessage(qm, sipid);
                    break;
                case MessageType.PingReturn:
                    ProcessPingReturnMessage(qm, ss);
                    break;

                default:
                    throw new NotSupportedException($"Message type '{qm.Type}' is not supported.");
            }
        }

        private void ProcessConnectionRequestMessage(QueuedMessage qm, SessionIPID sipid, byte streamIndex, SessionState ss)
        {
            Debug.Assert(qm.StreamIndex == 0);
            bool acceptedOrDenied = false;

            if (State == NetworkMessengerState.ShuttingDown)
            {
                AcceptConnectSubAction_Deny(null);
                return;
            }

            // Read the sender's messenger ID.
            var reader = qm.Data.GetReader(true);
            var messengerID = reader.ReadMessengerID();

            if (_connectionsByID.ContainsKey(messengerID) || _connectionsByEP.ContainsKey(sipid.EndPoint)) return;

            var internalConnection = new InternalRemoteConnection(ss, messengerID, sipid, this);

            // Create delegates that can be used by the processor of this message to accept or deny the connection.
            TransmitMode mode = GetTransmitMode(qm.Type);
            Message message;
            using (var data = MessageData.Alloc(qm.Data, (int)reader.BaseStream.Position, (int)reader.BaseStream.Length - (int)reader.BaseStream.Position))
            {
                message = Message.Alloc(data, messengerID, sipid.EndPoint, null, mode, streamIndex);
            }

            ConnectionRequested?.Invoke(this, new ConnectionRequestedEventArgs(internalConnection, message, AcceptConnectSubAction_Accept, AcceptConnectSubAction_Deny));
            message.Release();

            // Deny connection by default.
            if (!acceptedOrDenied) AcceptConnectSubAction_Deny(null);

            void AcceptConnectSubAction_Accept(MessageData returnMessage)
            {
                if (acceptedOrDenied) throw new InvalidOperationException("The connection request has already been explicitly accepted or denied.");
                acceptedOrDenied = true;

                using (var messageData = MessageData.Alloc(0))
                {
                    var writer = messageData.GetWriter(true);
                    writer.Write(UniqueID);
                    returnMessage?.WriteTo(writer, false);

                    EnqueueMessage(MessageType.ConnectionAccept, messageData, sipid, 0);
                }

                _connectionsByID.Add(messengerID, internalConnection);
                _connectionsByEP.Add(sipid.EndPoint, internalConnection);
                Debug.Assert(_connectionsByID.Count == _connectionsByEP.Count);
                Debug.Assert(ss.Connection == null);
                ss.Connection = internalConnection;
                RemoteConnections.InvokeConnectionOpened(internalConnection);
                InvokeConnectionOpened(internalConnection);
            }

            void AcceptConnectSubAction_Deny(MessageData returnMessage)
            {
                if (acceptedOrDenied) throw new InvalidOperationException("The connection request has already been explicitly accepted or denied.");
                acceptedOrDenied = true;

                if (returnMessage == null) returnMessage = MessageData.Alloc(0);
                else returnMessage.Retain();
                EnqueueMessage(MessageType.ConnectionDeny, returnMessage, sipid, 0);
                returnMessage.Release();
            }
        }

        private void ProcessConnectionAcceptMessage(QueuedMessage qm, SessionIPID sipid, byte streamIndex, SessionState ss)
        {
            Debug.Assert(qm.StreamIndex == 0);

            var reader = qm.Data.GetReader(true);
            MessengerID messengerID = reader.ReadMessengerID();

            if (_connectionsByID.ContainsKey(messengerID)) return;

            if (!_pendingConnections.TryFind(pc2 => pc2.SessionIPID == sipid, out var pc)) return;

            var internalConnection = new InternalRemoteConnection(ss, messengerID, sipid, this);

            _connectionsByID.Add(messengerID, internalConnection);
            _connectionsByEP.Add(sipid.EndPoint, internalConnection);
            Debug.Assert(_connectionsByID.Count == _connectionsByEP.Count);
            Debug.Assert(ss.Connection == null);
            ss.Connection = internalConnection;
            _pendingConnections.Remove(pc);

            TransmitMode mode = GetTransmitMode(qm.Type);
            Message message;
            using (var data = MessageData.Alloc(qm.Data, (int)reader.BaseStream.Position, (int)reader.BaseStream.Length - (int)reader.BaseStream.Position))
            {
                message = Message.Alloc(data, messengerID, sipid.EndPoint, null, mode, streamIndex);
            }

            ConnectionAccepted?.Invoke(this, new ConnectionAcceptedEventArgs(internalConnection, message));
            RemoteConnections.InvokeConnectionOpened(internalConnection);
            InvokeConnectionOpened(internalConnection);

            pc.CompletionSource.SetResult(ConnectionResult.CreateAccepted(internalConnection, message));
            message.Release();
        }

        private void ProcessConnectionDenyMessage(QueuedMessage qm, SessionIPID sipid, byte streamIndex, SessionState ss)
        {
            Debug.Assert(qm.StreamIndex == 0);

            if (ss.Connection != null)
            {
                Debug.Fail($"Internal error: Connection {sipid} is already open.");
                return;
            }

            if (!_pendingConnections.TryFind(pc2 => pc2.SessionIPID == sipid, out var pc)) return;

            _pendingConnections.Remove(pc);

            TransmitMode mode = GetTransmitMode(qm.Type);
            var msg = Message.Alloc(qm.Data, null, sipid.EndPoint, null, mode, streamIndex);

            ConnectionDenied?.Invoke(this, new ConnectionDeniedEventArgs(sipid.EndPoint, msg));
            pc.CompletionSource.SetResult(ConnectionResult.CreateDenied(msg));
            msg.Release();
        }

        private static void ProcessConnectionCloseMessage(QueuedMessage qm, SessionIPID sipid, byte streamIndex, SessionState ss)
        {
            Debug.Assert(qm.StreamIndex == 0);

            if (ss.Connection != null)
            {
                TransmitMode mode = GetTransmitMode(qm.Type);
                var message = Message.Alloc(qm.Data, ss.Connection.TargetID, sipid.EndPoint, null, mode, streamIndex);
                ss.Connection.OnClosed(message, DisconnectionCause.DeliberateRemote, ss);
                message.Release();
            }
        }

        private void ProcessReceivedUserMessage(QueuedMessage qm, SessionIPID sipid, byte streamIndex, SessionState ss)
        {
            if (sipid.SessionID == 0)
            {
                _broadcaster.ReceiveMessage(qm.Data, sipid.EndPoint);
            }
            else if (ss.Connection != null)
            {
                TransmitMode mode = GetTransmitMode(qm.Type);
                ss.Connection.ReceiveMessage(qm.Data, mode, streamIndex);
            }
        }

        private static void ProcessAckMessage(QueuedMessage qm, SessionState ss)
        {
            Debug.Assert(qm.StreamIndex == 0xFF);

            var reader = qm.Data.GetReader();
            var firstID = MsgID.ReadFrom(reader);
            byte additionalIDs = reader.ReadByte();
            byte streamIndex = reader.ReadByte();

            var lastID = firstID + additionalIDs;
            ss.OutgoingQueue.RemoveAll(qm2 =>
            {
                if (qm2.StreamIndex == streamIndex && qm2.ID >= firstID && qm2.ID <= lastID)
                {
                    qm2.Release();
                    return true;
                }
                else return false;
            });

            for (var id = firstID; id <= lastID; id++)
            {
                if (ss.OutgoingQueue.Any(qm2 => qm2.StreamIndex == streamIndex && qm2.ID == id)) throw new Exception("Internal Error: Failed to remove acked message.");
            }
        }

        private void ProcessPingMessage(QueuedMessage qm, SessionIPID sessionIPID)
        {
            Debug.Assert(qm.StreamIndex == 0xFE);

            var reader = qm.Data.GetReader(true);
            var time = (Time)reader.ReadDouble();

            EnqueuePingReturn(time, sessionIPID);
        }

        private void ProcessPingReturnMessage(QueuedMessage qm, SessionState ss)
        {
            Debug.Assert(qm.StreamIndex == 0xFE);

            var reader = qm.Data.GetReader(true);
            var time = (Time)reader.ReadDouble();
            var elapsed = ClockTime - time;

            ss.Connection?.ReceivePingReturn(elapsed);
            if (ss.AwaitingStandalonePingReturns.TryGetValue(time, out var tcs))
            {
                tcs.SetResult(elapsed);
                ss.AwaitingStandalonePingReturns.Remove(time);
            }
        }

        private void ProcessUnresponsiveSessions()
        {
            using (var sessionsToTimeout = TempList<(SessionIPID, SessionState)>.Alloc())
            {
                foreach (var kvp in _sessions)
                {
                    var (sipid, ss) = kvp;

                    bool timeout = false;
                    foreach (var sss in ss.Streams.Values)
                    {
                        if (sss.IncomingUnprocessedQueue.Count > 0 && sss.IncomingUnprocessedQueue.First().Value.TimeEnqueued < ClockTime - SESSION_TIMEOUT) timeout = true;
                    }
                    foreach (var time in ss.AwaitingStandalonePingReturns.Keys)
                    {
                        if (time < ClockTime - SESSION_TIMEOUT) timeout = true;
                    }
                    if (ss.OutgoingQueue.Count > 0 && ss.OutgoingQueue.First.Value.TimeEnqueued < ClockTime - SESSION_TIMEOUT) timeout = true;
                    if (ss.LastSentOrReceivedTime < ClockTime - SESSION_TIMEOUT) timeout = true;

                    if (timeout) sessionsToTimeout.Add((sipid, ss));
                }

                if (sessionsToTimeout != null)
                {
                    foreach (var (sipid, ss) in sessionsToTimeout)
                    {
                        ProcessUnresponsiveSession(sipid, ss);
                    }
                }
            }
        }

        private void ProcessUnresponsiveSession(SessionIPID sipid, SessionState ss)
        {
            foreach (var sss in ss.Streams.Values)
            {
                foreach (var msg in sss.IncomingUnprocessedQueue.Values) msg.Release();
                sss.IncomingUnprocessedQueue.Clear();
                Debug.Assert(sss.IncomingHalfProcessedQueue.Count == 0);
            }
            ss.Streams.Clear();

            foreach (var msg in ss.OutgoingQueue) msg.Release();
            ss.OutgoingQueue.Clear();

            _sessions.Remove(sipid);
            if (sipid.SessionID != 0) _deadSessions.Add(sipid, ClockTime);

            if (ss.Connection != null) ss.Connection.OnClosed(null, DisconnectionCause.NotResponding, ss);
            else if (_pendingConnections.TryFind(pc2 => pc2.SessionIPID == sipid, out var pendingConnection))
            {
                _pendingConnections.Remove(pendingConnection);
                ConnectionRequestTimedOut?.Invoke(this, new EndPointEventArgs(sipid.EndPoint));
                pendingConnection.CompletionSource.SetResult(ConnectionResult.CreateTimedOut());
            }

            foreach (var tcs in ss.AwaitingStandalonePingReturns.Values) tcs.SetResult(null);
            ss.AwaitingStandalonePingReturns.Clear();
        }

        private void ForgetDeadSessions()
        {
            using (var keysToForget = TempList<SessionIPID>.Alloc())
            {
                foreach (var (sipid, time) in _deadSessions)
                {
                    if (ClockTime > time + DEAD_SESSION_TIMEOUT) keysToForget.Add(sipid);
                }

                foreach (var sipid in keysToForget) _deadSessions.Remove(sipid);
            }
        }

        private SessionState GetSessionState(SessionIPID sessionIPID)
        {
            if (_sessions.TryGetValue(sessionIPID, out var state))
            {
                return state;
            }
            else
            {
                state = new SessionState(ClockTime);
                _sessions.Add(sessionIPID, state);
                return state;
            }
        }

        private void EnqueueMessage(MessageType type, MessageData data, SessionIPID sessionIPID, byte streamIndex)
        {
            if (data == null) data = MessageData.Alloc();
            else data.Retain();

            int maxLength = GetMaxMessageLength();
            if (data.Length > maxLength)
            {
                SplitAndEnqueueMessage(type, data, sessionIPID, streamIndex, maxLength);
            }
            else
            {
                var ss = GetSessionState(sessionIPID);
                var sss = ss.GetStreamState(streamIndex);
                var msgID = sss.NextOutgoingMessageID++;
                ss.OutgoingQueue.AddLast(QueuedMessage.Alloc(msgID, streamIndex, type, data, ClockTime, sss.LastSentReliableID, 0));
                if (IsTypeReliable(type)) sss.LastSentReliableID = msgID;
                else if (msgID - sss.LastSentReliableID > 10000) sss.LastSentReliableID = msgID - 10000;
                data.Release();
            }
        }

        private void SplitAndEnqueueMessage(MessageType type, MessageData data, SessionIPID sessionIPID, byte streamIndex, int maxLength)
        {
            var origStream = data.GetStream();
            int length = (int)origStream.Length;
            if (length <= maxLength)
            {
                EnqueueMessage(type, data, sessionIPID, streamIndex);
                return;
            }

            // Determine how many messages we need.
            int remainingLength = length;
            short count = 0;
            while (remainingLength > 0)
            {
                if (count == 0) remainingLength -= maxLength - 3;
                else remainingLength -= maxLength;
                count++;
            }

            int offset = 0;
            for (short i = 0; i < count; i++)
            {
                if (i == 0)
                {
                    var headerData = MessageData.Alloc();
                    var writer = headerData.GetWriter(true);

                    writer.Write(count);
                    writer.Write((byte)type);
                    int curLength = Math.Min(length, maxLength - 3);
                    writer.Write(origStream.GetBuffer(), offset, curLength);
                    offset += curLength;
                    length -= curLength;

                    MessageType newType;
                    if (IsTypeReliable(type)) newType = MessageType.ReliableSplitMessageHeader;
                    else if (IsTypeUnordered(type)) newType = MessageType.UnreliableUnorderedSplitMessageHeader;
                    else newType = MessageType.UnreliableSplitMessageHeader;
                    EnqueueMessage(newType, headerData, sessionIPID, streamIndex);
                    headerData.Release();
                }
                else
                {
                    int curLength = Math.Min(length, maxLength);
                    var fragData = MessageData.Alloc();
                    fragData.GetStream(true).Write(origStream.GetBuffer(), offset, curLength);

                    MessageType newType;
                    if (IsTypeReliable(type)) newType = MessageType.ReliableSplitMessageFragment;
                    else if (IsTypeUnordered(type)) newType = MessageType.UnreliableUnorderedSplitMessageFragment;
                    else newType = MessageType.UnreliableSplitMessageFragment;
                    EnqueueMessage(newType, fragData, sessionIPID, streamIndex);
                    fragData.Release();
                    offset += curLength;
                    length -= curLength;
                }
            }
        }

        private void EnqueueOutgoingAcks()
        {
            foreach (var (sipid, ss) in _sessions)
            {
                ss.GetStreamState(255);
                foreach (var (streamIndex, sss) in ss.Streams)
                {
                    EnqueueOutgoingAcks(sss, streamIndex, sipid);
                }
            }
        }

        private void EnqueueOutgoingAcks(SessionStreamState sss, byte streamIndex, SessionIPID sessionIPID)
        {
            while (sss.OutgoingAcks.Count > 0)
            {
                var id = sss.OutgoingAcks.Min;
                if (!sss.OutgoingAcks.Remove(id)) throw new Exception("Internal error: Failed to remove outgoing ack.");

                byte additionalIDs = 0;
                while (sss.OutgoingAcks.Count > 0 && additionalIDs < byte.MaxValue)
                {
                    var nextID = sss.OutgoingAcks.Min;
                    if (nextID != id + additionalIDs + 1) break;
                    additionalIDs++;
                    if (!sss.OutgoingAcks.Remove(nextID)) throw new Exception("Internal error: Failed to remove outgoing ack.");
                }

                EnqueueAck(id, additionalIDs, streamIndex, sessionIPID);
            }
        }

        private void EnqueueAck(MsgID firstID, byte additionalIDs, byte streamIndex, SessionIPID sessionIPID)
        {
            // Notify the sender that we've received its messages and it should remove them from its queue.
            var messageData = MessageData.Alloc();
            var writer = messageData.GetWriter(true);
            firstID.WriteTo(writer);
            writer.Write(additionalIDs);
            writer.Write(streamIndex);
            EnqueueMessage(MessageType.Ack, messageData, sessionIPID, 0xFF);
            messageData.Release();
        }

        private void EnqueuePings()
        {
            foreach (var connection in _connectionsByID.Values)
            {
                if (ClockTime >= connection.LastPingSentTime + PING_INTERVAL)
                {
                    EnqueuePing(connection.SessionIPID);
                    connection.LastPingSentTime = ClockTime;
                }
            }
        }

        private Time EnqueuePing(SessionIPID sessionIPID)
        {
            var messageData = MessageData.Alloc();
            var writer = messageData.GetWriter(true);
            writer.Write((double)ClockTime);
            EnqueueMessage(MessageType.Ping, messageData, sessionIPID, 0xFE);
            messageData.Release();
            return ClockTime;
        }

        private void EnqueuePingReturn(Time time, SessionIPID sessionIPID)
        {
            var messageData = MessageData.Alloc();
            var writer = messageData.GetWriter(true);
            writer.Write((double)time);
            EnqueueMessage(MessageType.PingReturn, messageData, sessionIPID, 0xFE);
            messageData.Release();
        }

        private void SendPackets()
        {
            foreach (var (sipid, ss) in _sessions)
            {
                var msg = GetSendableMessage(ss.OutgoingQueue.First);
                while (msg != null) msg = SendPacket(sipid, ss, msg);

                Debug.Assert(ss.OutgoingQueue.All(qm => qm.DontSendUntil > ClockTime));
            }
        }

        private LinkedListNode<QueuedMessage> SendPacket(SessionIPID sessionIPID, SessionState ss, LinkedListNode<QueuedMessage> firstMessage)
        {
            var data = MessageData.Alloc();
            var stream = data.GetStream(true);
            var writer = data.GetWriter();

            // Figure out how many messages to send in this packet.
            int remainingData = _socket.MaxPacketSize - 10;
            ushort numMessages = 0;
            LinkedListNode<QueuedMessage> curMessage, prevMessage = null;
            for (curMessage = firstMessage; curMessage != null; curMessage = GetSendableMessage(curMessage.Next))
            {
                int overhead = curMessage.Value.Data.Length + GetOverheadForMessage(curMessage.Value, prevMessage?.Value);
                if (overhead <= remainingData)
                {
                    numMessages++;
                    remainingData -= overhead;
                }
                else break;

                prevMessage = curMessage;
            }

            // Write the header.
            writer.Write((uint)0);
            long crcStartPos = stream.Position;
            writer.Write(sessionIPID.SessionID);
            writer.Write(numMessages);

            // Write the messages.
            MsgID prevID = new MsgID();
            byte prevStreamIndex = 0;
            MsgID prevRelID = new MsgID();
            int i = 0;
            for (curMessage = firstMessage; i < numMessages && curMessage != null; i++)
            {
                var qm = curMessage.Value;
                var qmStream = qm.Data.GetStream(true);
                bool idIncremented = i != 0 && qm.ID == prevID + 1 && qm.StreamIndex == prevStreamIndex;
                bool prevReliableIDEqualsID = i != 0 && qm.PrevReliableID == prevRelID && qm.StreamIndex == prevStreamIndex;
                bool prevReliableIDEqualsPrevID = i != 0 && qm.PrevReliableID == prevID && qm.StreamIndex == prevStreamIndex;

                byte b1 = (byte)qm.Type;
                if (idIncremented) b1 |= 0b10000000;
                if (prevReliableIDEqualsID) b1 |= 0b01000000;
                if (prevReliableIDEqualsPrevID) b1 |= 0b00100000;

                writer.Write(b1);
                if (!idIncremented)
                {
                    qm.ID.WriteTo(writer);
                    writer.Write(qm.StreamIndex);
                }
                if (!prevReliableIDEqualsID && !prevReliableIDEqualsPrevID) qm.PrevReliableID.WriteTo(writer);

                writer.WriteVariableLength((uint)qmStream.Length);
                writer.Write(qmStream.GetBuffer(), 0, (int)qmStream.Length);

                prevID = qm.ID;
                prevStreamIndex = qm.StreamIndex;
                prevRelID = qm.PrevReliableID;

                if (!IsTypeReliable(qm.Type))
                {
                    // Remove unreliable messages from the queue.
                    var node = curMessage;
                    curMessage = GetSendableMessage(curMessage.Next);
                    ss.OutgoingQueue.Remove(node);
                    node.Value.Release();
                }
                else
                {
                    // Calculate when to try resending the message.
                    var latency = ss.Connection?.Latency ?? Time.NaN;
                    float deliveryRate = 1f - (ss.Connection?.CurrentUnreliableMessageLossRate ?? 0f);
                    Debug.Assert(deliveryRate >= 0f && deliveryRate <= 1f);
                    // To determine resend delay, take the expected round-trip time and multiply by the opposite of the delivery rate.
                    // E.g. If loss rate is 20% (0.2), we multiply the round-trip time by 0.8.
                    // Clamp the value within acceptable ranges.
                    var delay = Time.IsNaN(latency) ? ResendDelayMax : (Time)Mathx.Clamp((float)latency * (float)ResendDelayLatencyFraction * deliveryRate, (float)ResendDelayMin, (float)ResendDelayMax);
                    curMessage.Value.DontSendUntil = ClockTime + delay;

                    curMessage = GetSendableMessage(curMessage.Next);
                }
            }

            // Write the CRC32.
            _crc.Initialize();
            var crc32 = _crc.ComputeCrc(stream.GetBuffer(), (int)crcStartPos, (int)(stream.Length - crcStartPos));
            int appCrc32 = (int)crc32 ^ ApplicationID;
            stream.Position = 0;
            writer.Write(appCrc32);

            Debug.Assert(data.Length == _socket.MaxPacketSize - remainingData);

            int dataLen = (int)stream.Length;
            ss.BytesSentThisSecond += dataLen;
            ss.TotalBytesSent += dataLen;
            ss.LastSentOrReceivedTime = ClockTime;

            SendRawPacket(data, sessionIPID.EndPoint);
            data.Release();

            return curMessage;
        }

        private LinkedListNode<QueuedMessage> GetSendableMessage(LinkedListNode<QueuedMessage> lln)
        {
            while (lln != null && lln.Value.DontSendUntil > ClockTime)
            {
                lln = lln.Next;
            }
            return lln;
        }

        private static int GetOverheadForMessage(QueuedMessage qm, QueuedMessage prevQM)
        {
            int overhead = 1;
            if (prevQM == null || qm.ID != prevQM.ID + 1 || qm.StreamIndex != prevQM.StreamIndex) overhead += 3;
            if (prevQM == null || (qm.PrevReliableID != prevQM.PrevReliableID && qm.PrevReliableID != prevQM.ID) || qm.StreamIndex != prevQM.StreamIndex) overhead += 2;
            overhead += ((uint)qm.Data.Length).GetVariableLengthBytes();
            return overhead;
        }

        private void SendRawPacket(MessageData data, IPEndPoint dest)
        {
            var stream = data.GetStream(true);
            int packetLength = (int)stream.Length;
            Debug.Assert(packetLength <= _socket.MaxPacketSize);

            int packetLengthWithHeaders = packetLength + IP_UDP_HEADER_LENGTH;
            _bytesSentThisSecond += packetLengthWithHeaders;
            TotalBytesSent += packetLengthWithHeaders;

            _socket.SendPacket(data, dest);
        }

        private static bool IsTypeReliable(MessageType type)
        {
            switch (type)
            {
                case MessageType.ConnectionRequest:
                case MessageType.ConnectionAccept:
                case MessageType.ConnectionDeny:
                case MessageType.ConnectionClose:
                case MessageType.ReliableUserMessage:
                case MessageType.ReliableSplitMessageHeader:
                case MessageType.ReliableSplitMessageFragment:
                case MessageType.Ping:
                case MessageType.PingReturn:
                    return true;

                default: return false;
            }
        }

        private static bool IsTypeUnordered(MessageType type)
        {
            switch (type)
            {
                case MessageType.UnreliableUnorderedUserMessage:
                case MessageType.UnreliableUnorderedSplitMessageHeader:
                case MessageType.UnreliableUnorderedSplitMessageFragment:
                case MessageType.Ack:
                    return true;

                default: return false;
            }
        }

        private static TransmitMode GetTransmitMode(MessageType type)
        {
            if (IsTypeReliable(type)) return TransmitMode.Reliable;
            else if (IsTypeUnordered(type)) return TransmitMode.UnreliableUnordered;
            else return TransmitMode.Unreliable;
        }

        private int GetMaxMessageLength()
        {
            const int maxHeader = 10;
            const int maxMessageHeader = 10;
            return _socket.MaxPacketSize - maxHeader - maxMessageHeader;
        }

        static NetworkMessenger()
        {
            IPV6_WITH_PORT_RE = new Regex(@"^(\[.+\]):([^:]+)$", RegexOptions.Compiled);
            HOST_WITH_PORT_RE = new Regex(@"^([^:]+):([^:]+)$", RegexOptions.Compiled);
            SESSION_TIMEOUT = (Time)10f;
            DEAD_SESSION_TIMEOUT = (Time)60f;
            PING_INTERVAL = (Time)0.25f;
        }

        /// <summary>
        /// A subclass of RemoteConnection that represents a connection to a remote host.
        /// </summary>
        private partial class InternalRemoteConnection : RemoteConnection
        {
            /// <summary>
            /// Gets the number of messages that can be dequeued by the local Messenger.
            /// </summary>
            public override int QueuedMessageCount => _receivedMessages.Count;

            /// <summary>
            /// Gets the latency of the connection.
            /// </summary>
            public override Time Latency => _latency;

            public override long CurrentBytesSentPerSecond => _ss.BytesSentLastSecond;

            public override long CurrentBytesReceivedPerSecond => _ss.BytesReceivedLastSecond;

            public override long AverageBytesSentPerSecond => (long)((Time)(float)TotalBytesSent / (LocalMessenger.ClockTime - _timeOpened));

            public override long AverageBytesReceivedPerSecond => (long)((Time)(float)TotalBytesReceived / (LocalMessenger.ClockTime - _timeOpened));

            public override long TotalBytesSent => _ss.TotalBytesSent;

            public override long TotalBytesReceived => _ss.TotalBytesReceived;

            public override float CurrentUnreliableMessageLossRate => _ss.CurrentUnreliableMessageLossRate;

            public override float AverageUnreliableMessageLossRate
            {
                get
                {
                    float rate = (float)_ss.TotalUnreliableMessagesDropped / (float)(_ss.TotalUnreliableMessagesReceived + _ss.TotalUnreliableMessagesDropped);
                    return float.IsNaN(rate) ? 0f : rate;
                }
            }

            /// <summary>
            /// Closes the connection.
            /// </summary>
            /// <param name="message">A message to include with the close notification.</param>
            public override void Close(MessageData message)
            {
                if (IsOpen)
                {
                    LocalMessenger.EnqueueMessage(MessageType.ConnectionClose, message, SessionIPID, 0);

                    OnClosed(null, DisconnectionCause.DeliberateLocal, _ss);
                }
            }

            public void OnClosed(Message message, DisconnectionCause cause, SessionState ss)
            {
                if (IsOpen)
                {
                    LocalMessenger._connectionsByID.Remove(TargetID);
                    LocalMessenger._connectionsByEP.Remove(TargetEndPoint);
                    Debug.Assert(ss.Connection == this);
                    ss.Connection = null;

                    LocalMessenger.RemoteConnectionClosed?.Invoke(LocalMessenger, new ConnectionClosedEventArgs<RemoteConnection>(this, cause, message));
                    LocalMessenger.InvokeConnectionClosed(this, cause, message);
                    LocalMessenger.RemoteConnections.InvokeConnectionClosed(this, cause, message);
                    InvokeClosed(cause, message);
                }
            }

            /// <summary>
            /// Sends a message to the remote host over the connection.
            /// </summary>
            /// <param name="data">A MessageData instance containing the message to send.</param>
            /// <param name="mode">A bitfield of TransmitOptions representing how the message should be delivered.</param>
            /// <param name="streamIndex">The index of the channel to send the message through.</param>
            public override void SendMessage(MessageData data, TransmitMode mode = TransmitMode.Reliable, byte streamIndex = 0)
            {
                if (!IsOpen) throw new InvalidOperationException("Cannot send messages through an unopened connection.");
                if (streamIndex > 0xFD) throw new ArgumentException($"The stream index must be between 0 and {(byte)0xFD}.");

                MessageType type;
                switch (mode)
                {
                    case TransmitMode.Reliable:
                        type = MessageType.ReliableUserMessage;
                        break;
                    case TransmitMode.Unreliable:
                        type = MessageType.UnreliableUserMessage;
                        break;
                    case TransmitMode.UnreliableUnordered:
                        type = MessageType.UnreliableUnorderedUserMessage;
                        break;
                    default:
                        throw new NotSupportedException($"TransmitMode '{mode}' is not supported.");
                }

                lock (LocalMessenger._lockObj)
                {
                    LocalMessenger.EnqueueMessage(type, data, SessionIPID, streamIndex);
                }
            }

            /// <summary>
            /// Dequeues a received message.
            /// </summary>
            /// <returns>The Message that was dequeued.</returns>
            public override Message DequeueMessage()
            {
                if (!IsOpen) throw new InvalidOperationException("Cannot receive messages through an unopened connection.");
                if (_receivedMessages.Count == 0) throw new InvalidOperationException("There are no queued messages to receive.");

                var message = _receivedMessages.Dequeue();

                InvokeMessageDequeued();
                return message;
            }

            public void ReceiveMessage(MessageData data, TransmitMode mode, byte streamIndex)
            {
                var message = Message.Alloc(data, TargetID, TargetEndPoint, null, mode, streamIndex);

                InvokeMessageReceived(message, out bool add);
                if (add)
                {
                    _receivedMessages.Enqueue(message);
                    InvokeMessageEnqueued();
                }
                else message.Release();
            }

            public void ReceivePingReturn(Time elapsed)
            {
                _returnedPings.Enqueue(elapsed);
                _totalElapsedPingTime += elapsed;
                if (_returnedPings.Count > MAX_PING_MEMORY) _totalElapsedPingTime -= _returnedPings.Dequeue();
                _latency = (Time)(_totalElapsedPingTime / (Time)(float)_returnedPings.Count);
            }

            public override int GetIdealMessageLength(TransmitMode mode)
            {
                return LocalMessenger.GetMaxMessageLength();
            }
        }

        /// <summary>
        /// A subclass of Broadcaster that broadcasts unreliable messages to all hosts on the local network.
        /// </summary>
        private partial class InternalBroadcaster : Broadcaster
        {
            public override int QueuedMessageCount => _receivedMessages.Count;

            public override bool EnableReceiving
            {
                get => p_enableReceiving;
                set
                {
                    if (value != p_enableReceiving)
                    {
                        p_enableReceiving = value;
                        if (p_enableReceiving) InvokeReceivingEnabled();
                        else InvokeReceivingDisabled();
                    }
                }
            }

            public InternalBroadcaster(NetworkMessenger localMessenger, int broadcastPort)
                : base(localMessenger)
            {
                _receivedMessages = new Queue<Message>();
                BroadcastPort = broadcastPort;
            }

            /// <summary>
            /// Queues an outgoing broadcast event.
            /// </summary>
            /// <param name="data">A MessageData instance containing the message to send.</param>
            public override void BroadcastMessage(MessageData data)
            {
                int port = BroadcastPort != 0 ? BroadcastPort : LocalMessenger.Port;
                SendDirectMessage(new IPEndPoint(IPAddress.Broadcast, port), data);
            }

            public override void SendDirectMessage(IPEndPoint target, MessageData data)
            {
                if (target == null) throw new ArgumentNullException("target");
                if (data == null) throw new ArgumentNullException("data");
                if (!GetIsOpen()) throw new InvalidOperationException("Cannot broadcast messages after the NetworkMessenger is shut down.");

                var sipid = new SessionIPID(target, 0);

                lock (LocalMessenger._lockObj)
                {
                    LocalMessenger.EnqueueMessage(MessageType.UnreliableUnorderedUserMessage, data, sipid, 0);
                }
            }

            /// <summary>
            /// Dequeues a received message.
            /// </summary>
            /// <returns>The Message that was dequeued.</returns>
            public override Message DequeueMessage()
            {
                if (!GetIsOpen()) throw new InvalidOperationException("Cannot receive messages through an unopened connection.");
                if (_receivedMessages.Count == 0) throw new InvalidOperationException("There are no queued messages to receive.");

                var message = _receivedMessages.Dequeue();

                InvokeMessageDequeued();
                return message;
            }

            public void ReceiveMessage(MessageData data, IPEndPoint sender)
            {
                if (EnableReceiving)
                {
                    var message = Message.Alloc(data, null, sender, null, TransmitMode.UnreliableUnordered, 0);

                    InvokeMessageReceived(message, out bool add);
                    if (add)
                    {
                        _receivedMessages.Enqueue(message);
                        InvokeMessageEnqueued();
                    }
                    else message.Release();
                }
            }

            public override int GetIdealMessageLength()
            {
                return LocalMessenger.GetMaxMessageLength();
            }

            protected override bool GetIsOpen()
            {
                return LocalMessenger.State == NetworkMessengerState.Initialized;
            }

            public void InvokeClosed()
            {
                base.InvokeClosed();
            }
        }

        /// <summary>
        /// Encapsulates remote connection-associated tasks and events.
        /// </summary>
        public sealed partial class RemoteConnectionManager : IEnumerable<RemoteConnection>
        {
            /// <summary>
            /// Occurs when a connection is started.
            /// </summary>
            public event EventHandler<ConnectionEventArgs<RemoteConnection>> ConnectionOpened;

            /// <summary>
            /// Occurs when a connection is closed.
            /// </summary>
            public event EventHandler<ConnectionClosedEventArgs<RemoteConnection>> ConnectionClosed;

            /// <summary>
            /// Gets the number of open connections.
            /// </summary>
            public int ConnectionCount => _mes._connectionsByID.Count;

            /// <summary>
            /// Gets the connection with the specified MessengerID.
            /// </summary>
            /// <param name="messengerID">The MessengerID of the connection to retreive.</param>
            /// <returns>The connection with the specified MessengerID, or null if there is none.</returns>
            public RemoteConnection this[MessengerID messengerID] => _mes._connectionsByID[messengerID];

            /// <summary>
            /// Gets the RemoteConnection with the given IPEndPoint.
            /// </summary>
            /// <param name="endPoint">The IPEndPoint of the RemoteConnection to retreive.</param>
            /// <returns>The RemoteConnection with the given IPEndPoint, or null if there is none.</returns>
            public RemoteConnection this[IPEndPoint endPoint] => _mes._connectionsByEP[endPoint];

            internal RemoteConnectionManager(NetworkMessenger mes)
            {
                _mes = mes;
            }

            /// <summary>
            /// Closes a connection that was opened by a remote host. This will result in an event being raised on the other connection.
            /// </summary>
            /// <param name="messengerID">The MessengerID of the connection to close.</param>
            public void CloseConnection(MessengerID messengerID)
            {
                if (!IsConnectedTo(messengerID)) throw new InvalidOperationException("The specified RemoteConnection is not connected to the NetworkMessenger.");
                _mes.CloseConnection(messengerID);
            }

            /// <summary>
            /// Closes a connection to a remote host that was opened by the remote host. This will result in an event being raised on the other connection.
            /// </summary>
            /// <param name="endPoint">The endpoint of the remote host to close the connection to.</param>
            public void CloseConnection(IPEndPoint endPoint)
            {
                if (!IsConnectedTo(endPoint)) throw new InvalidOperationException("The specified RemoteConnection is not connected to the NetworkMessenger.");
                _mes.CloseConnection(endPoint);
            }

            /// <summary>
            /// Closes all connections that were opened by remote hosts. This will result in events being raised on all of the other connections.
            /// </summary>
            public void CloseAllConnections()
            {
                foreach (var connection in new List<RemoteConnection>(this)) connection.Close();
            }

            /// <summary>
            /// Determines whether this NetworkMessenger is connected to a remote connection that was initiated by a remote host.
            /// </summary>
            /// <param name="messengerID">The MessengerID of the potentially connected NetworkMessenger.</param>
            /// <returns>True if a connection exists between the specified NetworkMessenger and this one, or false otherwise.</returns>
            public bool IsConnectedTo(MessengerID messengerID)
            {
                return _mes._connectionsByID.ContainsKey(messengerID);
            }

            /// <summary>
            /// Determines whether this NetworkMessenger is connected to a specified remote host.
            /// </summary>
            /// <param name="endPoint">The IPEndPoint of the potentially connected remote host.</param>
            /// <returns>True if a connection exists between the remote host and this NetworkMessenger, or false otherwise.</returns>
            public bool IsConnectedTo(IPEndPoint endPoint)
            {
                return _mes._connectionsByEP.ContainsKey(endPoint);
            }

            /// <summary>
            /// Returns an enumerator of this NetworkMessenger's remote connections.
            /// </summary>
            /// <returns>An enumerator that can be used to iterate through the remote connections.</returns>
            public IEnumerator<RemoteConnection> GetEnumerator()
            {
                return _mes._connectionsByID.Values.GetEnumerator();
            }

            System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            internal void InvokeConnectionOpened(RemoteConnection connection)
            {
                ConnectionOpened?.Invoke(this, new ConnectionEventArgs<RemoteConnection>(connection));
            }

            internal void InvokeConnectionClosed(RemoteConnection connection, DisconnectionCause cause, Message message)
            {
                ConnectionClosed?.Invoke(this, new ConnectionClosedEventArgs<RemoteConnection>(connection, cause, message));
            }
        }

        private partial class SessionState
        {
            public SessionState(Time now)
            {
                Streams = new Dictionary<byte, SessionStreamState>();
                OutgoingQueue = new LinkedList<QueuedMessage>();
                AwaitingStandalonePingReturns = new Dictionary<Time, TaskCompletionSource<Time?>>();
                LastSentOrReceivedTime = now;
            }

            public SessionStreamState GetStreamState(byte streamIndex)
            {
                if (!Streams.TryGetValue(streamIndex, out var sss))
                {
                    sss = new SessionStreamState();
                    Streams.Add(streamIndex, sss);
                }
                return sss;
            }

            public string GetDebugText(Time time)
            {
                using (var tempSB = TempStringBuilder.Alloc())
                {
                    if (Connection != null) tempSB.StringBuilder.AppendLine($"\t\tConnection: {Connection.TargetID}");
                    tempSB.StringBuilder.AppendLine($"\t\tOutgoingQueue: {OutgoingQueue.Count}");
                    if (OutgoingQueue.Count > 0) tempSB.StringBuilder.AppendLine($"\t\tOldest Outgoing: {(time - OutgoingQueue.First.Value.TimeEnqueued):.0}");
                    else tempSB.StringBuilder.AppendLine("\t\tOldest Outgoing: none");

                    using (var list = TempList<KeyValuePair<byte, SessionStreamState>>.Alloc())
                    {
                        list.AddRange(Streams);
                        list.Sort((kvp1, kvp2) => kvp1.Key.CompareTo(kvp2.Key));
                        foreach (var (streamIndex, sss) in list)
                        {
                            if (sss.IncomingUnprocessedQueue.Count > 0) tempSB.StringBuilder.AppendLine($"\t\tStream {streamIndex}: (In={sss.IncomingUnprocessedQueue.Count}, Oldest={(time - sss.IncomingUnprocessedQueue.First().Value.TimeEnqueued):.0}, Half={sss.IncomingHalfProcessedQueue.Count}, Acks={sss.OutgoingAcks.Count})");
                            else tempSB.StringBuilder.AppendLine($"\t\tStream {streamIndex}: (In={sss.IncomingUnprocessedQueue.Count}, Oldest=None, Half={sss.IncomingHalfProcessedQueue.Count}, Acks={sss.OutgoingAcks.Count})");
                        }
                    }

                    return tempSB.ToString();
                }
            }
        }

        private partial class SessionStreamState
        {
            public SessionStreamState()
            {
                NextOutgoingMessageID = new MsgID() + 1;
                IncomingUnprocessedQueue = new SortedDictionary<MsgID, QueuedMessage>();
                IncomingHalfProcessedQueue = new SortedDictionary<MsgID, QueuedMessage>();
                OutgoingAcks = new SortedSet<MsgID>();
            }
        }

        private partial class QueuedMessage : ReferenceCounted
        {
            static QueuedMessage()
            {
                ObjectPool<QueuedMessage>.Allocator = () => new QueuedMessage();
                ObjectPool<QueuedMessage>.NewBatchCount = 32;
            }
            private QueuedMessage() { }

            public static QueuedMessage Alloc(MsgID id, byte streamIndex, MessageType type, MessageData data, Time timeEnqueued, MsgID prevReliableID, Time dontSendUntil)
            {
                var msgInfo = ObjectPool<QueuedMessage>.Alloc();
                msgInfo._refCount = 1;
                msgInfo.ID = id;
                msgInfo.StreamIndex = streamIndex;
                msgInfo.Type = type;
                msgInfo.Data = data;
                msgInfo.Data?.Retain();
                msgInfo.TimeEnqueued = timeEnqueued;
                msgInfo.PrevReliableID = prevReliableID;
                msgInfo.DontSendUntil = dontSendUntil;
                return msgInfo;
            }

            protected override void Destroy()
            {
                ID = new MsgID();
                StreamIndex = 0;
                Type = MessageType.ConnectionRequest;
                if (Data != null)
                {
                    Data.Release();
                    Data = null;
                }
                TimeEnqueued = Time.Zero;
                PrevReliableID = new MsgID();
                DontSendUntil = Time.Zero;
            }
        }

        private partial class PendingConnection
        {
            public PendingConnection(SessionIPID sessionIPID)
            {
                CompletionSource = new TaskCompletionSource<ConnectionResult>();
                SessionIPID = sessionIPID;
            }
        }

        private partial struct MsgID
        {
            static MsgID()
            {
                var id1 = new MsgID(0);
                var id2 = new MsgID(1);
                var id3 = new MsgID(ushort.MaxValue);
                var id4 = new MsgID((ushort)(ushort.MaxValue - 1));
                Debug.Assert(id2 > id1);
                Debug.Assert(id1 < id2);
                Debug.Assert(id3 > id4);
                Debug.Assert(id4 < id3);
                Debug.Assert(id1 > id3);
                Debug.Assert(id3 < id2);
                Debug.Assert(id2 - id1 == 1);
                Debug.Assert(id1 - id2 == -1);
                Debug.Assert(id2 - id2 == 0);
                Debug.Assert(id3 - id3 == 0);
                Debug.Assert(id3 - id4 == 1);
                Debug.Assert(id4 - id3 == -1);
                Debug.Assert(id1 - id3 == 1);
                Debug.Assert(id3 - id1 == -1);
                Debug.Assert(id2 - id4 == 3);
                Debug.Assert(id4 - id2 == -3);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            private MsgID(ushort id)
            {
                _id = id;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public bool Equals(MsgID other)
            {
                return _id == other._id;
            }

            public override bool Equals(object obj)
            {
                return obj != null && obj is MsgID && Equals((MsgID)obj);
            }

            public override int GetHashCode()
            {
                return _id.GetHashCode();
            }

            public int CompareTo(MsgID other)
            {
                return this - other;
            }

            public override string ToString()
            {
                return _id.ToString();
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public void WriteTo(BinaryWriter writer)
            {
                writer.Write(_id);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public static MsgID ReadFrom(BinaryReader reader)
            {
                return new MsgID(reader.ReadUInt16());
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public static bool operator ==(MsgID left, MsgID right)
            {
                return left._id == right._id;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public static bool operator !=(MsgID left, MsgID right)
            {
                return left._id != right._id;
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public static bool operator >(MsgID left, MsgID right)
            {
                // The only cases where adding 32k & overflowing (wrapping around) is the correct answer.
                return (left._id > right._id && (ushort)(left._id - right._id) <= 32768) || (left._id < right._id && (ushort)(right._id - left._id) > 32768);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public static bool operator <(MsgID left, MsgID right)
            {
                return (left._id < right._id && (ushort)(right._id - left._id) <= 32768) || (left._id > right._id && (ushort)(left._id - right._id) > 32768);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public static bool operator >=(MsgID left, MsgID right)
            {
                return (left._id >= right._id && (ushort)(left._id - right._id) <= 32768) || (left._id < right._id && (ushort)(right._id - left._id) > 32768);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public static bool operator <=(MsgID left, MsgID right)
            {
                return (left._id <= right._id && (ushort)(right._id - left._id) <= 32768) || (left._id > right._id && (ushort)(left._id - right._id) > 32768);
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public static MsgID operator +(MsgID left, int right)
            {
                return new MsgID((ushort)(left._id + right));
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public static MsgID operator -(MsgID left, int right)
            {
                return new MsgID((ushort)(left._id - right));
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public static MsgID operator ++(MsgID msgID)
            {
                return new MsgID((ushort)(msgID._id + 1));
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public static MsgID operator --(MsgID msgID)
            {
                return new MsgID((ushort)(msgID._id - 1));
            }

            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
            public static int operator -(MsgID left, MsgID right)
            {
                if (Mathx.Abs(left._id - right._id) <= 32768)
                    return left._id - right._id;
                else
                    return (ushort)(left._id + 32768) - (ushort)(right._id + 32768);
            }
        }

        private partial struct SessionIPID
        {
            public SessionIPID(IPEndPoint endPoint, uint sessionID)
            {
                EndPoint = endPoint;
                SessionID = sessionID;
            }

            public override bool Equals(object obj)
            {
                return obj is SessionIPID && Equals((SessionIPID)obj);
            }

            public bool Equals(SessionIPID sid)
            {
                return EndPoint.Equals(sid.EndPoint) && SessionID == sid.SessionID;
            }

            public override int GetHashCode()
            {
                int hashcode = 17;
                hashcode = (hashcode * 23) + EndPoint.GetHashCode();
                hashcode = (hashcode * 23) + SessionID.GetHashCode();
                return hashcode;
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
    }
}
