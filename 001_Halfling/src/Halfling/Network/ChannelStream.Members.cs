#region Using Statements

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;

#endregion

namespace Halfling.Network
{
	/// <summary>
	/// The rest of ChannelStream: its buffers, counters and constructor.
	/// </summary>
	public partial class ChannelStream
	{
		#region Variables
		readonly IChannel _channel;
		readonly bool _leaveOpen;
		readonly int _idealMessageLength;
		readonly MemoryStream _outBuf = new MemoryStream();
		readonly MemoryStream _inBuf = new MemoryStream();
		int _totalBytesSent;
		int _totalBytesSentConfirmed;
		int _totalBytesReceived;
		bool _disposed;
		#endregion

		#region Properties
		/// <summary>
		/// Gets the number of stream bytes sent.
		/// </summary>
		public int BytesSent { get; private set; }

		/// <summary>
		/// Gets the number of stream bytes that the other end confirmed it received.
		/// </summary>
		public int BytesSentConfirmed { get; private set; }

		/// <summary>
		/// Gets the number of stream bytes received.
		/// </summary>
		public int BytesReceived { get; private set; }

		/// <summary>
		/// Gets or sets how many sent bytes may be unconfirmed before sending waits.
		/// </summary>
		public int MaxTransitingBytes { get; set; }
		#endregion

		#region Constructors
		/// <summary>
		/// Creates a stream over the given channel.
		/// </summary>
		/// <param name="channel">The channel to send and receive the stream's bytes through.</param>
		/// <param name="leaveOpen">Whether the channel stays open when the stream is disposed.</param>
		public ChannelStream(IChannel channel, bool leaveOpen = false)
		{
			if (channel == null) throw new ArgumentNullException(nameof(channel));

			MaxTransitingBytes = 10 * 1024;
			_channel = channel;
			_leaveOpen = leaveOpen;
			_channel.MessageReceived += OnMessageReceived;
			_idealMessageLength = _channel.GetIdealMessageLength(TransmitMode.Reliable) - sizeof(int) - sizeof(int);
		}
		#endregion
	}
}
