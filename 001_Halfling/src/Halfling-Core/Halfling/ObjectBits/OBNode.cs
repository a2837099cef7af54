/*
 * Holds a tree of nodes that can be opaque bytes, an ordered child list, a string-keyed child map,
 * a link to another node, a null marker, or unset, and reads and writes such trees as a compact
 * binary stream. Every node keeps its payload in the single _contents field, and _type decides how
 * that object is cast, so each public member checks _type before touching it. Serialization
 * numbers nodes in the order they are first visited, writer and reader alike. A node that turns up
 * again, whether shared or part of a cycle, is stored once and later written as a back-reference
 * to that number. GetSubtreeString walks the tree the same way to build a readable dump.
 */
using Halfling.IO;
using Halfling.Pooling;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Halfling.ObjectBits
{
    /// <summary>
    /// Generic multi-purpose data node.
    /// </summary>
    public partial class OBNode : IEnumerable, IEnumerable<KeyValuePair<string,OBNode>>
    {
        // Backing field access.
        private byte[]                                __data      { get { return      (byte[]                              )_contents; } }
        /// <summary>
        /// These accessors cast _contents to the shape _type implies; reading one while _type holds
        /// another kind throws InvalidCastException, so every caller below checks _type first.
        /// </summary>
        private List<OBNode>                          __childList { get { return      (List<OBNode>                        )_contents; } }
        private Dictionary<string,OBNode>             __childMap  { get { return      (Dictionary<string,OBNode>           )_contents; } }
        private OBNode                                __linkedNode{ get { return      (OBNode                              )_contents; } }

        public OBNodeType           NodeType        { get {
            return _type; } }

        /// <summary>
        /// The getter returns the stored array itself, not a copy, so changes to it change the
        /// node.
        /// </summary>
        public byte[]                           Data    { get {
            if (_type != OBNodeType.Data) throw new InvalidOperationException("The specified OBNode must be of type Data in order to retrieve its data.");
            return __data; } set {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // An Unset node turns into a Data node on assignment; the array reference is stored as
            // given.
            if (_type == OBNodeType.Unset) ChangeToData(value);
            else if (_type == OBNodeType.Data) _contents = value;
            else throw new InvalidOperationException("The specified OBNode must be of type Data or Unset in order to set its data."); } }

        /// <summary>
        /// Non-container types (Unset, Data, Link, Null) report zero rather than throwing.
        /// </summary>
        public int                                 ChildCount   { get  {
            switch (_type) {
                case OBNodeType.ChildList: return __childList.Count;
                case OBNodeType.ChildMap : return __childMap .Count;
                default: return 0; } } }

        /// <summary>
        /// Unlike the string indexer, the setter does not convert an Unset node; it only replaces
        /// an existing slot, so the index must already be in range.
        /// </summary>
        public OBNode   this[int index]         { get {
            if (_type != OBNodeType.ChildList) throw new InvalidOperationException("The specified OBNode must be of type ChildList in order to retrieve a child node by index.");
            return __childList[index]; } set {
            if (value == null) throw new ArgumentNullException(nameof(value));
            if (_type != OBNodeType.ChildList) throw new InvalidOperationException("The specified OBNode must be of type ChildList in order to set a child node by index.");
            __childList[index] = value; } }

        /// <summary>
        /// The getter throws KeyNotFoundException for a missing key; use TryGetChild to probe.
        /// </summary>
        public OBNode   this[string key]        { get {
            if (_type != OBNodeType.ChildMap) throw new InvalidOperationException("The specified OBNode must be of type ChildMap in order to retrieve a child node by key string.");
            return __childMap[key]; } set {
            if (value == null) throw new ArgumentNullException(nameof(value));
            // Assigning to an Unset node makes it an empty ChildMap first; on an existing map the
            // key is added or overwritten.
            if (_type == OBNodeType.Unset) ChangeToChildMap(null);
            else if (_type != OBNodeType.ChildMap) throw new InvalidOperationException("The specified OBNode must be of type ChildMap or Unset in order to set a child node by key string.");
            __childMap[key] = value; } }

        /// <summary>
        /// A Link may hold null as its target; the setter allows it and the writer encodes it with
        /// the 0xFE marker.
        /// </summary>
        public OBNode           LinkTarget      { get {
            if (_type != OBNodeType.Link) throw new InvalidOperationException("The specified OBNode must be of type Link in order to retrieve its linked node.");
            return __linkedNode; } set {
            if (_type == OBNodeType.Unset) ChangeToLink(value);
            else if (_type == OBNodeType.Link) _contents = value;
            else throw new InvalidOperationException("The specified OBNode must be of type Link in order to set the linked node."); } }

        /// <summary>
        /// Follows Link targets until it reaches a non-Link node or a null target; e.g. A links to
        /// B, B links to a Data node C, so the result is C, and a link with a null target yields
        /// null.
        /// </summary>
        public OBNode           FinalLinkTarget { get {
            var curr = this; while (curr != null && curr._type == OBNodeType.Link) curr = curr.LinkTarget;
            return curr; } }

        // Constructors.

        public OBNode() {
            _type = OBNodeType.Unset;
        }
        public OBNode(byte[] data) {                                        // Create new OBNode of type Data.
            if (data == null) throw new ArgumentNullException(nameof(data));
            _type = OBNodeType.Data;
            _contents = data;
        }
        public OBNode(IEnumerable<OBNode> children) {                       // Create new OBNode of type ChildList.
            if (children == null) throw new ArgumentNullException(nameof(children));
            _type = OBNodeType.ChildList;
            // Pre-sizes the list when the count is known up front; a plain enumerable grows the
            // list as it goes.
            var childList = children is ICollection<OBNode> col ? new List<OBNode>(col.Count) : new List<OBNode>();
            int count = 0; foreach (var child in children) {
                // The running count puts the failing position in the message, e.g. a null third
                // item reports index 2.
                if (child == null) throw new ArgumentException($"The specified child at index {count} is null.");
                childList.Add(child); ++count; }
            _contents = childList;
        }
        public OBNode(IEnumerable<KeyValuePair<string,OBNode>> children) { // Create new OBNode of type ChildMap.
            if (children == null) throw new ArgumentNullException(nameof(children));
            _type = OBNodeType.ChildMap;
            // Dictionary.Add below throws ArgumentException on a duplicate key, so duplicate input
            // is rejected rather than overwritten.
            var childMap = children is ICollection<KeyValuePair<string,OBNode>> col ? new Dictionary<string,OBNode>(col.Count) : new Dictionary<string,OBNode>();
            foreach (var p in children) {
                (string key, var child) = p;
                if (key   == null)  throw new ArgumentException($"One of the specified key-names is null.");
                if (child == null)  throw new ArgumentException($"The specified child corresponding to key-name '{key}' is null.");
                childMap.Add(key,child); }
            _contents = childMap;
        }
        /// <summary>
        /// No null check: a null target makes a valid Link with no target.
        /// </summary>
        public OBNode(OBNode linkTarget) {                                  // Create new OBNode of type Link.
            _type = OBNodeType.Link;
            _contents = linkTarget; }

        /// <summary>
        /// When closeReader is true the reader is closed in the finally block, so the stream is
        /// released even when parsing fails.
        /// </summary>
        public OBNode(BinaryReader reader, bool closeReader = false) {
            if (reader == null) throw new ArgumentNullException(nameof(reader));
            // Collects nodes in read order so that back-reference IDs in the stream can be turned
            // back into the node objects they name.
            using (var nodesById = TempList<OBNode>.Alloc()) { try {
                // The root's type byte goes straight to ReadFrom, so the root itself may not be a
                // reference (0xFF) or the 0xFE null marker.
                var type = (OBNodeType)reader.ReadByte();
                ReadFrom(type, reader, nodesById);
            } catch (Exception ex) when (!(ex is OBReadException) && !(ex is System.Threading.ThreadAbortException)) {
                throw new OBReadException(ex);
            } finally { if (closeReader) reader.Close(); } }
        }
        public OBNode(Stream stream, bool closeStream = false) : this(new BinaryReader(stream), closeStream) {
        }
        /// <summary>
        /// The file stream is opened here and closed by the reader constructor via closeStream.
        /// </summary>
        public OBNode(string filepath) : this(new FileStream(filepath, FileMode.Open, FileAccess.Read), closeStream:true) {
        }

        // Conversion methods.

        public void ChangeToUnset() {
            _type = OBNodeType.Unset;
            _contents = null;
        }
        /// <summary>
        /// A null argument stores the shared empty array, so a Data node never holds null.
        /// </summary>
        public void ChangeToData(byte[] data = null) {
            _type = OBNodeType.Data;
            _contents = data ?? ZERO_DATA;
        }
        /// <summary>
        /// Any previous contents are discarded; a null argument gives an empty list.
        /// </summary>
        public void ChangeToChildList(IEnumerable<OBNode> children = null) {
            _type = OBNodeType.ChildList;
            var childList = children is ICollection<OBNode> col ? new List<OBNode>(col.Count) : new List<OBNode>();
            if (children != null) {
                int count = 0; foreach (var child in children) {
                    if (child == null) throw new ArgumentException($"The specified child at index {count} is null.");
                    childList.Add(child); ++count; } }
            _contents = childList;
        }
        public void ChangeToChildMap(IEnumerable<KeyValuePair<string,OBNode>> children = null) {
            _type = OBNodeType.ChildMap;
            var childMap = children is ICollection<KeyValuePair<string,OBNode>> col ? new Dictionary<string,OBNode>(col.Count) : new Dictionary<string,OBNode>();
            if (children != null) {
                foreach (var p in children) {
                    (string key, var child) = p;
                    if (key   == null) throw new ArgumentException($"One of the specified key-names is null.");
                    if (child == null) throw new ArgumentException($"The specified child corresponding to key-name '{key}' is null.");
                    childMap.Add(key,child); } }
            _contents = childMap;
        }
        /// <summary>
        /// As with the constructor, a null target is allowed.
        /// </summary>
        public void ChangeToLink(OBNode linkTarget = null) {
            _type = OBNodeType.Link;
            _contents = linkTarget; }
        public void ChangeToNull() {
            _type = OBNodeType.Null;
            _contents = null;
        }

        // Tree management methods.

        public void AddChild(OBNode child) {
            if (child == null) throw new ArgumentNullException(nameof(child));
            // An Unset node becomes an empty ChildList on its first add; any other non-list type
            // is rejected.
            if      (_type == OBNodeType.Unset    ) ChangeToChildList(null);
            else if (_type != OBNodeType.ChildList) throw new InvalidOperationException("The specified OBNode must be of type ChildList or Unset.");
            __childList.Add(child);
        }
        public void AddChild(string key, OBNode child) {
            if (key   == null) throw new ArgumentNullException(nameof(key));
            if (child == null) throw new ArgumentNullException(nameof(child));
            // An Unset node becomes an empty ChildMap first; Dictionary.Add then throws if the key
            // already exists.
            if      (_type == OBNodeType.Unset   ) ChangeToChildMap(null);
            else if (_type != OBNodeType.ChildMap) throw new InvalidOperationException("The specified OBNode must be of type ChildMap or Unset.");
            __childMap.Add(key,child);
        }
        public void InsertChild(int index, OBNode child) {
            if (child == null) throw new ArgumentNullException(nameof(child));
            if      (_type == OBNodeType.Unset    ) ChangeToChildList(null);
            else if (_type != OBNodeType.ChildList) throw new InvalidOperationException("The specified OBNode must be of type ChildList or Unset.");
            // The index may range from 0 to ChildCount; ChildCount appends.
            __childList.Insert(index, child);
        }

        // Returns true if an existing node was removed.
        public bool RemoveChild(OBNode child) {
            if (child == null) throw new ArgumentNullException(nameof(child));
            // Returns false rather than throwing for non-container nodes; for a list, only the
            // first matching position is removed.
            switch (_type) {
                case OBNodeType.ChildList: return __childList.Remove(child);
                case OBNodeType.ChildMap:
                    var map = __childMap;
                    // Returns as soon as one entry is removed, which also avoids continuing to
                    // enumerate a dictionary that has just changed; if the same node sits under
                    // several keys, only the first key found loses it.
                    foreach ((var key,var mapChild) in map)
                        if (mapChild == child) { map.Remove(key); return true; }
                    return false;
                default: return false; }
        }
        public void RemoveChild(int index) {
            if (_type != OBNodeType.ChildList) throw new InvalidOperationException("The specified OBNode must be of type ChildList.");
            __childList.RemoveAt(index);
        }

        // Returns true if an existing node was removed.
        public bool RemoveChild(string key) {
            if (key == null) throw new ArgumentNullException(nameof(key));
            // Short-circuits to false for any non-map node, so the map accessor is only reached
            // when the cast is valid.
            return _type == OBNodeType.ChildMap && __childMap.Remove(key);
        }

        /// <summary>
        /// Does nothing on other types; the node keeps its type, with no children.
        /// </summary>
        public void ClearChildren() {
            switch (_type) {
                case OBNodeType.ChildList: __childList.Clear(); break;
                case OBNodeType.ChildMap : __childMap.Clear();  break; }
        }

        public bool ContainsChild(OBNode child) {
            if (child == null) throw new ArgumentNullException(nameof(child));
            switch (_type) {
                case OBNodeType.ChildList: return __childList.Contains(child);
                // On a map this scans the values linearly, not by key.
                case OBNodeType.ChildMap : return __childMap.ContainsValue(child);
                default: return false; }
        }
        public bool ContainsChild(string key) {
            if (key == null) throw new ArgumentNullException(nameof(key));
            return _type == OBNodeType.ChildMap && __childMap.ContainsKey(key);
        }
        /// <summary>
        /// For non-map nodes child is set to null and false is returned, never throwing.
        /// </summary>
        public bool TryGetChild(string key, out OBNode child) {
            if (key == null) throw new ArgumentNullException(nameof(key));
            if (_type == OBNodeType.ChildMap) return __childMap.TryGetValue(key, out child);
            child = null;
            return false;
        }
        public int IndexOfChild(OBNode child) {
            if (child == null) throw new ArgumentNullException(nameof(child));
            // Returns -1 both when the child is absent and when this node is not a ChildList.
            if (_type == OBNodeType.ChildList) return __childList.IndexOf(child);
            return -1;
        }

        IEnumerator                                System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
        /// <summary>
        /// Yields child nodes for both container types: list order for a ChildList, the
        /// dictionary's own order for a ChildMap (keys dropped), and nothing otherwise.
        /// </summary>
        public IEnumerator<OBNode>                 GetEnumerator() {
            switch (_type) {
                case OBNodeType.ChildList: return __childList.GetEnumerator();
                case OBNodeType.ChildMap : return __childMap.Values.GetEnumerator();
                default: return Enumerable.Empty<OBNode>().GetEnumerator(); } }

        /// <summary>
        /// Only a ChildMap yields pairs; a ChildList yields none here, since its children have no
        /// names.
        /// </summary>
        IEnumerator<KeyValuePair<string,OBNode>>   IEnumerable<KeyValuePair<string,OBNode>>.GetEnumerator() {
            if (_type == OBNodeType.ChildMap) return __childMap.GetEnumerator();
            return Enumerable.Empty<KeyValuePair<string,OBNode>>().GetEnumerator(); }

        /// <summary>
        /// This is a lazy iterator: the type check runs when enumeration starts, so a node changed
        /// to a map before then will yield pairs.
        /// </summary>
        public IEnumerable<KeyValuePair<string,OBNode>> EnumerateChildrenByName() {
            if (_type == OBNodeType.ChildMap) foreach (var pair in __childMap) yield return pair;
        }

        // If this is a ChildMap node, and the specified key-name doesn't exist, it will be added as a new Unset child.
        // If this is an Unset node, it will be converted into a ChildMap node, and the specified key-name will be added as a new Unset child.
        public OBNode GetOrMakeChild(string key) {
            if (key == null) throw new ArgumentNullException(nameof(key));
            // An Unset node becomes a ChildMap holding just the new Unset child.
            if (_type == OBNodeType.Unset) {
                ChangeToChildMap();
                var empty = new OBNode();
                __childMap.Add(key,empty);
                return empty;
            } else if (_type == OBNodeType.ChildMap) {
                var dict = __childMap;
                // A found child is returned as is; a missing one is created Unset, stored under
                // the key and returned, so repeated calls give the same node.
                if (!dict.TryGetValue(key, out var child))
                    dict.Add(key, child = new OBNode());
                return child;
            } else throw new InvalidOperationException("The specified OBNode must be of type ChildMap or Unset.");
        }

        /// <summary>
        /// One shared empty array used for Data nodes made without bytes; it has no elements, so
        /// sharing it cannot leak changes.
        /// </summary>
        static readonly byte[] ZERO_DATA = new byte[0];

        public void WriteTo(BinaryWriter writer) {
            if (writer == null) throw new ArgumentNullException(nameof(writer));
            // A fresh ID table per call, so each WriteTo numbers nodes from 0 and only shares
            // references within one written tree.
            using (var nodeIds = TempDictionary<OBNode,UInt32>.Alloc())
                WriteTo(writer, nodeIds);
        }
        public void WriteTo(Stream stream) {
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            // The writer is not disposed here, so the caller's stream stays open.
            var writer = new BinaryWriter(stream);
            WriteTo(writer);
        }
        public void WriteTo(string filepath) {
            // FileMode.Create makes a new file or truncates an existing one; both using blocks
            // flush and close it after writing.
            using (var fs = new FileStream(filepath, FileMode.Create, FileAccess.Write)) {
            using (var writer = new BinaryWriter(fs)) {
                WriteTo(writer);
            } }
        }

        public BinaryReader GetDataReader() {
            // Reads from the node's current bytes through the Data getter, which throws unless the
            // node is of type Data.
            return new BinaryReader(new MemoryStream(Data));
        }
        /// <summary>
        /// Writes go to a memory buffer and reach the node only when the writer is disposed, which
        /// replaces Data with the buffer's bytes; the node must then be Data or Unset or the Data
        /// setter throws.
        /// </summary>
        public BinaryWriter GetDataWriter() {
            return new OBNodeWriter(this);
        }

        public override string ToString() {
            return $"OBNode({NodeType})";
        }

        /// <summary>
        /// The ID table lets shared or cyclic nodes print once and be referred to afterwards by
        /// number.
        /// </summary>
        public string GetSubtreeString() {
            using (var strBldr = TempStringBuilder.Alloc()) {
            using (var nhash = TempDictionary<OBNode,uint>.Alloc()) {
                GetSubtreeString(strBldr, nhash, 1, null);
                return strBldr.StringBuilder.ToString();
            } }
        }

        #region Internal implementation.

        partial class OBNodeWriter : BinaryWriter {
            /// <summary>
            /// The base writer owns a pooled memory stream that collects every byte until Dispose.
            /// </summary>
            public OBNodeWriter(OBNode node) : base(TempMemoryStream.Alloc()) {
                _node = node; }
            /// <summary>
            /// Copies the buffered bytes into the node's Data and then returns the pooled stream.
            /// </summary>
            protected override void Dispose(bool disposing) {
                var mstream = (TempMemoryStream)BaseStream;
                _node.Data = mstream.ToArray();
                mstream.Dispose(); }
        }

        void GetSubtreeString(StringBuilder sb, Dictionary<OBNode,uint> nodeIds, int indent, string name) {
            // A node already printed is shown as ">>>>>>>>", its indent and name, then "-> " and
            // its eight-digit ID, instead of being printed again.
            if (nodeIds.TryGetValue(this, out var nid)) { // Referential loop detected. The current node has already been written to the StringBuilder.
                sb.Append(">>>>>>>>");
                sb.Append(new string('\t',indent));
                if (name != null) sb.Append(name + ": ");
                sb.Append("-> ");
                sb.AppendLine(nid.ToString("00000000"));
                return; }
            // IDs follow first-visit order: the root is 00000000, its first child 00000001, and so
            // on, each printed zero-padded to eight digits before the tab indent.
            nid = (uint)nodeIds.Count;
            nodeIds.Add(this, nid);
            sb.Append(nid.ToString("00000000"));
            sb.Append(new string('\t',indent));
            if (name != null) sb.Append(name + ": ");
            sb.Append($"({_type}) ");
            switch (_type) {
                case OBNodeType.Unset:
                case OBNodeType.Null: {
                    sb.AppendLine();
                    break; }
                case OBNodeType.Data: {
                    var data = __data;
                    sb.Append($"[{data.Length} bytes] ");
                    // Hex dump with no separators; the bytes 0x01 0xAB print as 01AB.
                    var str = BitConverter.ToString(data).Replace("-","");
                    sb.Append(str);
                    // After the hex dump, the bytes are tried as other types: a length-prefixed
                    // string first, then fixed-width numbers when the length is exactly 1, 2, 4 or
                    // 8.
                    using (var readr = new SubtreeStringBinaryReader(new MemoryStream(data))) {
                        readr.BaseStream.Position = 0;
                        if (readr.TryReadString(out var astr)) sb.Append($" String:" + StringTools.FormatString(astr,true,true));
                        // Each guess resets Position to 0, since every one reads the same bytes
                        // from the start.
                        if (data.Length == 1) { readr.BaseStream.Position = 0; var val = readr.ReadByte  (); sb.Append($" Byte:{val}"); }
                        if (data.Length == 1) { readr.BaseStream.Position = 0; var val = readr.ReadSByte (); sb.Append($" SByte:{val}"); }
                        if (data.Length == 1) { readr.BaseStream.Position = 0; var val = readr.ReadBoolean(); sb.Append($" Bool:{val}"); }
                        if (data.Length == 2) { readr.BaseStream.Position = 0; var val = readr.ReadInt16 (); sb.Append($" Int16:{val}"); }
                        if (data.Length == 2) { readr.BaseStream.Position = 0; var val = readr.ReadUInt16(); sb.Append($" UInt16:{val}"); }
                        if (data.Length == 2) { readr.BaseStream.Position = 0; var val = readr.ReadChar  (); sb.Append($" Char:{val}"); }
                        if (data.Length == 4) { readr.BaseStream.Position = 0; var val = readr.ReadInt32 (); sb.Append($" Int32:{val}"); }
                        if (data.Length == 4) { readr.BaseStream.Position = 0; var val = readr.ReadUInt32(); sb.Append($" UInt32:{val}"); }
                        if (data.Length == 4) { readr.BaseStream.Position = 0; var val = readr.ReadSingle(); sb.Append($" Single:{val}"); }
                        if (data.Length == 8) { readr.BaseStream.Position = 0; var val = readr.ReadInt64 (); sb.Append($" Int64:{val}"); }
                        if (data.Length == 8) { readr.BaseStream.Position = 0; var val = readr.ReadUInt64(); sb.Append($" UInt64:{val}"); }
                        if (data.Length == 8) { readr.BaseStream.Position = 0; var val = readr.ReadDouble(); sb.Append($" Double:{val}"); } }
                    sb.AppendLine();
                    break; }
                case OBNodeType.ChildList: {
                    var list = __childList;
                    int lc = list.Count;
                    sb.AppendLine($"[{lc} children]");
                    for (int i = 0; i < lc; ++i)
                        list[i].GetSubtreeString(sb, nodeIds, indent+1, $"[{i}]");
                    break; }
                case OBNodeType.ChildMap: {
                    var map = __childMap;
                    sb.AppendLine($"[{map.Count} children]");
                    // Sorting by key gives a stable print order regardless of how the dictionary
                    // stores its entries.
                    foreach ((var key,var node) in map.OrderBy(pair => pair.Key))
                        node.GetSubtreeString(sb, nodeIds, indent+1, $"\"{key}\"");
                    break; }
                case OBNodeType.Link: {
                    var child = __linkedNode;
                    // A Link with a null target prints NULL on the same line and returns without
                    // recursing.
                    if (child == null) { sb.AppendLine("NULL"); return; }
                    sb.AppendLine();
                    child.GetSubtreeString(sb, nodeIds, indent+1, null);
                    break; }
                default: throw new Exception("Internal error."); }
        }

        #endregion

        #region Read/Write.

        /// <summary>
        /// Lets the subtree dump test whether Data bytes could be a length-prefixed UTF-8 string,
        /// returning false instead of throwing on input that does not fit.
        /// </summary>
        private class SubtreeStringBinaryReader : BinaryReader {
            public          SubtreeStringBinaryReader       (Stream input) : base(input) {}
            public bool     TryReadString                   (out string str) {
                str = null;
                var value = 0;
                // The prefix holds seven bits per byte with the high bit marking more to come, as
                // BinaryWriter writes string lengths.
                if (!TryRead7BitEncodedInt(out int stringLength)) return false; // Fail if we couldn't read the length-prefix.
                // A five-byte prefix can set bit 31, which makes the int negative; that length is
                // rejected.
                if (stringLength <  0) return false;                            // Fail if the length-prefix is invalid.
                if (stringLength == 0) { str = ""; return true; }               // Return an empty string if the length-prefix indicates an empty string.
                var encoding = new UTF8Encoding();
                var decoder = encoding.GetDecoder();
                const int buffSize = 128;
                var versionBuff = new byte [buffSize];
                // Sized for the largest number of chars a 128-byte chunk can decode into, so
                // GetChars cannot overflow it.
                var outputBuff  = new char [encoding.GetMaxCharCount(buffSize)];
                StringBuilder stringBldr = null;
                do {
                    // Reads at most 128 bytes per pass, or fewer near the end; e.g. a length of
                    // 300 reads 128, 128 and then 44.
                    int readSize = BaseStream.Read(versionBuff, 0, stringLength-value>buffSize ? buffSize : stringLength-value);
                    if (readSize == 0) return false; // Fail if we couldn't read the entire string.
                    // One decoder is kept across passes, so a multi-byte UTF-8 character split
                    // between two chunks is still decoded whole.
                    int chrTxCount = decoder.GetChars(versionBuff, 0, readSize, outputBuff, 0);
                    // Fast path: a string read in a single chunk is returned without allocating a
                    // StringBuilder.
                    if (value == 0 && readSize == stringLength) { str = new string(outputBuff, 0, chrTxCount); return true; } // If this is the first iteration and we read the whole string, return it.
                    if (stringBldr == null) stringBldr = new StringBuilder();
                    stringBldr.Append(outputBuff, 0, chrTxCount);
                    value += readSize;
                } while (value < stringLength);
                str = stringBldr.ToString();
                return true; }
            /// <summary>
            /// Stops with false at the end of the stream instead of throwing, and gives up once
            /// five bytes have not ended the number.
            /// </summary>
            private bool    TryRead7BitEncodedInt           (out int value) {
                value = 0;
                int count = 0;
                // Return false if we would read any more than this from the stream.
                while (count != 35) {
                    // Return false if we can't read the next byte.
                    if (BaseStream.Position >= BaseStream.Length) return false;
                    // Read the next byte.
                    var b = ReadByte();
                    // Each byte adds its low seven bits at the next shift; e.g. 0x85 then 0x01
                    // gives 5 | (1 << 7) = 133.
                    value |= (b & 0x7F) << count;
                    count += 7;
                    if ((b & 0x80) == 0) return true; }
                return false; }
        }

        /// <summary>
        /// Reads one child slot: a back-reference, the null marker (allowed only where allowNull is
        /// set, i.e. a Link target) or a full node.
        /// </summary>
        static OBNode ReadNewNodeFrom(BinaryReader reader, List<OBNode> nodesById, bool allowNull) {
            byte type = reader.ReadByte();
            // 0xFF and 0xFE are markers that share the type byte with the OBNodeType values;
            // references carry only the ID of an earlier node.
            if (type == 0xFF) { // Reference Node.
                var id = reader.ReadVariableLengthUInt32();
                // An ID must name a node already read, such as an ancestor in a cycle; e.g. with
                // three nodes read, IDs 0 to 2 are valid and 3 is rejected.
                if (id >= nodesById.Count) throw new OBReadException($"Invalid OBNode reference ID '{id}'.");
                return nodesById[(int)id]; }
            if (type == 0xFE) { // Nullptr Node.
                if (!allowNull) throw new OBReadException($"Unexpected NULL-typed node.");
                return null; }
            // The new node is built empty and then filled by ReadFrom, which registers it before
            // reading its children.
            var node = new OBNode();
            node.ReadFrom((OBNodeType)type, reader, nodesById);
            return node;
        }
        void ReadFrom(OBNodeType type, BinaryReader reader, List<OBNode> nodesById) {
            // Registering before reading children gives this node its ID first, matching the
            // writer's numbering, and lets descendants refer back to it.
            nodesById.Add(this);
            _type = type;
            switch (type) {
                case OBNodeType.Data: {
                    // The length is a variable-length unsigned value followed by that many raw
                    // bytes.
                    int dataSize = (int)reader.ReadVariableLengthUInt32();
                    var data = reader.ReadBytes(dataSize);
                    // ReadBytes returns fewer bytes at end of stream instead of throwing, so a
                    // short read is checked here.
                    if (data.Length != dataSize) throw new OBReadException($"Unexpected end of stream reached. Read {data.Length} bytes but expected {dataSize} bytes.");
                    _contents = data;
                    break; }
                case OBNodeType.ChildList: {
                    int childCount = (int)reader.ReadVariableLengthUInt32();
                    var list = new List<OBNode>(childCount);
                    for (int i = 0; i < childCount; ++i) {
                        var child = ReadNewNodeFrom(reader, nodesById, false);
                        list.Add(child); }
                    _contents = list;
                    break; }
                case OBNodeType.ChildMap: {
                    int childCount = (int)reader.ReadVariableLengthUInt32();
                    var dict = new Dictionary<string,OBNode>(childCount);
                    for (int i = 0; i < childCount; ++i) {
                        // Each map entry is a BinaryReader string key followed by its child; a
                        // repeated key makes Dictionary.Add throw, which the outer constructor
                        // wraps as OBReadException.
                        var name = reader.ReadString();
                        var child = ReadNewNodeFrom(reader, nodesById, false);
                        dict.Add(name, child); }
                    _contents = dict;
                    break; }
                case OBNodeType.Link: {
                    // The target follows the Link's type byte directly and may be the 0xFE marker,
                    // giving a Link with no target.
                    var sub = ReadNewNodeFrom(reader, nodesById, true);
                    _contents = sub;
                    break; }
                // Any other type byte, including OBNodeType.Reference, is rejected here.
                default: throw new OBReadException($"Invalid OBNodeType '{type}'");
                case OBNodeType.Unset:
                case OBNodeType.Null:
                    break; }
        }

        /// <summary>
        /// Writes one type byte and the payload for this node, then recurses into children
        /// depth-first; this must mirror ReadFrom byte for byte.
        /// </summary>
        void WriteTo(BinaryWriter writer, Dictionary<OBNode,UInt32> nodeIds) {
            // A node seen before is written as 0xFF plus its ID and nothing else, so shared nodes
            // stay shared and cycles end.
            if (nodeIds.TryGetValue(this, out var nid)) { // Referential loop avoidance.
                writer.Write((byte)0xFF);
                writer.WriteVariableLength(nid);
                return; }
            // The ID is the count of nodes written so far, assigned before children are written,
            // the same order in which the reader registers nodes.
            nid = (uint)nodeIds.Count;
            nodeIds.Add(this, nid);
            writer.Write((byte)_type);
            switch (_type) {
                case OBNodeType.Data: {
                    var data = __data;
                    // Written as length then bytes; e.g. three bytes give a length of 3 followed
                    // by the three bytes.
                    writer.WriteVariableLength((uint)data.Length);
                    writer.Write(data);
                    break; }
                case OBNodeType.ChildList: {
                    var list = __childList;
                    int lc = list.Count;
                    writer.WriteVariableLength((uint)lc);
                    for (int i = 0; i < lc; ++i)
                        list[i].WriteTo(writer, nodeIds);
                    break; }
                case OBNodeType.ChildMap: {
                    var map = __childMap;
                    writer.WriteVariableLength((uint)map.Count);
                    // Keys are written in sorted order, so the same map gives the same bytes each
                    // time; the order has no meaning on reading, since the reader fills a
                    // dictionary.
                    foreach ((var key,var node) in map.OrderBy(pair => pair.Key)) {
                        writer.Write(key);
                        node.WriteTo(writer, nodeIds); }
                    break; }
                case OBNodeType.Link: {
                    var child = __linkedNode;
                    // A null target is written as the 0xFE marker, which the reader accepts only
                    // as a Link target; otherwise the target's own encoding or back-reference
                    // follows.
                    if (child == null) writer.Write((byte)0xFE);
                    else child.WriteTo(writer, nodeIds);
                    break; }
                default: throw new Exception("Internal error.");
                case OBNodeType.Unset:
                case OBNodeType.Null:
                    break; }
        }

        #endregion
    }
}
