/*
 * Turns a reliable channel into a byte stream with flow control. Written bytes collect in an
 * outgoing buffer and go out in chunks of at most the ideal message length. Each message carries
 * its payload followed by two ints that acknowledge what this side has received so far. The
 * receive handler appends payloads to an incoming buffer that Read drains, updates the confirmed
 * counters from the trailing ints, and then flushes again, so pending output is driven by incoming
 * acknowledgements once MaxTransitingBytes is reached.
 */
using System;
using System.IO;
using System.Linq;

namespace Halfling.Network
{
	/// <summary>
	///     Provides a <see cref="Stream"/> interface for a <see cref="IChannel"/>.
	/// </summary>
	public class ChannelStream : Stream
	{
		public override bool CanRead
		{
			get
			{
				return true;
			}
		}
		public override bool CanWrite
		{
			get
			{
				return true;
			}
		}
		public override bool CanSeek
		{
			get
			{
				return false;
			}
		}
		public override long Length
		{
			get
			{
				throw new NotSupportedException();
			}
		}
		public override long Position
		{
			get
			{
				throw new NotSupportedException();
			}
			set
			{
				throw new NotSupportedException();
			}
		}
		public int BytesSent { get; private set; }
		public int BytesSentConfirmed { get; private set; }
		public int BytesReceived { get; private set; }
		public int MaxTransitingBytes { get; set; }
		/// <summary>
		/// After each Flush the buffer holds only unsent bytes, so its whole length is the unsent
		/// count.
		/// </summary>
		public int UnsentBytes { get { return (int)_outBuf.Length; } }
		public int UnreadBytes { get { return (int)(_inBuf.Length - _inBuf.Position); } }

		private readonly IChannel _channel;
		private readonly bool _leaveOpen;
		private readonly int _idealMessageLength;
		private readonly MemoryStream _outBuf = new MemoryStream();
		private readonly MemoryStream _inBuf = new MemoryStream();
		private int _totalBytesSent;
		private int _totalBytesSentConfirmed;
		private int _totalBytesReceived;
		private bool _disposed;

		public ChannelStream(IChannel channel, bool leaveOpen = false)
		{
			if (channel == null)
				throw new ArgumentNullException("channel");
			// Caps bytes sent but not yet acknowledged at 10 KB by default; Flush stops sending
			// once the gap reaches it.
			MaxTransitingBytes = 10 * 1024;
			_channel = channel;
			_leaveOpen = leaveOpen;

			_channel.MessageReceived += OnMessageReceived;
			// Leaves room for the two int trailers, so an ideal length of 1024 gives 1016 payload
			// bytes per message.
			_idealMessageLength = _channel.GetIdealMessageLength(TransmitMode.Reliable) - sizeof(int) - sizeof(int);
		}

		public override void Flush()
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);
			Flush(true, false);
		}
		public override int Read(byte[] buffer, int offset, int count)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);
			return _inBuf.Read(buffer, offset, count);
		}
		public override int ReadByte()
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);
			return _inBuf.ReadByte();
		}
		public override void Write(byte[] buffer, int offset, int count)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);
			_outBuf.Write(buffer, offset, count);
			// Sends only full-sized chunks here; partial data waits for an explicit Flush or an
			// incoming message.
			Flush(false, false);
		}
		public override void WriteByte(byte value)
		{
			if (_disposed)
				throw new ObjectDisposedException(GetType().FullName);
			_outBuf.WriteByte(value);
			Flush(false, false);
		}
		public override long Seek(long offset, SeekOrigin origin)
		{
			throw new NotSupportedException();
		}
		public override void SetLength(long value)
		{
			throw new NotSupportedException();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && !_disposed)
			{
				_channel.MessageReceived -= OnMessageReceived;
				if (!_leaveOpen)
					_channel.Close();
				_disposed = true;
			}
		}

		/// <summary>
		///     Sends out bytes currently enqueued via Write, as long as not too many
		///     bytes are in transit (see <see cref="MaxTransitingBytes"/>).
		/// </summary>
		/// <param name="force">
		///     If true, partially filled messages are sent too; otherwise only
		///     messages of the ideal length are sent.
		/// </param>
		/// <param name="forceOneMessage">
		///     If true, at least one message is sent, even if it carries no data or
		///     too many bytes are in transit.
		/// </param>
		private void Flush(bool force, bool forceOneMessage)
		{
			// Position marks how many bytes have been taken for sending; the loop condition and
			// the compaction below both read it that way.
			_outBuf.Position = 0;
			while (forceOneMessage || (((_outBuf.Length - _outBuf.Position) >= (force ? 1 : _idealMessageLength)) && (_totalBytesSent - _totalBytesSentConfirmed) < MaxTransitingBytes))
			{
				var bytesToSend = (int)Math.Min(_idealMessageLength, _outBuf.Length - _outBuf.Position);
				using (var message = MessageData.GetRecycled(_outBuf, bytesToSend))
				{
					var writer = message.GetWriter(true);
					// Moves to the end of the payload so the two acknowledgement ints are appended
					// after it.
					message.GetStream(true).Position = message.Length;
					writer.Write(BytesReceived);
					writer.Write(_totalBytesReceived);
					_channel.SendMessage(message, TransmitMode.Reliable);
					BytesSent += bytesToSend;
					// BytesSent counts payload only, while _totalBytesSent adds the 8 trailer
					// bytes, e.g. 100 payload bytes add 100 and 108; the window check uses the
					// totals.
					_totalBytesSent += message.Length;
				}
				forceOneMessage = false;
			}

			// Shifts unsent bytes to the front, e.g. Length 2500 with Position 2032 leaves 468
			// bytes at offset 0.
			if ((_outBuf.Position > 0) && (_outBuf.Length > 0))
			{
				var newLength = _outBuf.Length - _outBuf.Position;
				var data = _outBuf.GetBuffer();
				Array.Copy(data, _outBuf.Position, data, 0, newLength);
				_outBuf.SetLength(newLength);
			}
			// Later writes append after the unsent bytes.
			_outBuf.Position = _outBuf.Length;
		}
		private void OnMessageReceived(object sender, MessageReceivedEventArgs e)
		{
			// Drops bytes Read has already consumed before appending new data.
			if ((_inBuf.Position > 0) && (_inBuf.Length > 0))
			{
				var newLength = _inBuf.Length - _inBuf.Position;
				var data = _inBuf.GetBuffer();
				Array.Copy(data, _inBuf.Position, data, 0, newLength);
				_inBuf.SetLength(newLength);
			}
			_inBuf.Position = _inBuf.Length;

			var message = e.Message.Data;
			// Everything except the last 8 bytes is payload.
			var len = message.Length - sizeof(int) - sizeof(int);

			var stream = message.GetStream(true);
			_inBuf.Write(stream.GetBuffer(), 0, len);

			// Skips the payload so the reader starts at the two trailer ints.
			stream.Position += len;
			BytesReceived += len;
			_totalBytesReceived += message.Length;

			var reader = message.GetReader(false);

			var bytesSent = reader.ReadInt32();
			// Max keeps the counters from moving backwards if a smaller acknowledgement arrives.
			BytesSentConfirmed = Math.Max(BytesSentConfirmed, bytesSent);

			var totalBytesSent = reader.ReadInt32();
			_totalBytesSentConfirmed = Math.Max(_totalBytesSentConfirmed, totalBytesSent);

			// Read resumes at the first unread byte, now at offset 0.
			_inBuf.Position = 0;
			// Sends partial data when less than one full message is buffered, and sends at least
			// one message when everything sent has been acknowledged, so this side's
			// acknowledgements still reach the peer.
			Flush(_outBuf.Length < _idealMessageLength, (_totalBytesSent - _totalBytesSentConfirmed) == 0);
		}
	}
}
