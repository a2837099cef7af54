using System;
using System.IO;

namespace Halfling.Network
{
	/// <summary>
	/// Manages aliases for message serialization via a <see cref="Messenger"/>'s various serializer functionalities.
	/// </summary>
	/// <typeparam name="TData">The type of data that the aliases apply to.</typeparam>
	public abstract class AliasManager<TData>
	{
		/// <summary>
		/// Gets the byte length of an alias.
		/// </summary>
		public abstract int AliasByteLength { get; }

		/// <summary>
		/// Prepares a new <see cref="AliasManager{TData}"/> instance.
		/// </summary>
		protected AliasManager()
		{
		}

		/// <summary>
		/// Reads data from a <see cref="BinaryReader"/>.
		/// </summary>
		/// <param name="reader">Reads the data.</param>
		/// <param name="messengerID">The messenger the data came from.</param>
		/// <returns>The data that was read.</returns>
		public abstract TData Read(BinaryReader reader, MessengerID messengerID);

		/// <summary>
		/// Writes data to a <see cref="BinaryWriter"/>.
		/// </summary>
		/// <param name="writer">Writes the data.</param>
		/// <param name="data">The data to write.</param>
		/// <param name="messengerID">The messenger the data is going to.</param>
		/// <param name="mode">Properties of the send that will be forced. Should be changed to necessary modes.</param>
		public abstract void Write(BinaryWriter writer, TData data, MessengerID messengerID, ref TransmitMode mode);

		/// <summary>
		/// Creates a new <see cref="AliasManager{TData}"/> instance of the specified size.
		/// </summary>
		/// <param name="aliasSize">The byte size of the aliases used by this manager.</param>
		/// <param name="writeData">Called to write full masses of data synchronously.</param>
		/// <param name="readData">Called to read full masses of data </param>
		/// <returns>An <see cref="AliasManager{TData}"/> instance matching the specified size.</returns>
		public static AliasManager<TData> Create(AliasSize aliasSize, Action<BinaryWriter, TData> writeData, Func<BinaryReader, TData> readData)
		{
			switch (aliasSize)
			{
				case AliasSize.None:
					return new AliasManager0<TData>(writeData, readData);
				case AliasSize.Bits8:
					return new AliasManager8<TData>(writeData, readData);
				case AliasSize.Bits16:
					return new AliasManager16<TData>(writeData, readData);
				case AliasSize.Bits32:
					return new AliasManager32<TData>(writeData, readData);
				default:
					throw new NotSupportedException($"The specified alias size {aliasSize} is not supported.");
			}
		}
	}
}
