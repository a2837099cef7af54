using System;
using System.IO;
using System.Text;
using System.Linq;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using Halfling.Pooling;
using Halfling.IO;

namespace Halfling.ObjectBits
{

	/// <summary>
	/// Represents an OBNode which is an encapsulated byte array or an encapsulated list or map of nested OBNodes.
	/// </summary>
	public partial class OBNode : IEnumerable, IEnumerable<KeyValuePair<string,OBNode>> {

		static OBNode() {
			ZERO_DATA = new byte[0];
		}

		/// <summary>
		/// Initializes a new OBNode with an initial type of Unset.
		/// </summary>
		public OBNode() {
			_type=OBNodeType.Unset;
		}
		/// <summary>
		/// Initializes a new OBNode with an initial type of Data and the specified data.
		/// </summary>
		public OBNode(byte[] data) {
			if (data == null) throw new ArgumentNullException("data");
			_type=OBNodeType.Data;
			_contents=data;
		}
		/// <summary>
		/// Initializes a new OBNode with an initial type of ChildList and the specified children.
		/// </summary>
		public OBNode(IEnumerable<OBNode> children) {
			if (children == null) throw new ArgumentNullException("children");
			_type=OBNodeType.ChildList;
			var list = (children is ICollection<OBNode> collection) ? new List<OBNode>(collection.Count) : new List<OBNode>();
			int childIndex = 0;
			foreach (var child in children) {
				if (child == null) throw new ArgumentException(string.Format("The specified child at index {0} is null.", childIndex));
				list.Add(child);
				childIndex++;
			}
			_contents=list;
		}
		/// <summary>
		/// Initializes a new OBNode with an initial type of ChildMap and the specified children.
		/// </summary>
		public OBNode(IEnumerable<KeyValuePair<string,OBNode>> children) {
			if (children == null) throw new ArgumentNullException("children");
			_type=OBNodeType.ChildMap;
			var map = (children is ICollection<KeyValuePair<string, OBNode>> collection) ? new Dictionary<string,OBNode>(collection.Count) : new Dictionary<string,OBNode>();
			foreach (var (key, child) in children) {
				if (key == null) throw new ArgumentException("One of the specified key-names is null.");
				if (child == null) throw new ArgumentException("The specified child corresponding to key-name '"+key+"' is null.");
				map.Add(key, child);
			}
			_contents=map;
		}
		/// <summary>
		/// Initializes a new OBNode with a type of Link linking to the specified node.
		/// </summary>
		public OBNode(OBNode linkTarget) {
			_type=OBNodeType.Link;
			_contents=linkTarget;
		}
		/// <summary>
		/// Initializes a new OBNode with reads its value from the specified <see cref="BinaryReader"/>.
		/// </summary>
		/// <param name="closeReader">Specifies if reader will be closed after reading.</param>
		public OBNode(BinaryReader reader, bool closeReader = false) {
			if (reader == null) throw new ArgumentNullException("reader");
			using (var nodes = TempList<OBNode>.Alloc())
			try {
				var type = (OBNodeType)reader.ReadByte();
				ReadFrom(type, reader, nodes);
			} catch (Exception ex) when (!(ex is OBReadException) && !(ex is System.Threading.ThreadAbortException)) {
				throw new OBReadException(ex);
			} finally {
				if (closeReader)
					reader.Close();
			}
		}
		/// <summary>
		/// Creates a new OBNode by reading data from the specified <see cref="Stream"/>.
		/// </summary>
		/// <param name="closeStream">Specifies if stream will be closed after reading.</param>
		public OBNode(Stream stream, bool closeStream = false) : this(new BinaryReader(stream), closeStream) { }
		/// <summary>
		/// Creates a new OBNode by reading data from the specified file.
		/// </summary>
		public OBNode(string filepath) :
			this(new FileStream(filepath, FileMode.Open, FileAccess.Read), true) { }

		/// <summary>
		/// Changes the type of this OBNode to Unset and discards any subordinate data.
		/// </summary>
		public void ChangeToUnset() {
			_type=OBNodeType.Unset;
			_contents=null;
		}
		/// <summary>
		/// Changes the type of this OBNode to Data and sets its data, or to an empty array if null is specified.
		/// </summary>
		public void ChangeToData(byte[] data = null) {
			_type=OBNodeType.Data;
			_contents = data ?? ZERO_DATA;
		}
		/// <summary>
		/// Changes the type of this OBNode to ChildList and sets its children to the specified collection, or to an empty list if null is specified.
		/// </summary>
		public void ChangeToChildList(IEnumerable<OBNode> children = null) {
			_type=OBNodeType.ChildList;
			var list = (children is ICollection<OBNode> collection) ? new List<OBNode>(collection.Count) : new List<OBNode>();
			if (children != null) {
				int childIndex = 0;
				foreach (var child in children) {
					if (child == null) throw new ArgumentException(string.Format("The specified child at index {0} is null.", childIndex));
					list.Add(child);
					childIndex++;
				}
			}
			_contents=list;
		}
		/// <summary>
		/// Changes the type of this OBNode to ChildMap and sets its children to the specified collection, or to an empty map if null is specified.
		/// </summary>
		public void ChangeToChildMap(IEnumerable<KeyValuePair<string,OBNode>> children = null) {
			_type=OBNodeType.ChildMap;
			var map = children is ICollection<KeyValuePair<string,OBNode>> collection ? new Dictionary<string,OBNode>(collection.Count) : new Dictionary<string,OBNode>();
			if (children != null) {
				foreach (var (key, child) in children) {
					if (key == null) throw new ArgumentException("One of the specified key-names is null.");
					if (child == null) throw new ArgumentException("The specified child corresponding to key-name '"+key+"' is null.");
					map.Add(key, child);
				}
			}
			_contents=map;
		}
		/// <summary>
		/// Changes the type of this OBNode to Link and links to the specified OBNode.
		/// </summary>
		public void ChangeToLink(OBNode linkTarget = null) {
			_type=OBNodeType.Link;
			_contents=linkTarget;
		}
		/// <summary>
		/// Changes the type of this OBNode to Null and discards any subordinate data.
		/// </summary>
		public void ChangeToNull() {
			_type=OBNodeType.Null;
			_contents=null;
		}

		/// <summary>
		/// Gets the OBNodeType of this OBNode.
		/// </summary>
		public OBNodeType NodeType { get { return _type; } }


		byte[] __data { get { return (byte[]) _contents; } }

		/// <summary>
		/// If NodeType is OBNodeType.Data, gets or sets the contents of this OBNode's data.
		/// </summary>
		public byte[] Data {
			get {
				if (_type!=OBNodeType.Data) throw new InvalidOperationException("The specified OBNode must be of type Data in order to retrieve its data.");
				Debug.Assert(__data != null);
				return __data;
			}
			set {
				if (value == null) throw new ArgumentNullException("value");
				if (_type==OBNodeType.Unset) {
					ChangeToData(value);
				} else if (_type==OBNodeType.Data) {
					_contents=value;
				} else {
					throw new InvalidOperationException("The specified OBNode must be of type Data or Unset in order to set its data.");
				}
			}
		}

		List<OBNode> __childList { get { return (List<OBNode>) _contents; } }

		/// <summary>
		/// Returns the number of child nodes for this OBNode when NodeType is OBNodeType.ChildList or OBNodeType.ChildMap, or 0 if NodeType is something else.
		/// </summary>
		public int ChildCount { get {
			switch (_type) {
				case OBNodeType.ChildList: return __childList.Count;
				case OBNodeType.ChildMap: return __childMap.Count;
				default: return 0;
			}
		} }
		/// <summary>
		/// If NodeType is OBNodeType.ChildList, gets or sets the child node at the specified index.
		/// </summary>
		public OBNode this[int index] {
			get {
				if (_type!=OBNodeType.ChildList)
					throw new InvalidOperationException("The specified OBNode must be of type ChildList in order to retrieve a child node by index.");
				return __childList[index];
			}
			set {
				if (value == null) throw new ArgumentNullException("value");
				if (_type!=OBNodeType.ChildList)
					throw new InvalidOperationException("The specified OBNode must be of type ChildList in order to set a child node by index.");
				__childList[index]=value;
			}
		}

		Dictionary<string,OBNode> __childMap { get { return (Dictionary<string,OBNode>) _contents; } }

		/// <summary>
		/// If NodeType is OBNodeType.ChildMap, gets or sets the child node corresponding to the specified string key.
		/// </summary>
		public OBNode this[string key] {
			get {
				if (_type!=OBNodeType.ChildMap)
					throw new InvalidOperationException("The specified OBNode must be of type ChildMap in order to retrieve a child node by key string.");
				return __childMap[key];
			}
			set {
				if (value == null) throw new ArgumentNullException("value");
				if (_type==OBNodeType.Unset) {
					ChangeToChildMap();
				} else if (_type!=OBNodeType.ChildMap) {
					throw new InvalidOperationException("The specified OBNode must be of type ChildMap or Unset in order to set a child node by key string.");
				}
				__childMap[key]=value;
			}
		}

		OBNode __linkedNode { get { return (OBNode) _contents; } }

		/// <summary>
		/// If NodeType is OBNodeType.Link, gets or sets the node this link points to.
		/// </summary>
		public OBNode LinkTarget {
			get {
				if (_type!=OBNodeType.Link) throw new InvalidOperationException("The specified OBNode must be of type Link in order to retrieve its linked node.");
				return __linkedNode;
			}
			set {
				if (_type==OBNodeType.Unset) {
					ChangeToLink(value);
				} else if (_type==OBNodeType.Link) {
					_contents=value;
				} else {
					throw new InvalidOperationException("The specified OBNode must be of type Link in order to set the linked node.");
				}
			}
		}

		/// <summary>
		/// Gets the non-link (i.e. not of NodeType OBNodeType.Link) node which is referenced
		/// by this OBNode. If this OBNode is not a link to any other node, returns this node.
		/// </summary>
		public OBNode FinalLinkTarget {
			get {
				OBNode node = this;
				while (node != null && node._type == OBNodeType.Link) {
					node = node.LinkTarget;
				}
				return node;
			}
		}

		/// <summary>
		/// Adds the specified node as a child to this OBNode, and either changes this
		/// OBNode to the ChildList type or throws an exception if this OBNode has any
		/// other type.
		/// </summary>
		public void AddChild(OBNode child) {
			if (child == null) throw new ArgumentNullException("child");
			if (_type==OBNodeType.Unset) {
				ChangeToChildList();
			} else if (_type!=OBNodeType.ChildList) {
				throw new InvalidOperationException("The specified OBNode must be of type ChildList or Unset.");
			}
			__childList.Add(child);
		}
		/// <summary>
		/// Adds the specified node as a child to this OBNode using the specified key name, and
		/// either changes this OBNode to the ChildMap type or throws an exception if this OBNode
		/// has any other type.
		/// </summary>
		public void AddChild(string key, OBNode child) {
			if (key == null) throw new ArgumentNullException("key");
			if (child == null) throw new ArgumentNullException("child");
			if (_type==OBNodeType.Unset) {
				ChangeToChildMap();
			} else if (_type!=OBNodeType.ChildMap) {
				throw new InvalidOperationException("The specified OBNode must be of type ChildMap or Unset.");
			}
			__childMap.Add(key, child);
		}

		public void InsertChild(int index, OBNode child) {
			if (child == null) throw new ArgumentNullException("child");
			if (_type==OBNodeType.Unset) {
				ChangeToChildList();
			} else if (_type!=OBNodeType.ChildList) {
				throw new InvalidOperationException("The specified OBNode must be of type ChildList or Unset.");
			}
			__childList.Insert(index, child);
		}

		/// <summary>
		/// If this OBNode is not a child list or map, returns false. Otherwise, attempts to remove
		/// the specified child node from the collection and returns true if it was found in the
		/// collection or false otherwise.
		/// </summary>
		public bool RemoveChild(OBNode child) {
			if (child == null) throw new ArgumentNullException("child");
			if (_type==OBNodeType.ChildList) {
				return __childList.Remove(child);
			} else if (_type==OBNodeType.ChildMap) {
				var map = __childMap;
				foreach (var (cName, cNode) in map) {
					if (cNode == child) {
						map.Remove(cName);
						return true;
					}
				}
				return false;
			}
			return false;
		}
		/// <summary>
		/// If this OBNode is not a child list, throws an exception. Otherwise, removes the
		/// child node at the specified index from the collection.
		/// </summary>
		public void RemoveChild(int index) {
			if (_type!=OBNodeType.ChildList)
				throw new InvalidOperationException("The specified OBNode must be of type ChildList.");
			__childList.RemoveAt(index);
		}
		/// <summary>
		/// If this OBNode is not a child map, returns false. Otherwise, attempts to remove
		/// the specified child node from the collection by key-name and returns true if the
		/// operation was successful or false otherwise.
		/// </summary>
		public bool RemoveChild(string key) {
			if (key == null) throw new ArgumentNullException("key");
			if (_type==OBNodeType.ChildMap) {
				return __childMap.Remove(key);
			} else {
				return false;
			}
		}
		/// <summary>
		/// If this OBNode is not a child list or map, does nothing.
		/// Otherwise, removes all child nodes from the collection.
		/// </summary>
		public void ClearChildren() {
			switch (_type) {
				case OBNodeType.ChildList: __childList.Clear(); break;
				case OBNodeType.ChildMap: __childMap.Clear(); break;
			}
		}

		/// <summary>
		/// If this OBNode is not a child list or map, returns false.
		/// Otherwise, checks if the collection contains the specified node.
		/// </summary>
		public bool ContainsChild(OBNode child) {
			if (child == null) throw new ArgumentNullException("child");
			switch (_type) {
				case OBNodeType.ChildList: return __childList.Contains(child);
				case OBNodeType.ChildMap: return __childMap.ContainsValue(child);
				default: return false;
			}
		}
		/// <summary>
		/// If this OBNode is not a child map, returns false. Otherwise, checks if the
		/// collection contains a child node corresponding to the specified key-name.
		/// </summary>
		public bool ContainsChild(string key) {
			if (key == null) throw new ArgumentNullException("key");
			if (_type==OBNodeType.ChildMap) {
				return __childMap.ContainsKey(key);
			} else {
				return false;
			}
		}
		/// <summary>
		/// If this OBNode is not a child map, returns false. Otherwise, attempts to
		/// fetch the child for the specified key-name from the collection, storing it
		/// in the <c>child</c> output parameter and returning true (or storing null in
		/// the <c>child</c> output parameter and returning false).
		/// </summary>
		public bool TryGetChild(string key, out OBNode child) {
			if (key == null) throw new ArgumentNullException("key");
			if (_type==OBNodeType.ChildMap) {
				return __childMap.TryGetValue(key, out child);
			} else {
				child = null;
				return false;
			}
		}
		/// <summary>
		/// If this OBNode is not a child list, returns -1. Otherwise, attempts to
		/// find the index in the collection of the specified child node, returning
		/// its index or -1 if it could not be found.
		/// </summary>
		public int IndexOfChild(OBNode child) {
			if (child == null) throw new ArgumentNullException("child");
			if (_type==OBNodeType.ChildList) return __childList.IndexOf(child);
			else return -1;
		}


		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
		/// <summary>
		/// Returns an enumerator that iterates through a collection of child nodes. If
		/// this OBNode is not a child list or map, returns an empty collection enumerator.
		/// </summary>
		public IEnumerator<OBNode> GetEnumerator() {
			switch (_type) {
				case OBNodeType.ChildList: return __childList.GetEnumerator();
				case OBNodeType.ChildMap: return __childMap.Values.GetEnumerator();
				default: return Enumerable.Empty<OBNode>().GetEnumerator();
			}
		}
		IEnumerator<KeyValuePair<string,OBNode>> IEnumerable<KeyValuePair<string,OBNode>>.GetEnumerator() {
			if (_type==OBNodeType.ChildMap)
				return __childMap.GetEnumerator();
			else
				return Enumerable.Empty<KeyValuePair<string,OBNode>>().GetEnumerator();
		}

		/// <summary>
		/// If this OBNode is not a child map, returns an empty enumerable sequence.
		/// Otherwise, enumerates each child node's key-name and value as a key-value pair.
		/// </summary>
		public IEnumerable<KeyValuePair<string,OBNode>> EnumerateChildrenByName() {
			if (_type==OBNodeType.ChildMap)
				foreach (var kvp in __childMap) yield return kvp;
		}

		/// <summary>
		/// If this node is of NodeType ChildMap, gets access to the child
		/// node for with the specified key or attempts to create it and returns it.
		/// Otherwise, if this node is Unset, changes this node type to ChildMap
		/// and then creates a child for this node with the specified key, and
		/// returns the new node. In all other cases, throws an InvalidOperationException.
		/// </summary>
		public OBNode GetOrMakeChild(string key) {
			if (key == null) throw new ArgumentNullException("key");
			if (_type==OBNodeType.Unset) {
				ChangeToChildMap();
				var child = new OBNode();
				__childMap.Add(key, child);
				return child;
			} else if (_type==OBNodeType.ChildMap) {
				var map = __childMap;
				if (!map.TryGetValue(key, out var child))
					map.Add(key, child=new OBNode());
				return child;
			} else {
				throw new InvalidOperationException("The specified OBNode must be of type ChildMap or Unset.");
			}
		}

		/// <summary>
		/// Serializes this OBNode to the specified BinaryWriter.
		/// </summary>
		public void WriteTo(BinaryWriter writer) {
			if (writer == null) throw new ArgumentNullException("writer");
			using (var nodeIds = TempDictionary<OBNode,uint>.Alloc()) {
				WriteTo(writer, nodeIds);
			}
		}
		/// <summary>
		/// Serializes this OBNode to the specified Stream.
		/// </summary>
		public void WriteTo(Stream stream) {
			if (stream == null) throw new ArgumentNullException("stream");
			var writer = new BinaryWriter(stream);
			WriteTo(writer);
		}
		/// <summary>
		/// Serializes this OBNode to the specified file.
		/// </summary>
		public void WriteTo(string filepath) {
			using(var fs = new FileStream(filepath, FileMode.Create, FileAccess.Write))
			using(var writer = new BinaryWriter(fs)) {
				WriteTo(writer);
			}
		}

		/// <summary>
		/// Returns a new BinaryReader which reads from this OBNode's Data.
		/// </summary>
		public BinaryReader GetDataReader() {
			return new BinaryReader(new MemoryStream(Data));
		}

		/// <summary>
		/// Returns a writer whose written data replaces this OBNode's Data property when it is disposed.
		/// Repeated uses will overwrite this OBNode's Data from the beginning. Dispose the returned
		/// object when finished to store the written data and to release its shared temporary resources.
		/// </summary>
		public BinaryWriter GetDataWriter()
		{
			return new OBNodeWriter(this);
		}

		partial class OBNodeWriter : BinaryWriter
		{
			public OBNodeWriter(OBNode node) : base(TempMemoryStream.Alloc()) {
				this._node = node;
			}
			protected override void Dispose(bool disposing) {
				var memStream = (TempMemoryStream) BaseStream;
				_node.Data = memStream.ToArray();
				memStream.Dispose();
			}
		}
		class SubtreeStringBinaryReader : BinaryReader
		{
			public SubtreeStringBinaryReader(Stream input) : base(input) { }

			public bool TryReadString(out string str)
			{
				str = null;
				int curIndex = 0;
				if (!TryRead7BitEncodedInt(out int strlen)) return false;
				else if (strlen < 0) return false;
				else if (strlen == 0) {
					str = "";
					return true;
				}
				var unicodeEncoder = new UTF8Encoding();
				var d = unicodeEncoder.GetDecoder();
				byte[] curByteBuffer = new byte[128];
				char[] curCharBuffer = new char[unicodeEncoder.GetMaxCharCount(128)];
				StringBuilder sb = null;
				do {
					var toReadCount = strlen - curIndex;
					if (toReadCount > 128) toReadCount = 128;
					var bytesRead = BaseStream.Read(curByteBuffer, 0, toReadCount);
					if (bytesRead == 0) return false;
					var numCharsDecoded = d.GetChars(curByteBuffer, 0, bytesRead, curCharBuffer, 0);
					if (curIndex == 0 && bytesRead == strlen)
					{
						str = new string(curCharBuffer, 0, numCharsDecoded);
						return true;
					}
					if (sb == null) sb = new StringBuilder();
					sb.Append(curCharBuffer, 0, numCharsDecoded);
					curIndex += bytesRead;
				} while (curIndex < strlen);
				str = sb.ToString();
				return true;
			}
			/// <summary>
			/// Reads in a 32-bit integer in compressed format. (dup from BinaryReader)
			/// </summary>
			private bool TryRead7BitEncodedInt(out int value) {
				value = 0;
				for (int shiftcount = 0; shiftcount != 5*7; shiftcount+=7) {
					if (BaseStream.Position >= BaseStream.Length) return false;
					byte b = ReadByte();
					value = value | ((b & 0x7f)<<shiftcount);
					if ((b&0x80)==0) return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Returns a human-readable representation of this object.
		/// </summary>
		public override string ToString() {
			return string.Format("OBNode({0})", this.NodeType);
		}
		/// <summary>
		/// Returns a human-readable representation of this object and its subtree.
		/// </summary>
		public string GetSubtreeString() {
			using (var sb = TempStringBuilder.Alloc())
			using (var nodeIds = TempDictionary<OBNode,uint>.Alloc()) {
				this.GetSubtreeString(sb, nodeIds, 1, null);
				return sb.StringBuilder.ToString();
			}
		}
		void GetSubtreeString(StringBuilder sb, Dictionary<OBNode,uint> nodeIds, int indent, string name) {
			if (nodeIds.TryGetValue(this, out var nodeId)) {
				sb.Append(">>>>>>>>");
				sb.Append(new string('\t', indent));
				if (name != null) sb.Append(name + ": ");
				sb.Append("-> ");
				sb.AppendLine(nodeId.ToString("00000000"));
			} else {
				nodeId = (uint) nodeIds.Count;
				nodeIds.Add(this, nodeId);
				sb.Append(nodeId.ToString("00000000"));
				sb.Append(new string('\t', indent));
				if (name != null) sb.Append(name + ": ");
				sb.Append(string.Format("({0}) ", _type));
				switch (_type) {
					case OBNodeType.Unset:
					case OBNodeType.Null:
						sb.AppendLine();
						break;
					case OBNodeType.Data:
						var data = __data;
						Debug.Assert(data != null);
						sb.Append(string.Format("[{0} bytes] ", data.Length));
						var str = BitConverter.ToString(data).Replace("-","");
						sb.Append(str);
						using (var reader = new SubtreeStringBinaryReader(new MemoryStream(data))) {
							reader.BaseStream.Position = 0;
							if (reader.TryReadString(out string strval))
								sb.Append(" String:"+StringTools.FormatString(strval, true, true));
							if (data.Length == 1) {
								reader.BaseStream.Position = 0;
								byte readval = reader.ReadByte();
								sb.Append(string.Format(" Byte:{0}", readval));
							}
							if (data.Length == 1) {
								reader.BaseStream.Position = 0;
								sbyte readval = reader.ReadSByte();
								sb.Append(string.Format(" SByte:{0}", readval));
							}
							if (data.Length == 1) {
								reader.BaseStream.Position = 0;
								bool readval = reader.ReadBoolean();
								sb.Append(string.Format(" Bool:{0}", readval));
							}
							if (data.Length == 2) {
								reader.BaseStream.Position = 0;
								short readval = reader.ReadInt16();
								sb.Append(string.Format(" Int16:{0}", readval));
							}
							if (data.Length == 2) {
								reader.BaseStream.Position = 0;
								ushort readval = reader.ReadUInt16();
								sb.Append(string.Format(" UInt16:{0}", readval));
							}
							if (data.Length == 2) {
								reader.BaseStream.Position = 0;
								char readval = reader.ReadChar();
								sb.Append(string.Format(" Char:{0}", readval));
							}
							if (data.Length == 4) {
								reader.BaseStream.Position = 0;
								int readval = reader.ReadInt32();
								sb.Append(string.Format(" Int32:{0}", readval));
							}
							if (data.Length == 4) {
								reader.BaseStream.Position = 0;
								uint readval = reader.ReadUInt32();
								sb.Append(string.Format(" UInt32:{0}", readval));
							}
							if (data.Length == 4) {
								reader.BaseStream.Position = 0;
								float readval = reader.ReadSingle();
								sb.Append(string.Format(" Single:{0}", readval));
							}
							if (data.Length == 8) {
								reader.BaseStream.Position = 0;
								long readval = reader.ReadInt64();
								sb.Append(string.Format(" Int64:{0}", readval));
							}
							if (data.Length == 8) {
								reader.BaseStream.Position = 0;
								ulong readval = reader.ReadUInt64();
								sb.Append(string.Format(" UInt64:{0}", readval));
							}
							if (data.Length == 8) {
								reader.BaseStream.Position = 0;
								double readval = reader.ReadDouble();
								sb.Append(string.Format(" Double:{0}", readval));
							}
						}
						sb.AppendLine();
						break;
					case OBNodeType.ChildList:
						var childList = __childList;
						int childCount = childList.Count;
						sb.AppendLine(string.Format("[{0} children]", childCount));
						for (int childIndex = 0; childIndex < childCount; childIndex++)
							childList[childIndex].GetSubtreeString(sb, nodeIds, indent+1, string.Format("[{0}]", childIndex));
						break;
					case OBNodeType.ChildMap:
						var childMap = __childMap;
						sb.AppendLine(string.Format("[{0} children]", childMap.Count));
						foreach (var (cKey, cNode) in childMap.OrderBy(pair => pair.Key))
							cNode.GetSubtreeString(sb, nodeIds, indent+1, "\""+cKey+"\"");
						break;
					case OBNodeType.Link:
						var linkTarget = __linkedNode;
						if (linkTarget == null)
							sb.AppendLine("NULL");
						else
							linkTarget.GetSubtreeString(sb.AppendLine(), nodeIds, indent+1, null);
						break;
					default: throw new Exception("Internal error.");
				}
			}
		}

		void WriteTo(BinaryWriter writer, Dictionary<OBNode,uint> nodeIds) {
			if (nodeIds.TryGetValue(this, out uint nodeId)) {
				writer.Write((byte) OBNodeType.Reference);
				writer.WriteVariableLength(nodeId);
			} else {
				nodeId = (uint) nodeIds.Count;
				nodeIds.Add(this, nodeId);
				writer.Write((byte) _type);
				switch (_type) {
					case OBNodeType.Unset:
					case OBNodeType.Null:
						break;
					case OBNodeType.Data:
						var data = __data;
						Debug.Assert(data != null);
						writer.WriteVariableLength((uint) data.Length);
						writer.Write(data);
						break;
					case OBNodeType.ChildList:
						var childList = __childList;
						int childCount = childList.Count;
						writer.WriteVariableLength((uint) childCount);
						for (int childIndex = 0; childIndex < childCount; childIndex++)
							childList[childIndex].WriteTo(writer, nodeIds);
						break;
					case OBNodeType.ChildMap:
						var childMap = __childMap;
						writer.WriteVariableLength((uint) childMap.Count);
						foreach (var (cKey, cNode) in childMap.OrderBy(pair => pair.Key)) {
							writer.Write(cKey);
							cNode.WriteTo(writer, nodeIds);
						}
						break;
					case OBNodeType.Link:
						var linkTarget = __linkedNode;
						if (linkTarget == null || (linkTarget._type == OBNodeType.Null && !nodeIds.ContainsKey(linkTarget)))
							writer.Write((byte) OBNodeType.Null);
						else
							linkTarget.WriteTo(writer, nodeIds);
						break;
					default: throw new Exception("Internal error.");
				}
			}
		}

		void ReadFrom(OBNodeType type, BinaryReader reader, List<OBNode> nodesById) {
			nodesById.Add(this);
			_type=type;
			switch (type) {
				case OBNodeType.Unset:
				case OBNodeType.Null:
					break;
				case OBNodeType.Data:
					int dataCount = (int) reader.ReadVariableLengthUInt32();
					if (dataCount < 0) throw new OBReadException(string.Format("Invalid data length '{0}'.", (uint) dataCount));
					long dataAvailable = RemainingBytes(reader);
					if (dataAvailable >= 0 && dataCount > dataAvailable)
						throw new OBReadException("Unexpected end of stream reached. Read "+dataAvailable+" bytes but expected "+dataCount+" bytes.");
					var data = reader.ReadBytes(dataCount);
					if (data.Length != dataCount) throw new OBReadException("Unexpected end of stream reached. Read "+data.Length+" bytes but expected "+dataCount+" bytes.");
					_contents=data;
					break;
				case OBNodeType.ChildList:
					int childCount = (int) reader.ReadVariableLengthUInt32();
					if (childCount < 0) throw new OBReadException(string.Format("Invalid child count '{0}'.", (uint) childCount));
					var childList = new List<OBNode>(InitialCapacity(reader, childCount));
					for (int childIndex = 0; childIndex < childCount; childIndex++) {
						var child = ReadNewNodeFrom(reader, nodesById, false);
						childList.Add(child);
					}
					_contents=childList;
					break;
				case OBNodeType.ChildMap:
					int cmapCount = (int) reader.ReadVariableLengthUInt32();
					if (cmapCount < 0) throw new OBReadException(string.Format("Invalid child count '{0}'.", (uint) cmapCount));
					var childMap = new Dictionary<string,OBNode>(InitialCapacity(reader, cmapCount));
					for (int childIndex = 0; childIndex < cmapCount; childIndex++) {
						string ckey = reader.ReadString();
						var child = ReadNewNodeFrom(reader, nodesById, false);
						childMap.Add(ckey, child);
					}
					_contents=childMap;
					break;
				case OBNodeType.Link:
					_contents=ReadNewNodeFrom(reader, nodesById, true);
					break;
				default:
					throw new OBReadException(string.Format("Invalid OBNodeType '{0}'", type));
			}
		}

		private static long RemainingBytes(BinaryReader reader) {
			var stream = reader.BaseStream;
			if (stream == null || !stream.CanSeek) return -1;
			return Math.Max(0L, stream.Length - stream.Position);
		}

		private static int InitialCapacity(BinaryReader reader, int count) {
			long remaining = RemainingBytes(reader);
			if (remaining < 0) return 0;
			return (int) Math.Min((long) count, remaining);
		}

		static OBNode ReadNewNodeFrom(BinaryReader reader, List<OBNode> nodesById, bool allowNull) {
			byte pretype = reader.ReadByte();
			if (pretype==(byte)OBNodeType.Reference) {
				uint refIndex = reader.ReadVariableLengthUInt32();
				if (refIndex >= nodesById.Count)
					throw new OBReadException(string.Format("Invalid OBNode reference ID '{0}'.", refIndex));
				return nodesById[(int) refIndex];
			} else if (pretype==(byte)OBNodeType.Null && allowNull) {
				return null;
			} else {
				var node = new OBNode();
				node.ReadFrom((OBNodeType) pretype, reader, nodesById);
				return node;
			}
		}
	}
}
