/*
 * Caches cursors for a window and serializes them as object text. OS cursors are created once per
 * enum value through CreateOSCursor and kept in a dictionary for the life of the manager. Cursors
 * built from files or bitmaps come from CreateCursor and are held only by weak references, so they
 * can be collected; enumeration yields the OS cursors first, then the live tracked ones. The
 * writer stores a cursor as its file settings or its OS cursor, and the reader turns those back
 * into calls to Load or GetOSCursor, which may reuse an existing cursor.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Performance;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Halfling.Unsafe;
using Path = System.IO.Path;

namespace Halfling.Windows
{
    /// <summary>
    /// Manages loaded cursors for a window.
    /// </summary>
    public abstract partial class CursorManager : IBaseSerializer<ObjectTextSerializer, IOTNode>, IEnumerable<Cursor>
    {
        protected CursorManager()
        {
            _osCursors = new Dictionary<OSCursor, Cursor>();
            // Weak references let tracked cursors be collected; dead entries are pruned during
            // enumeration.
            _cursors = new List<WeakReference<Cursor>>();
        }

        /// <summary>
        /// Gets a default OS cursor.
        /// </summary>
        public Cursor GetOSCursor(OSCursor osCursor)
        {
            // Rejects casted integers outside the enum before they can become dictionary keys.
            if (!Enum.IsDefined(typeof(OSCursor), osCursor))
            {
                throw new InvalidEnumArgumentException(nameof(osCursor), (int)osCursor, typeof(OSCursor));
            }

            if (!_osCursors.TryGetValue(osCursor, out Cursor curs))
            {
                // Created lazily, so each OS cursor is built at most once per manager.
                _osCursors.Add(osCursor, curs = CreateOSCursor(osCursor));
            }
            return curs;
        }

        public Cursor Load(string filepath, IntVector2D hotSpot = default(IntVector2D), float scale = 1.0f, bool useExisting = true)
        {
            if (filepath == null)
                throw new ArgumentNullException(nameof(filepath));

            if (useExisting)
            {
                // Searches every cursor this manager enumerates, including OS cursors; the scale
                // must match exactly, so 1.0 and 1.0001 yield separate cursors.
                Cursor curs = this.FirstOrDefault(c => (string)c.CreateParams.FilePath == filepath && c.CreateParams.HotSpot == hotSpot && c.CreateParams.Scale.Equals(scale));
                if (curs != null)
                    return curs;
            }

            // The bitmap is disposed as soon as CreateCursor returns, so implementations must copy
            // any pixel data they keep.
            using (var img = new System.Drawing.Bitmap(filepath))
            {
                var curs = CreateCursor(img, new AbsolutePath(filepath), hotSpot, scale);
                _cursors.Add(new WeakReference<Cursor>(curs));
                return curs;
            }
        }

        /// <summary>
        /// Always makes a new cursor with no file path; the caller keeps ownership of bmp.
        /// </summary>
        public Cursor Create(System.Drawing.Bitmap bmp, IntVector2D hotSpot = default(IntVector2D), float scale = 1.0f)
        {
            var curs = CreateCursor(bmp, null, hotSpot, scale);
            _cursors.Add(new WeakReference<Cursor>(curs));
            return curs;
        }

        public virtual Cursor Create(Texture tex, IntVector2D hotSpot = default (IntVector2D), float scale = 1.0f)
        {
            if (tex == null)
                throw new ArgumentNullException(nameof(tex));

            // The temporary bitmap is disposed once the cursor is created.
            using (var img = tex.ToBitmap(true))
            {
                return Create(img, hotSpot, scale);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
        
        public IEnumerator<Cursor> GetEnumerator()
        {
            foreach (var curs in _osCursors.Values)
            {
                yield return curs;
            }
            
            // The index advances only past live entries; a dead entry is removed in place, so the
            // next entry slides into slot i. Example: entries [live, dead, live] yield two cursors
            // and leave a list of two.
            int i = 0;
            while (i < _cursors.Count)
            {
                if (_cursors[i].TryGetTarget(out Cursor curs))
                {
                    yield return curs;
                    ++i;
                }
                else
                {
                    _cursors.RemoveAt(i);
                }
            }
        }

        bool IBaseSerializer<ObjectTextSerializer, IOTNode>.CanWrite(Type type)
        {
            return typeof(Cursor).IsAssignableFrom(type);
        }

        void IBaseSerializer<ObjectTextSerializer, IOTNode>.Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));
            if (node == null)
                throw new ArgumentNullException(nameof(node));
            if (obj == null)
                throw new ArgumentNullException(nameof(obj));

            var curs = (Cursor)obj;
            // Short form: a field node holding only the path, used when the hot spot is zero and
            // the scale is 1.
            if (node is OTFieldNode && curs.CreateParams.FilePath != null && curs.CreateParams.HotSpot == IntVector2D.Zero && curs.CreateParams.Scale.Equals(1.0f))
            {
                s.Write(node, curs.CreateParams.FilePath);
                return;
            }

            // Any other node is turned into a group so that named children can be written.
            var group = node as OTGroupNode ?? OTGroupNode.Replace(node);
            if (curs.CreateParams.FilePath != null)
            {
                // Removes a stale OSCursor child so that the group never holds both kinds.
                if (group.LocalChildren.Contains(nameof(OSCursor)))
                    group.LocalChildren.Remove(nameof(OSCursor));

                s.WriteToPath(group, "File", curs.CreateParams.FilePath);
                // Default values are skipped unless the key already exists, in which case it is
                // overwritten so that no stale value remains.
                if (curs.CreateParams.HotSpot != IntVector2D.Zero || group.Contains("HotSpot"))
                    s.WriteToPath(group, "HotSpot", curs.CreateParams.HotSpot);
                if (!curs.CreateParams.Scale.Equals(1.0f) || group.Contains("Scale"))
                    s.WriteToPath(group, "Scale", curs.CreateParams.Scale);
            }
            else if (curs.CreateParams.OSCursor != null)
            {
                if (group.LocalChildren.Contains("File"))
                    group.LocalChildren.Remove("File");

                s.WriteToPath(group, nameof(OSCursor), curs.CreateParams.OSCursor.Value);
            }
            else
            {
                // Cursors made from a bitmap or texture have neither a file path nor an OS cursor.
                throw new SerializeException("Cannot serialize a Cursor that was neither loaded from a file or is not a system cursor.");
            }
        }

        bool IBaseDeserializer<ObjectTextSerializer, IOTNode>.CanRead(Type type)
        {
            // Only the exact base type is accepted here, while CanWrite also accepts subclasses.
            return type == typeof(Cursor);
        }

        object IBaseDeserializer<ObjectTextSerializer, IOTNode>.Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            if (s == null)
                throw new ArgumentNullException(nameof(s));
            if (node == null)
                throw new ArgumentNullException(nameof(node));

            if (node is OTFieldNode)
            {
                var path = s.Read<AbsolutePath>(node);
                // A field node carries only a path, so the defaults from the short form are
                // restored.
                return Load((string)path, hotSpot: default(IntVector2D), scale: 1);
            }
            else
            {
                var group = (OTGroupNode)node;
                // File is checked before OSCursor, so it wins if both are present.
                if (group.Contains("File"))
                {
                    var path = s.Read<AbsolutePath>(group["File"]);
                    var hotSpot = default(IntVector2D);
                    if (group.Contains("HotSpot"))
                    {
                        hotSpot = s.Read<IntVector2D>(group["HotSpot"]);
                    }

                    float scale = 1.0f;
                    if (group.Contains("Scale"))
                    {
                        scale = s.Read<float>(group["Scale"]);
                    }

                    // Load reuses any existing cursor with the same path, hot spot and scale.
                    return Load((string)path, hotSpot, scale);
                }
                else if (group.Contains(nameof(OSCursor)))
                {
                    var osCursor = s.Read<OSCursor>(group[nameof(OSCursor)]);
                    return GetOSCursor(osCursor);
                }
                else
                {
                    throw new DeserializeException("Cannot deserialize a cursor from a node that contains neither a File or an OSCursor field.");
                }
            }
        }
    }
}
