#region Using Statements

using System;
using System.Collections.Generic;
using System.IO;

#endregion

namespace Halfling.Network
{
	/// <summary>
	/// The rest of AliasManager0: how the data is written and read.
	/// </summary>
	public partial class AliasManager0<TData>
	{
		readonly Action<BinaryWriter, TData> _writeData;
		readonly Func<BinaryReader, TData> _readData;
	}

	/// <summary>
	/// The rest of AliasManager8: how the data is written and read, and the aliases per connection.
	/// </summary>
	public partial class AliasManager8<TData>
	{
		readonly Dictionary<MessengerID, AliasInfo> _connections;
		readonly Action<BinaryWriter, TData> _writeData;
		readonly Func<BinaryReader, TData> _readData;

		private partial class AliasInfo
		{
			readonly Dictionary<byte, TData> _remoteAliases;
			readonly Dictionary<TData, LinkedListNode<KeyValuePair<byte, TData>>> _localAliases;
			readonly LinkedList<KeyValuePair<byte, TData>> _localLRU;
		}
	}

	/// <summary>
	/// The rest of AliasManager16: how the data is written and read, and the aliases per connection.
	/// </summary>
	public partial class AliasManager16<TData>
	{
		readonly Dictionary<MessengerID, AliasInfo> _connections;
		readonly Action<BinaryWriter, TData> _writeData;
		readonly Func<BinaryReader, TData> _readData;

		private partial class AliasInfo
		{
			readonly Dictionary<ushort, TData> _remoteAliases;
			readonly Dictionary<TData, LinkedListNode<KeyValuePair<ushort, TData>>> _localAliases;
			readonly LinkedList<KeyValuePair<ushort, TData>> _localLRU;
		}
	}

	/// <summary>
	/// The rest of AliasManager32: how the data is written and read, and the aliases per connection.
	/// </summary>
	public partial class AliasManager32<TData>
	{
		readonly Dictionary<MessengerID, AliasInfo> _connections;
		readonly Action<BinaryWriter, TData> _writeData;
		readonly Func<BinaryReader, TData> _readData;

		private partial class AliasInfo
		{
			readonly Dictionary<uint, TData> _remoteAliases;
			readonly Dictionary<TData, LinkedListNode<KeyValuePair<uint, TData>>> _localAliases;
			readonly LinkedList<KeyValuePair<uint, TData>> _localLRU;
		}
	}
}
