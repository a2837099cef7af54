/*
 * CursorManager creates cursors and caches them. System cursors are made lazily, one per OSCursor
 * value, and kept in a dictionary for the manager's lifetime. Cursors made from files or bitmaps
 * are tracked only through weak references. Enumerating the manager yields the cursors that are
 * still alive and drops dead entries as it goes, and Load scans that enumeration to reuse a match.
 * Derived classes supply CreateCursor and CreateOSCursor. Serialization writes a cursor either as
 * its file path with hot spot and scale, or as its OSCursor. Reading goes back through Load or
 * GetOSCursor, so deserialized cursors are shared with existing ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;
using IOPath = Halfling.IO.Path;

namespace Halfling.Windows
{
    public abstract partial class CursorManager : IEnumerable<Cursor>,
        IBaseSerializer<ObjectTextSerializer, IOTNode>,
        IBaseDeserializer<ObjectTextSerializer, IOTNode>
    {
        #region Fields

        /// <summary>
        /// These references are strong, so each system cursor is created once and lives as long as
        /// the manager. These cursors are never added to the weak list, so enumeration does not
        /// yield them.
        /// </summary>
        readonly Dictionary<OSCursor, Cursor> _osCursors;
        /// <summary>
        /// Weak references let unused cursors be collected. Their dead entries are removed only
        /// when enumeration walks past them.
        /// </summary>
        readonly List<WeakReference<Cursor>> _cursors;

        #endregion
        #region Methods

        public Cursor GetOSCursor(OSCursor osCursor)
        {
            // This rejects integers cast to OSCursor that have no named value, such as
            // (OSCursor)999, before they can become dictionary keys.
            if (!Enum.IsDefined(typeof(OSCursor), osCursor))
                throw new InvalidEnumArgumentException("osCursor", (int)osCursor, typeof(OSCursor));

            Cursor cur;
            if (!_osCursors.TryGetValue(osCursor, out cur))
                _osCursors.Add(osCursor, cur = CreateOSCursor(osCursor));
            return cur;
        }

        public Cursor Load(string filepath, IntVector2D hotSpot = new IntVector2D(), float scale = 1, bool useExisting = true)
        {
            if (filepath == null)
                throw new ArgumentNullException("filepath");

            if (useExisting)
            {
                // The stored path is converted to a string and compared with the argument by
                // string equality. Hot spot and scale must also match exactly, so a scale of
                // 1.0001 creates a new cursor.
                var existingCursor = this.FirstOrDefault(c => (string)(IOPath)c.CreateParams.FilePath == filepath &&
                    c.CreateParams.HotSpot == hotSpot && c.CreateParams.Scale == scale);
                if (existingCursor != null)
                    return existingCursor;
            }
            // The bitmap is disposed when this block ends, so the created cursor cannot keep
            // relying on it.
            using (var bmp = new Bitmap(filepath))
            {
                var newCursor = CreateCursor(bmp, new IO.AbsolutePath(filepath), hotSpot, scale);
                _cursors.Add(new WeakReference<Cursor>(newCursor));
                return newCursor;
            }
        }

        public Cursor Create(Bitmap bmp, IntVector2D hotSpot = new IntVector2D(), float scale = 1)
        {
            // No file path is recorded, so reuse in Load never matches this cursor and it cannot
            // be written in the file form.
            var existingCursor = CreateCursor(bmp, null, hotSpot, scale);
            _cursors.Add(new WeakReference<Cursor>(existingCursor));
            return existingCursor;
        }

        public virtual Cursor Create(Texture tex, IntVector2D hotSpot = new IntVector2D(), float scale = 1)
        {
            if (tex == null)
                throw new ArgumentNullException(nameof(tex));

            // The temporary bitmap is disposed as soon as Create returns.
            using (var clipMap = tex.ToBitmap(true))
                return Create(clipMap, hotSpot, scale);
        }

        #endregion
        #region IEnumerable implementation

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public IEnumerator<Cursor> GetEnumerator()
        {
            // The index advances only past live entries. After a removal the next entry shifts
            // into the same slot, so [A, dead, B] yields A, removes the dead entry, then yields B.
            // Because the iterator is lazy, a caller that stops early, such as FirstOrDefault,
            // leaves later dead entries in place.
            for (int i = 0; i < _cursors.Count; )
            {
                Cursor c;
                if (_cursors[i].TryGetTarget(out c))
                {
                    yield return c;
                    i++;
                }
                else
                    _cursors.RemoveAt(i);
            }
        }

        #endregion
        #region ISerializer implementation

        bool IBaseSerializer<ObjectTextSerializer, IOTNode>.CanWrite(Type type)
        {
            // Writing accepts Cursor and any derived type, while CanRead below accepts only the
            // exact Cursor type.
            return typeof(Cursor).IsAssignableFrom(type);
        }

        void IBaseSerializer<ObjectTextSerializer, IOTNode>.Write(ObjectTextSerializer s, IOTNode node, object obj, 
            Type type, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            var crsr = (Cursor)obj;
            // This is the compact form: a file cursor with a zero hot spot and a scale of 1 stored
            // in a field node is written as just its path, which Read turns back into a Load with
            // default hot spot and scale.
            if (node is OTFieldNode && (IOPath)crsr.CreateParams.FilePath != null &&
                crsr.CreateParams.HotSpot == IntVector2D.Zero && crsr.CreateParams.Scale == 1f)
                s.Write(node, crsr.CreateParams.FilePath);
            else
            {
                var groupNode = node as OTGroupNode;
                if (groupNode == null)
                    groupNode = OTGroupNode.Replace(node, new string[0], new string[0]);
                if ((IOPath)crsr.CreateParams.FilePath != null)
                {
                    // A leftover OSCursor child is removed so the group describes only the file
                    // form.
                    if (groupNode.LocalChildren.Contains(nameof(crsr.CreateParams.OSCursor)))
                        groupNode.LocalChildren.Remove(nameof(crsr.CreateParams.OSCursor));
                    s.WriteToPath(groupNode, "File", crsr.CreateParams.FilePath);
                    // HotSpot is written when it is non-zero, or when the node already has one, so
                    // an old value is overwritten with zero rather than left stale. Scale follows
                    // the same rule.
                    if (crsr.CreateParams.HotSpot != IntVector2D.Zero || groupNode.Contains(nameof(crsr.CreateParams.HotSpot)))
                        s.WriteToPath(groupNode, nameof(crsr.CreateParams.HotSpot), crsr.CreateParams.HotSpot);
                    if (crsr.CreateParams.Scale != 1f || groupNode.Contains(nameof(crsr.CreateParams.Scale)))
                        s.WriteToPath(groupNode, nameof(crsr.CreateParams.Scale), crsr.CreateParams.Scale);
                }
                else if (crsr.CreateParams.OSCursor != null)
                {
                    // Read checks File before OSCursor, so a leftover File entry would win and
                    // must be removed.
                    if (groupNode.LocalChildren.Contains("File"))
                        groupNode.LocalChildren.Remove("File");
                    s.WriteToPath(groupNode, nameof(crsr.CreateParams.OSCursor), crsr.CreateParams.OSCursor.Value);
                }
                else
                    throw new SerializeException("Cannot serialize a Cursor that was neither loaded from a file or is not a system cursor.");
            }
        }

        bool IBaseDeserializer<ObjectTextSerializer, IOTNode>.CanRead(Type type)
        {
            return type == typeof(Cursor);
        }

        object IBaseDeserializer<ObjectTextSerializer, IOTNode>.Read(ObjectTextSerializer s, IOTNode node, Type type, 
            ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            if (node is OTFieldNode)
            {
                var filepath = s.Read<IO.AbsolutePath>(node);
                return Load((string)(IOPath)filepath);
            }
            // The cast is direct, so any node that is neither a field nor a group, such as a list,
            // throws here.
            var groupNode = (OTGroupNode)node;
            if (groupNode.Contains("File"))
            {
                var filepath = s.Read<IO.AbsolutePath>(groupNode["File"]);
                // These defaults match the values Write omits, so a group with only File reads
                // back as hot spot zero and scale 1.
                IntVector2D hotSpot = IntVector2D.Zero;
                if (groupNode.Contains(nameof(Cursor.CreationParameters.HotSpot)))
                    hotSpot = s.Read<IntVector2D>(groupNode[nameof(Cursor.CreationParameters.HotSpot)]);
                float scale = 1;
                if (groupNode.Contains(nameof(Cursor.CreationParameters.Scale)))
                    scale = s.Read<float>(groupNode[nameof(Cursor.CreationParameters.Scale)]);
                // Load runs with useExisting left true, so reading the same path, hot spot and
                // scale twice gives the same cursor instance.
                return Load((string)(IOPath)filepath, hotSpot, scale);
            }
            else if (groupNode.Contains(nameof(Cursor.CreationParameters.OSCursor)))
            {
                var osc = s.Read<OSCursor>(groupNode[nameof(Cursor.CreationParameters.OSCursor)]);
                // GetOSCursor validates the value and returns the cached instance for it.
                return GetOSCursor(osc);
            }
            throw new DeserializeException(
                "Cannot deserialize a cursor from a node that contains neither a " +
                "File or an OSCursor field.");
        }

        #endregion
        #region Construction

        protected CursorManager()
        {
            _osCursors = new Dictionary<OSCursor, Cursor>();
            _cursors = new List<WeakReference<Cursor>>();
        }

        #endregion
    }
}
