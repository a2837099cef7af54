/*
 * Sends and receives UDP datagrams through an optional IPv4 and an optional IPv6 UdpClient. The
 * constructor starts a receive loop on each socket it is given. Each finished receive copies its
 * bytes into a pooled MessageData, raises PacketReceivedAsync with the source endpoint, and puts
 * its SocketAsyncEventArgs back in a shared pool. If the receive finished asynchronously, the
 * handler then posts the next one. Sends choose the socket by the destination's address family and
 * reject payloads over MaxPacketSize.
 */
using Halfling.Collections;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Halfling.Network
{
  /// <summary>
  /// Platform-agnostic networking interface.
  /// </summary>
  public class NonVirtualSocket : IVirtualSocket, IDisposable
  {
    /// <summary>
    /// This limit caps both outgoing payloads and the buffer each receive is given.
    /// </summary>
    public int MaxPacketSize { get { return 1200; } }

    public event PacketReceiveHandler PacketReceivedAsync;

    /// <summary>
    /// Receive arguments are reused, so each one keeps its buffer and Completed subscription after
    /// it is first created.
    /// </summary>
    private readonly ConcurrentStack<SocketAsyncEventArgs> _socketAsyncEventArgsPool;

    private UdpClient _udpV4;
    private UdpClient _udpV6;
    /// <summary>
    /// When this is false, Close leaves both UdpClients open for whoever supplied them.
    /// </summary>
    private bool _ownsSockets;

    public NonVirtualSocket(UdpClient udpV4, UdpClient udpV6, bool ownsSockets)
    {
      _socketAsyncEventArgsPool = new ConcurrentStack<SocketAsyncEventArgs>();

      // Either socket may be null; only a supplied socket's address family is checked.
      if (udpV4 != null && udpV4.Client.AddressFamily != AddressFamily.InterNetwork)
        throw new ArgumentException("'udpV4' must use IPV4.", "udpV4");
      if (udpV6 != null && udpV6.Client.AddressFamily != AddressFamily.InterNetworkV6)
        throw new ArgumentException("'udpV6' must use IPV6.", "udpV6");

      _udpV4 = udpV4;
      _udpV6 = udpV6;
      _ownsSockets = ownsSockets;

      // The wildcard endpoint accepts datagrams from any address, and the receive replaces
      // RemoteEndPoint with the actual source.
      if (_udpV4 != null)
        this.ReceiveAsyncFrom(_udpV4.Client, new IPEndPoint(IPAddress.Any, 0));
      if (_udpV6 != null)
        this.ReceiveAsyncFrom(_udpV6.Client, new IPEndPoint(IPAddress.IPv6Any, 0));
    }

    void IDisposable.Dispose()
    {
      this.Close();
    }

    public void Close()
    {
      if (_ownsSockets)
      {
        _udpV4?.Close();
        _udpV6?.Close();
      }
    }

    public void SendPacket(MessageData data, IPEndPoint destination)
    {
      if (data == null)
        throw new ArgumentNullException("data");
      if (destination == null)
        throw new ArgumentNullException("destination");
      // data.Length counts only the written bytes, not the buffer capacity. GetBuffer below may be
      // longer, but only data.Length bytes are sent.
      if (data.Length > this.MaxPacketSize)
        throw new InvalidOperationException(string.Format(
          "Cannot send packets larger than {0} bytes. Attempted to send {1} bytes.", this.MaxPacketSize, data.Length));

      switch (destination.AddressFamily)
      {
        case AddressFamily.InterNetwork:
          if (_udpV4 != null)
            _udpV4.Send(data.GetStream().GetBuffer(), data.Length, destination);
          else
            throw new InvalidOperationException("Attempting to send to a IPV4 address but we have no IPV4 socket.");
          break;
        case AddressFamily.InterNetworkV6:
          if (_udpV6 != null)
            _udpV6.Send(data.GetStream().GetBuffer(), data.Length, destination);
          else
            throw new InvalidOperationException("Attempting to send to a IPV6 address but we have tno IPV6 socket.");
          break;
        default:
          throw new NotSupportedException(string.Format("IP address family '{0}' is not supported.", destination.AddressFamily));
      }
    }

    private void ReceiveAsyncFrom(Socket socket, IPEndPoint receiveFrom)
    {
      bool willRaiseEvent;
      SocketAsyncEventArgs socketAsyncEventArgs;
      // ReceiveFromAsync returns false when it completes at once, and then Completed is not
      // raised. The handler is therefore called directly with a null sender, and the loop posts
      // another receive until one stays pending.
      do
      {
        if (!_socketAsyncEventArgsPool.TryPop(out socketAsyncEventArgs))
        {
          socketAsyncEventArgs = new SocketAsyncEventArgs();
          socketAsyncEventArgs.SetBuffer(new byte[MaxPacketSize], 0, MaxPacketSize);
          socketAsyncEventArgs.Completed += OnReceivedAsync;
        }

        socketAsyncEventArgs.RemoteEndPoint = receiveFrom;
        // UserToken keeps the wildcard endpoint, because RemoteEndPoint is overwritten with the
        // sender's address and the next receive needs the wildcard again.
        socketAsyncEventArgs.UserToken = receiveFrom;

        willRaiseEvent = !socket.ReceiveFromAsync(socketAsyncEventArgs);
        if (willRaiseEvent)
          this.OnReceivedAsync(null, socketAsyncEventArgs);
      } while (willRaiseEvent);
    }

    private void OnReceivedAsync(object sender, SocketAsyncEventArgs e)
    {
      IPEndPoint receiveFrom = (IPEndPoint)e.UserToken;

      try
      {
        switch (e.SocketError)
        {
          case SocketError.Success:
            // The bytes are copied out because the receive buffer goes back to the pool in the
            // finally block. The copy is disposed once the handlers return.
            using (MessageData data = MessageData.Alloc(e.Buffer, e.Offset, e.BytesTransferred))
            {
              this.PacketReceivedAsync?.Invoke(data, (IPEndPoint)e.RemoteEndPoint);
            }
            break;
          case SocketError.OperationAborted:
            // Returning here skips the restart below, but the finally block still returns e to the
            // pool.
            return;
          // These errors are dropped, and receiving carries on as usual.
          case SocketError.MessageSize:
          case SocketError.NetworkReset:
          case SocketError.ConnectionReset:
            break;
          default:
            break;
        }
      }
      finally
      {
        _socketAsyncEventArgsPool.Push(e);
      }

      // Sender is null only for receives that finished at once, where the loop in ReceiveAsyncFrom
      // already posts the next receive. Restarting here as well would start a second loop on the
      // same socket.
      if (sender != null)
      {
        this.ReceiveAsyncFrom((Socket)sender, receiveFrom);
      }
    }
  }
}
