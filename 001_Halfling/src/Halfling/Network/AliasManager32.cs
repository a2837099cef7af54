using System;
using System.Collections.Generic;
using System.IO;

namespace Halfling.Network
{
	/// <summary>
	/// An <see cref="AliasManager{TData}"/> with 32 bit (four byte) aliases.
	/// </summary>
	/// <typeparam name="TData">The type of data the aliases represent.</typeparam>
	public partial class AliasManager32<TData> : AliasManager<TData>
	{
		/// <summary>
		/// Gets the byte length of an alias.
		/// </summary>
		public override int AliasByteLength => 4;

		/// <summary>
		/// Creates a new <see cref="AliasManager32{TData}"/> instance.
		/// </summary>
		/// <param name="writeData">Called to write full masses of data synchronously.</param>
		/// <param name="readData">Called to read full masses of data </param>
		public AliasManager32(Action<BinaryWriter, TData> writeData, Func<BinaryReader, TData> readData)
		{
			_connections = new Dictionary<MessengerID, AliasInfo>();

			_writeData = writeData ?? throw new ArgumentNullException(nameof(writeData));
			_readData = readData ?? throw new ArgumentNullException(nameof(readData));
		}

		/// <summary>
		/// Reads data from a <see cref="BinaryReader"/>.
		/// </summary>
		/// <param name="reader">Reads the data.</param>
		/// <param name="messengerID">The messenger the data came from.</param>
		/// <returns>The data that was read.</returns>
		public override TData Read(BinaryReader reader, MessengerID messengerID)
		{
			if (reader == null)
				throw new ArgumentNullException(nameof(reader));

			if (!_connections.TryGetValue(messengerID, out AliasInfo info))
				_connections.Add(messengerID, info = new AliasInfo());

			return info.ReadData(reader, this);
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

			if (!_connections.TryGetValue(messengerID, out AliasInfo info))
				_connections.Add(messengerID, info = new AliasInfo());

			info.WriteData(writer, data, ref mode, this);
		}

		private partial class AliasInfo
		{
			public TData ReadData(BinaryReader reader, AliasManager32<TData> manager)
			{
				uint alias = reader.ReadUInt32();
				if (alias != uint.MaxValue)
					return _remoteAliases[alias];

				uint newAlias = reader.ReadUInt32();

				TData data = manager._readData(reader);
				_remoteAliases[newAlias] = data;
				return data;
			}

			public void WriteData(BinaryWriter writer, TData data, ref TransmitMode mode, AliasManager32<TData> manager)
			{
				if (_localAliases.TryGetValue(data, out LinkedListNode<KeyValuePair<uint, TData>> llNode))
				{
					writer.Write(llNode.Value.Key);

					_localLRU.Remove(llNode);
					_localLRU.AddFirst(llNode);

					return;
				}

				uint alias;
				if (_localAliases.Count < uint.MaxValue)
				{
					alias = (uint)_localAliases.Count;
				}
				else
				{
					// We've run out of aliases so replace the least recently used one.

					LinkedListNode<KeyValuePair<uint, TData>> last = _localLRU.Last;
					_localLRU.RemoveLast();

					alias = last.Value.Key;
					_localAliases.Remove(last.Value.Value);
				}

				llNode = _localLRU.AddFirst(new KeyValuePair<uint, TData>(alias, data));
				_localAliases.Add(data, llNode);

				writer.Write(uint.MaxValue);
				writer.Write(alias);

				manager._writeData(writer, data);

				mode = TransmitMode.Reliable;
			}

			public AliasInfo()
			{
				_remoteAliases = new Dictionary<uint, TData>();
				_localAliases = new Dictionary<TData, LinkedListNode<KeyValuePair<uint, TData>>>();
				_localLRU = new LinkedList<KeyValuePair<uint, TData>>();
			}
		}
	}
}
