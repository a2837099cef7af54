using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;

#pragma warning disable IDE0060 // Unused parameters are for future use.

namespace Halfling.Network
{
	/// <summary>
	/// A <see cref="UdpClient"/>-like that doesn't support virtual connections.
	/// </summary>
	public partial class NonVirtualSocket : IDisposable
	{
		/// <summary>
		/// Triggered when a new message is received.
		/// </summary>
		public event PacketReceiveHandler PacketReceivedAsync;

		/// <summary>
		/// Gets the maximum allowed size of a single packet.
		/// </summary>
		public int MaxPacketSize
		{
			get => 1200;
		}

		/// <summary>
		/// Creates a new <see cref="NonVirtualSocket"/>.
		/// </summary>
		/// <param name="udpV4">The IPV4 socket to use.</param>
		/// <param name="udpV6">The IPV6 socket to use.</param>
		/// <param name="ownsSockets">True if the <see cref="NonVirtualSocket"/> is responsible for closing the specified sockets.</param>
		public NonVirtualSocket(UdpClient udpV4, UdpClient udpV6, bool ownsSockets)
		{
			_socketAsyncEventArgsPool = new ConcurrentStack<SocketAsyncEventArgs>();

			if (udpV4 != null && udpV4.Client.AddressFamily != AddressFamily.InterNetwork)
				throw new ArgumentException($"'{nameof(udpV4)}' must use IPV4.", nameof(udpV4));

			if (udpV6 != null && udpV6.Client.AddressFamily != AddressFamily.InterNetworkV6)
				throw new ArgumentException($"'{nameof(udpV6)}' must use IPV6.", nameof(udpV6));

			_udpV4 = udpV4;
			_udpV6 = udpV6;
			_ownsSockets = ownsSockets;

			if (_udpV4 != null)
				ReceiveAsyncFrom(_udpV4.Client, new IPEndPoint(IPAddress.Any, 0));

			if (_udpV6 != null)
				ReceiveAsyncFrom(_udpV6.Client, new IPEndPoint(IPAddress.IPv6Any, 0));
		}

		void IDisposable.Dispose() => Close();

		/// <summary>
		/// Closes all underlying Sockets.
		/// </summary>
		public void Close()
		{
			if (_ownsSockets)
			{
				_udpV4?.Close();
				_udpV6?.Close();
			}
		}

		/// <summary>
		/// Sends a message to the specified destination address.
		/// </summary>
		/// <param name="data">The data to send.</param>
		/// <param name="destination">The remote address to receive the message.</param>
		public void SendPacket(MessageData data, IPEndPoint destination)
		{
			if (data == null)
				throw new ArgumentNullException(nameof(data));
			if (destination == null)
				throw new ArgumentNullException(nameof(destination));

			if (data.Length > MaxPacketSize)
				throw new InvalidOperationException($"Cannot send packets larger than {MaxPacketSize} bytes. Attempted to send {data.Length} bytes.");

			switch (destination.AddressFamily)
			{
				case AddressFamily.InterNetwork:
					if (_udpV4 == null)
						throw new InvalidOperationException("Attempting to send to a IPV4 address but we have no IPV4 socket.");

					_udpV4.Send(data.GetStream(true).GetBuffer(), data.Length, destination);
					break;

				case AddressFamily.InterNetworkV6:
					if (_udpV6 == null)
						throw new InvalidOperationException("Attempting to send to a IPV6 address but we have tno IPV6 socket.");

					_udpV6.Send(data.GetStream(true).GetBuffer(), data.Length, destination);
					break;

				default:
					throw new NotSupportedException($"IP address family '{destination.AddressFamily}' is not supported.");
			}
		}

		private void ReceiveAsyncFrom(Socket socket, IPEndPoint receiveFrom)
		{
			bool completedSynchronously;
			do
			{
				if (!_socketAsyncEventArgsPool.TryPop(out SocketAsyncEventArgs eventArgs))
				{
					eventArgs = new SocketAsyncEventArgs();
					eventArgs.SetBuffer(new byte[MaxPacketSize], 0, MaxPacketSize);
					eventArgs.Completed += OnReceivedAsync;
				}

				eventArgs.RemoteEndPoint = receiveFrom;
				eventArgs.UserToken = receiveFrom;
				completedSynchronously = !socket.ReceiveFromAsync(eventArgs);
				if (completedSynchronously)
					OnReceivedAsync(null, eventArgs);
			}
			while (completedSynchronously);
		}

		private void OnReceivedAsync(object sender, SocketAsyncEventArgs e)
		{
			IPEndPoint receivedFrom = (IPEndPoint)e.UserToken;
			try
			{
				switch (e.SocketError)
				{
					case SocketError.Success:
						using (MessageData data = MessageData.Alloc(e.Buffer, e.Offset, e.BytesTransferred))
							PacketReceivedAsync?.Invoke(data, (IPEndPoint)e.RemoteEndPoint);
						break;

					case SocketError.OperationAborted:
						return;

					case SocketError.MessageSize:
						// Datagrams larger than the receive buffer are dropped.
						break;

					case SocketError.NetworkReset:
					case SocketError.ConnectionReset:
						// "If there is nothing listening on the remote host:port, it will respond with ICMP Port Unreachable and windows will release the socket."
						break;

					default:
						break;
				}
			}
			finally
			{
				_socketAsyncEventArgsPool.Push(e);
			}

			if (sender != null)
				ReceiveAsyncFrom((Socket)sender, receivedFrom);
		}
	}
}
