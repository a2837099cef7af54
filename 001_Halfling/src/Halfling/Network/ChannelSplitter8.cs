using System;
using System.IO;

namespace Halfling.Network
{
	/// <summary>
	///     Adds support for logically multiplexing a <see cref="IChannel"/> by taking a
	///     1-byte identifier and prefixing the identifier to each message sent and
	///     received.
	/// </summary>
	/// <seealso cref="IChannel"/>
	/// <seealso cref="ChannelMultiplexer"/>
	public class ChannelSplitter8 : ChannelSplitter<byte>
	{
		/// <summary>
		///     Next temporary channel ID.
		/// </summary>
		private byte _nextChannelID = 0;

		/// <summary>
		///     Initializes a new instance of the <see cref="ChannelSplitter8"/> class.
		/// </summary>
		/// <param name="baseChannel">
		///     The <see cref="IChannel"/> to be wrapped by this class.
		/// </param>
		/// <param name="initialChannels">
		///     The number of initial temporary channels to open on the base channel.
		/// </param>
		/// <exception cref="ArgumentNullException">
		///     <paramref name="baseChannel"/> is null.
		/// </exception>
		/// <exception cref="ArgumentOutOfRangeException">
		///     <paramref name="initialChannels"/> is less than 0
		/// </exception>
		public ChannelSplitter8(IChannel baseChannel, int initialChannels = 0)
			: base(baseChannel, initialChannels)
		{

		}

		#region ChannelSplitter<byte> Members
		/// <summary>
		///     Returns the next temporary channel identifier that is available, and
		///     then assumes it is being used.
		/// </summary>
		/// <returns>
		///     A channel identifier.
		/// </returns>
		protected override byte GetNextChannelID()
		{
			return _nextChannelID++;
		}

		/// <summary>
		///     Reads a channel identifier from a binary stream.
		/// </summary>
		/// <param name="reader">
		///     The binary stream to read from.
		/// </param>
		/// <returns>
		///     The channel identifier that was read.
		/// </returns>
		protected override byte ReadIdentifier(BinaryReader reader)
		{
			return reader.ReadByte();
		}

		/// <summary>
		///     Writes a channel identifier to a binary stream.
		/// </summary>
		/// <param name="writer">
		///     The binary stream to write to.
		/// </param>
		/// <param name="id">
		///     The channel identifier to be written.
		/// </param>
		protected override void WriteIdentifier(BinaryWriter writer, byte id)
		{
			writer.Write(id);
		}

		/// <summary>
		///     Returns the size in bytes of a single serialized channel identifier.
		/// </summary>
		protected override int GetIdentifierSize()
		{
			return 1;
		}
		#endregion
	}
}
