/*
 * Hands out cursors for a window and remembers what it has made. Operating system cursors are
 * built once per kind and held in a dictionary. File and bitmap cursors are held only through weak
 * references, so the manager never keeps them alive. Enumerating the manager yields the live
 * cursors and drops dead entries as it goes. Load walks that enumeration to reuse a match before
 * creating anything. The manager also serves as the object-text serializer for cursors, turning
 * each one back into the file path, hot spot or OS cursor that produced it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Halfling.Windows
{
    /// <summary>
    /// Defines operations for a cursor manager which is used to load cursors.
    /// </summary>
    public abstract partial class CursorManager : IEnumerable<Cursor>, Serialization.ObjectText.IObjectTextSerializer, Serialization.ObjectText.IObjectTextDeserializer
    {
        protected CursorManager()
        {
            // Holds strong references, so each OS cursor lives as long as the manager; these
            // cursors never appear in enumeration or in Load's reuse search.
            _osCursors = new Dictionary<OSCursor, Cursor>();
            // Weak references to cursors from Load and Create; dead entries are pruned lazily by
            // GetEnumerator.
            _cursors = new List<WeakReference<Cursor>>();
        }

        /// <summary>
        /// Gets an operating system cursor.
        /// </summary>
        /// <param name="osCursor">Operating system cursor to retrieve.</param>
        /// <returns>An object representing the operating system cursor.</returns>
        public Cursor GetOSCursor(OSCursor osCursor)
        {
            // IsDefined rejects any value that is not a single declared member, such as a bitwise
            // combination, before it can reach CreateOSCursor.
            if (!Enum.IsDefined(typeof(OSCursor), osCursor))
            {
                throw new InvalidEnumArgumentException(nameof(osCursor), (int)osCursor, typeof(OSCursor));
            }

            Cursor item;
            // The first request for a kind creates it, and later requests return that same
            // instance.
            if (!_osCursors.TryGetValue(osCursor, out item))
            {
                _osCursors.Add(osCursor, item = CreateOSCursor(osCursor));
            }
            return item;
        }
        /// <summary>
        /// Loads a cursor from a file.
        /// </summary>
        /// <param name="filepath">File that contains the ccursor image.</param>
        /// <param name="hotSpot">The hot spot of the cursor.</param>
        /// <param name="useExisting">If true, return an existing cursor that was previously loaded/created with
        /// the same filepath and hot spot.</param>
        public Cursor Load(string filepath, Geometry.IntVector2D hotSpot = default, bool useExisting = true)
        {
            if (filepath == null)
            {
                throw new ArgumentNullException(nameof(filepath));
            }

            // Search for an existing cursor
            if (useExisting)
            {
                // Enumerating this manager prunes collected cursors along the way; a match needs
                // both the same path string and the same hot spot, so one file loaded with two hot
                // spots yields two cursors.
                var existingCursor = this.FirstOrDefault(c => ((string)(IO.Path)c.CreateParams.FilePath) == filepath && c.CreateParams.HotSpot == hotSpot);
                if (existingCursor != null)
                {
                    return existingCursor;
                }
            }

            // Create a new cursor
            using (var bmp = new System.Drawing.Bitmap(filepath))
            {
                var item = CreateCursor(bmp, new IO.AbsolutePath(filepath), hotSpot);
                _cursors.Add(new WeakReference<Cursor>(item));
                return item;
            }
        }
        /// <summary>
        /// Creates a cursor from a Bitmap.
        /// </summary>
        /// <param name="bmp">The Bitmap to load.</param>
        /// <param name="hotSpot">The hot spot of the cursor.</param>
        /// <returns>The newly created cursor.</returns>
        public Cursor Create(System.Drawing.Bitmap bmp, Geometry.IntVector2D hotSpot = default)
        {
            // A null path marks the cursor as not from a file, so Write can only fail for it with
            // a SerializeException.
            var item = CreateCursor(bmp, null, hotSpot);
            _cursors.Add(new WeakReference<Cursor>(item));
            return item;
        }
        /// <summary>
        /// Creates a cursor from a texture.
        /// </summary>
        /// <param name="tex">The texture to load.</param>
        /// <param name="hotSpot">The hot spot of the cursor.</param>
        /// <returns>The newly created cursor.</returns>
        public virtual Cursor Create(Graphics.Texture tex, Geometry.IntVector2D hotSpot = default)
        {
            if (tex == null)
            {
                throw new ArgumentNullException(nameof(tex));
            }

            // The temporary bitmap is disposed after the bitmap overload returns; a derived class
            // that overrides this method can skip the conversion.
            using (var bmp = tex.ToBitmap(true))
            {
                return Create(bmp, hotSpot);
            }
        }

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
        public IEnumerator<Cursor> GetEnumerator()
        {
            // i advances only past live entries; after RemoveAt the next entry shifts into slot i.
            // For example, with [live, dead, live], the method yields slot 0, removes slot 1, and
            // then yields the former slot 2 from index 1.
            int i = 0;
            while (i < _cursors.Count)
            {
                if (_cursors[i].TryGetTarget(out Cursor cur))
                {
                    yield return cur;
                    ++i;
                }
                else
                {
                    _cursors.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Accepts Cursor and any subclass, while CanRead accepts only the exact Cursor type.
        /// </summary>
        bool Serialization.ObjectText.IObjectTextSerializer.CanWrite(Type type) =>
            typeof(Cursor).IsAssignableFrom(type);
        void Serialization.ObjectText.IObjectTextSerializer.Write(Serialization.ObjectText.ObjectTextSerializer s,
                                                                  ObjectText.IOTNode node,
                                                                  object obj,
                                                                  Type type,
                                                                  Serialization.ProgressTracker progressTracker)
        {
            if (s == null)
            {
                throw new ArgumentNullException(nameof(s));
            }
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }
            var cursor = (Cursor)obj;
            // The compact form applies only when the target is a field node, the cursor came from
            // a file and its hot spot is zero; Read turns that bare path back into Load(path) with
            // a zero hot spot.
            if (node is ObjectText.OTFieldNode && (IO.Path)cursor.CreateParams.FilePath != (IO.Path)null && cursor.CreateParams.HotSpot == Geometry.IntVector2D.Zero)
            {
                s.Write(node, cursor.CreateParams.FilePath);
            }
            else
            {
                var group = node as ObjectText.OTGroupNode;
                if (group == null)
                {
                    // Any node that is not a group is replaced through OTGroupNode.Replace, so the
                    // keyed form below has a group to write into.
                    group = ObjectText.OTGroupNode.Replace(node, new string[0], new string[0]);
                }

                if ((IO.Path)cursor.CreateParams.FilePath != (IO.Path)null)
                {
                    // A leftover OSCursor key from earlier contents is removed so the node holds
                    // only the file form.
                    if (group.LocalChildren.Contains(nameof(Cursor.CreationParameters.OSCursor)))
                    {
                        group.LocalChildren.Remove(nameof(Cursor.CreationParameters.OSCursor));
                    }

                    s.Write(group, "File", cursor.CreateParams.FilePath);
                    // HotSpot is written when it is nonzero, and also when the key already exists
                    // so an old value is overwritten. A zero hot spot on a fresh group is left
                    // out, and Read defaults it to zero.
                    if (cursor.CreateParams.HotSpot != Geometry.IntVector2D.Zero || group.Contains("HotSpot"))
                    {
                        s.Write(group, "HotSpot", cursor.CreateParams.HotSpot);
                    }
                }
                else
                {
                    if (cursor.CreateParams.OSCursor != null)
                    {
                        // Read checks File before OSCursor, so a stale File key would make this
                        // node load as a file cursor.
                        if (group.LocalChildren.Contains("File"))
                        {
                            group.LocalChildren.Remove("File");
                        }
                        s.Write(group, nameof(Cursor.CreationParameters.OSCursor), cursor.CreateParams.OSCursor.Value);
                    }
                    else
                    {
                        // This branch handles cursors made by Create, which have neither a path
                        // nor an OS cursor.
                        throw new Serialization.SerializeException("Cannot serialize a Cursor that was neither loaded from a file or is not a system cursor.");
                    }
                }
            }
        }

        bool Serialization.ObjectText.IObjectTextDeserializer.CanRead(Type type) => type == typeof(Cursor);
        object Serialization.ObjectText.IObjectTextDeserializer.Read(Serialization.ObjectText.ObjectTextSerializer s,
                                                                     ObjectText.IOTNode node,
                                                                     Type type,
                                                                     Serialization.ProgressTracker progressTracker)
        {
            if (s == null)
            {
                throw new ArgumentNullException(nameof(s));
            }
            if (node == null)
            {
                throw new ArgumentNullException(nameof(node));
            }

            // A field node holds only the path, so the loaded cursor gets a zero hot spot and
            // reuses any matching cursor already loaded.
            if (node is ObjectText.OTFieldNode)
            {
                var filepath = s.Read<IO.AbsolutePath>(node);
                return Load((string)(IO.Path)filepath);
            }
            else
            {
                // The cast throws InvalidCastException for a node that is neither a field node nor
                // a group node.
                var group = (ObjectText.OTGroupNode)node;
                // File wins over OSCursor when both keys are present.
                if (group.Contains("File"))
                {
                    var filepath = s.Read<IO.AbsolutePath>(group["File"]);
                    var hotSpot = Geometry.IntVector2D.Zero;
                    if (group.Contains("HotSpot"))
                    {
                        hotSpot = s.Read<Geometry.IntVector2D>(group["HotSpot"]);
                    }
                    return Load((string)(IO.Path)filepath, hotSpot);
                }
                else if (group.Contains(nameof(Cursor.CreationParameters.OSCursor)))
                {
                    return GetOSCursor(s.Read<OSCursor>(group[nameof(Cursor.CreationParameters.OSCursor)]));
                }
                else
                {
                    throw new Serialization.DeserializeException("Cannot deserialize a cursor from a node that contains neither a File or an OSCursor field.");
                }
            }
        }
    }

    /// <summary>
    /// Represents a cursor.
    /// </summary>
    [Serialization.TrackMultipleReferences]
    public abstract partial class Cursor : IDisposable
    {
        protected Cursor(Geometry.IntVector2D size, CreationParameters createParams)
        {
            Size = size;
            CreateParams = createParams;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
        }
        /// <summary>
        /// The base version releases nothing; subclasses that own native handles override this to
        /// free them.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        public partial class CreationParameters
        {
            /// <summary>
            /// filePath is null for cursors that are not from a file, and osCursor is null for
            /// cursors that are not OS cursors; Write depends on this to choose the key it writes.
            /// </summary>
            public CreationParameters(IO.AbsolutePath filePath, OSCursor? osCursor, Geometry.IntVector2D hotSpot)
            {
                FilePath = filePath;
                OSCursor = osCursor;
                HotSpot = hotSpot;
            }
        }
    }
    /// <summary>
    /// Event args generated by the Window.PaintTick event.
    /// </summary>
    public partial class DirtyRegionEventArgs : EventArgs
    {
        /// <summary>
        /// Holds the rectangle that needs repainting.
        /// </summary>
        public DirtyRegionEventArgs(Geometry.IntRect dirtyRegion)
        {
            DirtyRegion = dirtyRegion;
        }
    }
}
