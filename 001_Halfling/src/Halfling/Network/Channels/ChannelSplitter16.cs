using System.IO;

namespace Halfling.Network
{
	/// <summary>
	/// Splits a channel into over 65,000 sub-channels.
	/// </summary>
	public class ChannelSplitter16 : ChannelSplitter<short>
	{
		/// <summary>
		/// Creates a new <see cref="ChannelSplitter16"/>.
		/// </summary>
		/// <param name="baseChannel">The channel to split.</param>
		/// <param name="initialChannels">The number of channels to try to create at once.</param>
		public ChannelSplitter16(IChannel baseChannel, int initialChannels = 0) : base(baseChannel, initialChannels) => _nextChannelID = short.MinValue;

		/// <summary>
		/// Gets the next valid channel identifier.
		/// </summary>
		/// <returns>The next valid channel identifier.</returns>
		protected override short GetNextChannelID() => _nextChannelID++;

		/// <summary>
		/// Reads an ID using the specified reader.
		/// </summary>
		/// <param name="reader">The reader to use.</param>
		/// <param name="msg">The message containing this ID.</param>
		/// <returns>The next ID.</returns>
		protected override short ReadIdentifier(BinaryReader reader, Message msg) => reader.ReadInt16();

		/// <summary>
		/// Writes an ID using the specified writer.
		/// </summary>
		/// <param name="writer">The writer to write to.</param>
		/// <param name="id">The id to write.</param>
		/// <param name="streamIndex">The stream index used.</param>
		/// <remarks>Allows setting the stream index used for the serialization, needed because messages could exceed the stream index limit if sent with other data.</remarks>
		protected override void WriteIdentifier(BinaryWriter writer, short id, ref byte streamIndex) => writer.Write(id);

		/// <summary>
		/// Gets the number of bytes required to store an ID.
		/// </summary>
		/// <returns>The number of bytes required to store an ID.</returns>
		protected override int GetIdentifierSize() => 2;
	}
}
