#region Using Statements

using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using Halfling.Timing;

#endregion

namespace Halfling.Network
{
	/// <summary>
	/// The rest of NetworkMessenger: its state, settings and the parameterless constructor that every other one chains to.
	/// A NetworkMessenger made with it has no socket until InitializeNetworking is called; until then it sends and
	/// receives through local connections only.
	/// </summary>
	public partial class NetworkMessenger
	{
		#region Constants
		/// <summary>
		/// Bytes that the IP and UDP headers add to each packet (IPv4 20 + UDP 8), counted in the traffic figures.
		/// </summary>
		const int IP_UDP_HEADER_LENGTH = 28;
		#endregion

		#region Variables
		readonly object _lockObj = new object();

		IVirtualSocket _socket;
		IVirtualSocket _broadcastSocket;
		bool _ownsSockets;
		InternalBroadcaster _broadcaster;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the state of this messenger's networking.
		/// </summary>
		public NetworkMessengerState State { get; private set; }

		/// <summary>
		/// Gets the application ID that packets are stamped with (0 while networking is not initialized).
		/// </summary>
		public int ApplicationID { get; private set; }

		/// <summary>
		/// Gets the local port that the socket is bound to (0 while networking is not initialized).
		/// </summary>
		public int Port { get; private set; }

		/// <summary>
		/// Gets this host's IPv4 address (null while networking is not initialized).
		/// </summary>
		public IPAddress IPV4Address { get; private set; }

		/// <summary>
		/// Gets this host's IPv6 address (null while networking is not initialized).
		/// </summary>
		public IPAddress IPV6Address { get; private set; }

		/// <summary>
		/// Gets the open RemoteConnections.
		/// </summary>
		public RemoteConnectionManager RemoteConnections { get; private set; }

		/// <summary>
		/// Gets the total number of bytes sent, headers included.
		/// </summary>
		public long TotalBytesSent { get; private set; }

		/// <summary>
		/// Gets the total number of bytes received, headers included.
		/// </summary>
		public long TotalBytesReceived { get; private set; }

		/// <summary>
		/// Gets the number of bytes sent during the last second.
		/// </summary>
		public long CurrentBytesSentPerSecond { get; private set; }

		/// <summary>
		/// Gets the number of bytes received during the last second.
		/// </summary>
		public long CurrentBytesReceivedPerSecond { get; private set; }

		/// <summary>
		/// Gets the fraction of unreliable messages that were lost during the last second.
		/// </summary>
		public float CurrentUnreliableMessageLossRate { get; private set; }

		/// <summary>
		/// Gets or sets the shortest wait before an unacknowledged reliable message is sent again.
		/// </summary>
		public Time ResendDelayMin { get; set; }

		/// <summary>
		/// Gets or sets the longest wait before an unacknowledged reliable message is sent again
		/// (also used while the latency is not known yet).
		/// </summary>
		public Time ResendDelayMax { get; set; }

		/// <summary>
		/// Gets or sets the resend wait as a multiple of the connection's latency.
		/// </summary>
		public float ResendDelayLatencyFraction { get; set; }
		#endregion

		#region Lifetime
		/// <summary>
		/// Creates a NetworkMessenger whose networking is not initialized: it opens no socket until InitializeNetworking is called.
		/// </summary>
		public NetworkMessenger()
		{
			_receivedPackets = new ConcurrentQueue<(MessageData data, IPEndPoint sender)>();
			_connectionsByID = new Dictionary<MessengerID, InternalRemoteConnection>();
			_connectionsByEP = new Dictionary<IPEndPoint, InternalRemoteConnection>();
			_sessions = new Dictionary<SessionIPID, SessionState>();
			_deadSessions = new Dictionary<SessionIPID, Time>();
			_pendingConnections = new List<PendingConnection>();
			_crc = new Graphics.Crc32Algorithm();

			RemoteConnections = new RemoteConnectionManager(this);
			State = NetworkMessengerState.NotInitialized;

			ResendDelayMin = 0.05f;
			ResendDelayMax = 1.0f;
			ResendDelayLatencyFraction = 1.5f;

			_lastSentResetTime = ClockTime;
			_lastReceivedResetTime = ClockTime;
		}
		#endregion

		private partial class InternalRemoteConnection
		{
			#region Constants
			/// <summary>
			/// The number of returned pings that the latency is averaged over.
			/// </summary>
			const int MAX_PING_MEMORY = 8;
			#endregion

			#region Variables
			readonly SessionState _ss;
			readonly Queue<Message> _receivedMessages;
			readonly Queue<Time> _returnedPings;
			readonly Time _timeOpened;
			Time _totalElapsedPingTime;
			Time _latency;
			#endregion

			#region Properties
			/// <summary>
			/// Gets the session (end point and session ID) that this connection runs over.
			/// </summary>
			public SessionIPID SessionIPID { get; private set; }

			/// <summary>
			/// Gets or sets when the last ping was sent over this connection.
			/// </summary>
			public Time LastPingSentTime { get; set; }
			#endregion

			#region Lifetime
			public InternalRemoteConnection(SessionState ss, MessengerID id, SessionIPID sessionIPID, NetworkMessenger localMessenger)
				: base(id, sessionIPID.EndPoint, localMessenger)
			{
				_ss = ss;
				SessionIPID = sessionIPID;
				_receivedMessages = new Queue<Message>();
				_returnedPings = new Queue<Time>();
				_timeOpened = localMessenger.ClockTime;
				_totalElapsedPingTime = 0f;
				_latency = Time.NaN;
				LastPingSentTime = localMessenger.ClockTime;
			}
			#endregion
		}
	}

	/// <summary>
	/// Collection helpers that the NetworkMessenger uses.
	/// </summary>
	static class NetworkCollectionExtensions
	{
		/// <summary>
		/// Finds the first item that matches; tells whether there was one.
		/// </summary>
		public static bool TryFind<T>(this List<T> list, Predicate<T> match, out T result)
		{
			int index = list.FindIndex(match);
			result = index >= 0 ? list[index] : default(T);
			return index >= 0;
		}

		/// <summary>
		/// Removes every item that matches; returns how many were removed.
		/// </summary>
		public static int RemoveAll<T>(this LinkedList<T> list, Predicate<T> match)
		{
			int removed = 0;
			var node = list.First;
			while (node != null)
			{
				var next = node.Next;
				if (match(node.Value))
				{
					list.Remove(node);
					removed++;
				}
				node = next;
			}
			return removed;
		}
	}
}
