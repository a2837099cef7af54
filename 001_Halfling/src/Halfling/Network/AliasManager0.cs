using System;
using System.IO;

namespace Halfling.Network
{
	/// <summary>
	/// An <see cref="AliasManager{TData}"/> with no aliasing.
	/// </summary>
	/// <typeparam name="TData">The type of data sent using this manager.</typeparam>
	public partial class AliasManager0<TData> : AliasManager<TData>
	{
		/// <summary>
		/// Gets the byte length of an alias.
		/// </summary>
		public override int AliasByteLength => 0;

		/// <summary>
		/// Creates a new <see cref="AliasManager0{TData}"/> instance.
		/// </summary>
		/// <param name="writeData">Called to write full masses of data synchronously.</param>
		/// <param name="readData">Called to read full masses of data </param>
		public AliasManager0(Action<BinaryWriter, TData> writeData, Func<BinaryReader, TData> readData)
		{
			_writeData = writeData ?? throw new ArgumentNullException(nameof(writeData));
			_readData = readData ?? throw new ArgumentNullException(nameof(readData));
		}

		/// <summary>
		/// Reads a data from a <see cref="BinaryReader"/>.
		/// </summary>
		/// <param name="reader">Reads the data.</param>
		/// <param name="messengerID">The messenger the data came from.</param>
		/// <returns>The data that was read.</returns>
		public override TData Read(BinaryReader reader, MessengerID messengerID)
		{
			if (reader == null)
				throw new ArgumentNullException(nameof(reader));

			return _readData(reader);
		}

		/// <summary>
		/// Writes data to a <see cref="BinaryWriter"/>.
		/// </summary>
		/// <param name="writer">Writes the data.</param>
		/// <param name="data">The data to write.</param>
		/// <param name="messengerID">The messenger the data is going to.</param>
		/// <param name="mode">Properties of the send that will be forced. Should be changed to necessary modes.</param>
		public override void Write(BinaryWriter writer, TData data, MessengerID messengerID, ref TransmitMode mode)
		{
			if (writer == null)
				throw new ArgumentNullException(nameof(writer));

			_writeData(writer, data);
		}
	}
}
