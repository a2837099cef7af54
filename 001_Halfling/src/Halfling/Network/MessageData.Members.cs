#region Using Statements

using System.IO;
using Halfling.ObjectBits;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectBits;

#endregion

namespace Halfling.Network
{
	/// <summary>
	/// The rest of MessageData: its buffer, and ObjectBits serialization (written as a raw data node).
	/// </summary>
	public partial class MessageData : IBaseSerializable<ObjectBitsSerializer, OBNode>, IBaseContentDeserializable<ObjectBitsSerializer, OBNode>
	{
		#region Variables
		readonly MemoryStream _stream;
		BinaryReader _reader;
		BinaryWriter _writer;
		#endregion
	}
}
