using System;
using System.Collections.Generic;
using System.IO;

namespace Halfling.Network
{
	/// <summary>
	///     Alias managers that transparently compress <see cref="TData"/>.
	/// </summary>
	/// <typeparam name="TData">
	///     The type of data to be aliased and compressed.
	/// </typeparam>
	public class AliasManager8<TData> : AliasManager<TData>
	{
		#region AliasManager<TData> Members
		/// <summary>
		///     Returns the number of bytes required to store an alias.
		/// </summary>
		public override int AliasByteLength
		{
			get
			{
				return 1;
			}
		}
		#endregion
		/// <summary>
		///     A dictionary that maps connection IDs to alias info objects.
		/// </summary>
		private readonly Dictionary<ConnectionID, AliasInfo> _connections = new Dictionary<ConnectionID, AliasInfo>();
		/// <summary>
		///     A procedure to write data to a binary stream.
		/// </summary>
		private readonly Action<BinaryWriter, TData> _writeData;
		/// <summary>
		///     A function to read data from a binary stream.
		/// </summary>
		private readonly Func<BinaryReader, TData> _readData;
		/// <summary>
		///     Initializes a new instance of the <see cref="AliasManager8{TData}"/> class.
		/// </summary>
		/// <param name="writeData">
		///     A procedure used to write data to a binary stream.
		/// </param>
		/// <param name="readData">
		///     A function used to read data from a binary stream.
		/// </param>
		/// <see cref="ArgumentNullException"><paramref name="writeData"/> is null.</see>
		/// <see cref="ArgumentNullException"><paramref name="readData"/> is null.</see>
		public AliasManager8(Action<BinaryWriter, TData> writeData, Func<BinaryReader, TData> readData)
		{
			if (writeData == null)
				throw new ArgumentNullException("writeData");
			if (readData == null)
				throw new ArgumentNullException("readData");
			_writeData = writeData;
			_readData = readData;
		}

		#region AliasManager<TData> Members
		/// <summary>
		///     Reads and unpacks a value from a <see cref="BinaryReader"/>.
		/// </summary>
		/// <param name="reader">
		///     The <see cref="BinaryReader"/> to read from.
		/// </param>
		/// <param name="connectionID">
		///     The <see cref="ConnectionID"/> of the remote connection that the data
		///     came from.
		/// </param>
		/// <returns>
		///     The packed value.
		/// </returns>
		/// <exception cref="ArgumentNullException">
		///     <paramref name="reader"/> is null.
		/// </exception>
		/// <seealso cref="AliasManager{TData}.Write"/>
		public override TData Read(BinaryReader reader, ConnectionID connectionID)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			AliasInfo connInfo;
			if (!_connections.TryGetValue(connectionID, out connInfo))
				_connections.Add(connectionID, connInfo = new AliasInfo());

			return connInfo.ReadData(reader, this);
		}
		/// <summary>
		///     Packs and writes a value to a <see cref="BinaryWriter"/>.
		/// </summary>
		/// <param name="writer">
		///     The <see cref="BinaryWriter"/> to write to.
		/// </param>
		/// <param name="data">
		///     The value to be packed.
		/// </param>
		/// <param name="connectionID">
		///     The <see cref="ConnectionID"/> of the remote connection that the data
		///     will be sent to.
		/// </param>
		/// <param name="mode">
		///     The reliability mode currently being used for calls to this method.
		///     If this method performs a reliable write for metadata, then the mode
		///     should be promoted to reliable.
		/// </param>
		/// <exception cref="ArgumentNullException">
		///     <paramref name="writer"/> is null.
		/// </exception>
		/// <seealso cref="AliasManager{TData}.Read"/>
		public override void Write(BinaryWriter writer, TData data, ConnectionID connectionID, ref TransmitMode mode)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			AliasInfo connInfo;
			if (!_connections.TryGetValue(connectionID, out connInfo))
				_connections.Add(connectionID, connInfo = new AliasInfo());

			connInfo.WriteData(writer, data, ref mode, this);
		}
		#endregion

		/// <summary>
		///     Encapsulates a set of aliases for a specific remote connection.
		/// </summary>
		private class AliasInfo
		{
			/// <summary>
			///     A dictionary that maps remote aliases to their concrete data values.
			/// </summary>
			private readonly Dictionary<byte, TData> _remoteAliases = new Dictionary<byte, TData>();

			/// <summary>
			///     A dictionary that maps local concrete data values to their aliases and
			///     LRU linked list nodes.
			/// </summary>
			private readonly Dictionary<TData, LinkedListNode<KeyValuePair<byte, TData>>> _localAliases = new Dictionary<TData, LinkedListNode<KeyValuePair<byte, TData>>>();

			/// <summary>
			///     A linked list of local data values ordered by LRU.
			/// </summary>
			private readonly LinkedList<KeyValuePair<byte, TData>> _localLRU = new LinkedList<KeyValuePair<byte, TData>>();

			/// <summary>
			///     Reads and unpacks a value from a <see cref="BinaryReader"/>.
			/// </summary>
			/// <param name="reader">
			///     The <see cref="BinaryReader"/> to read from.
			/// </param>
			/// <param name="manager">
			///     The <see cref="AliasManager8{TData}"/> which is managing the communication
			///     between the connection that packed the value, and this connection.
			/// </param>
			/// <returns>
			///     The packed value.
			/// </returns>
			public TData ReadData(BinaryReader reader, AliasManager8<TData> manager)
			{
				// If they sent us an alias, we need to look it up
				var alias = reader.ReadByte();

				// Also check for null
				if (alias != byte.MaxValue)
					return _remoteAliases[alias];

				// They sent us a value, and the alias they want to assign to it
				var reUse = reader.ReadByte();
				var data = manager._readData(reader);

				// Bind that alias to the value they sent us
				_remoteAliases[reUse] = data;

				return data;
			}
			/// <summary>
			///     Packs and writes a value to a <see cref="BinaryWriter"/>.
			/// </summary>
			/// <param name="writer">
			///     The <see cref="BinaryWriter"/> to write to.
			/// </param>
			/// <param name="data">
			///     The value to be packed.
			/// </param>
			/// <param name="mode">
			///     The reliability mode currently being used for calls to this method.
			///     If this method performs a reliable write for metadata, then the mode
			///     should be promoted to reliable.
			/// </param>
			/// <param name="manager">
			///     The <see cref="AliasManager8{TData}"/> which is managing the communication
			///     between this connection and the connection that the data is being sent to.
			/// </param>
			public void WriteData(BinaryWriter writer, TData data, ref TransmitMode mode, AliasManager8<TData> manager)
			{
				LinkedListNode<KeyValuePair<byte, TData>> info;
				if (_localAliases.TryGetValue(data, out info))
				{
					writer.Write(info.Value.Key);
					_localLRU.Remove(info);
					_localLRU.AddFirst(info);
				}
				else
				{
					byte alias;
					if (_localAliases.Count < byte.MaxValue)
						alias = (byte)_localAliases.Count;
					else
					{
						// Pick a used alias by LRU
						var lru = _localLRU.Last;
						_localLRU.RemoveLast();
						alias = lru.Value.Key;
						_localAliases.Remove(lru.Value.Value);
					}
					info = _localLRU.AddFirst(new KeyValuePair<byte, TData>(alias, data));
					_localAliases.Add(data, info);

					writer.Write(byte.MaxValue);
					writer.Write(alias);
					manager._writeData(writer, data);
					mode = TransmitMode.Reliable;
				}
			}
		}
	}
}
