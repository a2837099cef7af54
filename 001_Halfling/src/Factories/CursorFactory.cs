using System;
using System.Collections.Generic;
using System.Drawing;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Windows;

namespace Halfling.Factories {
	/// <summary>
	/// Creates and caches <see cref="Cursor"/> objects and contains all sorts of factory methods for dealing with them.
	/// </summary>
	public class CursorFactory : ICursorFactory, IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer {
		private readonly Window _win;
		private readonly List<WeakReference<Cursor>> _cursors = new List<WeakReference<Cursor>>();


		/// <summary>
		/// Creates a <see cref="CursorFactory"/> that makes and caches Cursors for the given <see cref="Window"/>.
		/// <paramref name="win"/> cannot be null.
		/// </summary>
		public CursorFactory(Window win) {
			if(win == null) { throw new ArgumentNullException(nameof(win)); }
			_win = win;
		}


		/// <summary>
		/// Determines if <paramref name="type"/> is a type that can be serialized by this serializer.
		/// This method is useful when dealing with interfaces or abstract classes.
		/// Returns true if values of this type can be serialized or false if they cannot.
		/// </summary>
		public bool CanWrite(Type type) {
			if(type == null) { throw new ArgumentNullException(nameof(type)); }
			return typeof(Cursor).IsAssignableFrom(type);
		}
		/// <summary>
		/// Writes the <see cref="Cursor"/> to the given GenericSerial.
		/// Throws an exception if <paramref name="writer"/> or <paramref name="obj"/> is null.
		/// </summary>
		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker) {
			if(writer == null) { throw new ArgumentNullException(nameof(writer)); }
			if(obj == null) { throw new ArgumentNullException(nameof(obj)); }
			Cursor cursor = (Cursor)obj;

			// Write whether it's a cursor file or a system resource cursor
			if((Path)cursor.FilePath != (Path)null) {
				writer.Write("IsOSCursor", false);
				writer.Write("File", cursor.FilePath);
				writer.Write("HotSpot", cursor.HotSpot);
			} else if(cursor.OSCursor.HasValue) {
				writer.Write("IsOSCursor", true);
				writer.Write("OSCursor", cursor.OSCursor.Value);
			} else {
				throw new SerializeException("Cannot serialize a Cursor that was neither loaded from a file or is not a system cursor.");
			}
		}
		/// <summary>
		/// Writes the <see cref="Cursor"/> as an <see cref="INode"/>.
		/// Throws an exception if <paramref name="s"/>, <paramref name="node"/>, or <paramref name="obj"/> is null.
		/// </summary>
		public void Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker) {
			if(s == null) { throw new ArgumentNullException(nameof(s)); }
			if(node == null) { throw new ArgumentNullException(nameof(node)); }
			if(obj == null) { throw new ArgumentNullException(nameof(obj)); }
			Cursor cursor = (Cursor)obj;

			// Write the filename if it is loaded from a file, and has no HotSpot
			if(node is Field && (Path)cursor.FilePath != (Path)null && cursor.HotSpot == IntVector2D.Zero) {
				s.Write(node, cursor.FilePath);
				return;
			}

			// Make sure node is a group
			Group group = node as Group;
			if(group == null) {
				group = Group.Replace(node);
			}

			// Write whether it's a cursor file or a system resource cursor
			if((Path)cursor.FilePath != (Path)null) {
				if(group.LocalChildren.Contains("OSCursor")) {
					group.LocalChildren.Remove("OSCursor");
				}
				s.Write(group, "File", cursor.FilePath);
				if(cursor.HotSpot != IntVector2D.Zero || group.Contains("HotSpot")) {
					s.Write(group, "HotSpot", cursor.HotSpot);
				}
			} else if(cursor.OSCursor.HasValue) {
				if(group.LocalChildren.Contains("File")) {
					group.LocalChildren.Remove("File");
				}
				s.Write(group, "OSCursor", cursor.OSCursor.Value);
			} else {
				throw new SerializeException("Cannot serialize a Cursor that was neither loaded from a file or is not a system cursor.");
			}
		}

		/// <summary>
		/// Determines if the deserializer can return a <see cref="Type"/>.
		/// This method is useful when dealing with interfaces or abstract classes.
		/// Returns true if values of this type can be serialized or false if they cannot.
		/// </summary>
		public bool CanRead(Type type) {
			if(type == null) { throw new ArgumentNullException(nameof(type)); }
			return type == typeof(Cursor);
		}
		/// <summary>
		/// Reads a <see cref="Cursor"/> from the given <see cref="GenericSerial"/>.
		/// Throws an exception if <paramref name="reader"/> is null.
		/// </summary>
		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker) {
			if(reader == null) { throw new ArgumentNullException(nameof(reader)); }

			// Check if this is a system cursor
			if(reader.Read<bool>("IsOSCursor")) {
				return GetOSCursor(reader.Read<OSCursor>("OSCursor"));
			} else {   // It's not, so create the cursor normally
				string filename = reader.Read<string>("File");
				IntVector2D hotSpot = reader.Read<IntVector2D>("HotSpot");

				return Create(filename, hotSpot);
			}
		}
		/// <summary>
		/// Reads a <see cref="Cursor"/> from an <see cref="INode"/>.
		/// Throws an exception if <paramref name="s"/> or <paramref name="node"/> is null.
		/// </summary>
		public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker) {
			if(s == null) { throw new ArgumentNullException(nameof(s)); }
			if(node == null) { throw new ArgumentNullException(nameof(node)); }

			// If the node is a field, process it as a filename
			if(node is Field) {
				AbsolutePath filename = s.Read<AbsolutePath>(node);
				return Create(filename, default(IntVector2D));
			}

			// Read it as a group
			Group group = (Group)node;
			// Check if there's a "File" field
			if(group.Contains("File")) {
				AbsolutePath filename = s.Read<AbsolutePath>(group["File"]);
				IntVector2D hotSpot = IntVector2D.Zero;
				if(group.Contains("HotSpot")) {
					hotSpot = s.Read<IntVector2D>(group["HotSpot"]);
				}

				return Create(filename, hotSpot);
			}
			// Otherwise check if it says it's an OS Cursor
			if(group.Contains("OSCursor")) {
				return GetOSCursor(s.Read<OSCursor>(group["OSCursor"]));
			}
			// If neither, the file is mangled or modified
			throw new DeserializeException("Cannot deserialize a cursor from a node that contains neither a File or an OSCursor field.");
		}

		/// <summary>
		/// Gets a <see cref="Cursor"/> for the given <see cref="Window"/>.
		/// </summary>
		public Cursor GetOSCursor(OSCursor osCursor) {
			return _win.GetOSCursor(osCursor);
		}

		/// <summary>
		/// Gets a <see cref="Cursor"/> with the given params from the <see cref="CursorFactory"/>,
		/// creating a new one if needed.
		/// </summary>
		public Cursor Create(string filename, IntVector2D hotSpot = default(IntVector2D)) {
			if(filename == null) { throw new ArgumentNullException(nameof(filename)); }

			Cursor c = Find(filename, hotSpot);
			if(c != null) { return c; }

			c = _win.CreateCursor(filename, hotSpot);
			Store(c);

			return c;
		}
		/// <summary>
		/// Gets a <see cref="Cursor"/> with the given params from the <see cref="CursorFactory"/>.
		/// </summary>
		public Cursor Create(Bitmap bmp, IntVector2D hotSpot = default(IntVector2D)) {
			return _win.CreateCursor(bmp, hotSpot);
		}
		/// <summary>
		/// Gets a <see cref="Cursor"/> with the given params from the <see cref="CursorFactory"/>.
		/// </summary>
		public Cursor Create(Texture tex, IntVector2D hotSpot = default(IntVector2D)) {
			return _win.CreateCursor(tex, hotSpot);
		}

		/// <summary>
		/// Places the cursor in the cache. <paramref name="cursor"/> cannot be null.
		/// </summary>
		public void Store(Cursor cursor) {
			if(cursor == null) { throw new ArgumentNullException(nameof(cursor)); }

			WeakReference<Cursor> wr = new WeakReference<Cursor>(cursor);
			_cursors.Add(wr);
		}

		/// <summary>
		/// Removes the cursor from the cache.
		/// Returns true if the cursor was removed, or false if it was not found.
		/// <paramref name="cursor"/> cannot be null.
		/// </summary>
		public bool Remove(Cursor cursor) {
			if(cursor == null) { throw new ArgumentNullException(nameof(cursor)); }

			bool removed = false;
			// Look for the cursor and any null references
			_cursors.RemoveAll(wr => {
				if(!wr.TryGetTarget(out Cursor c)) { return true; }

				if(c == cursor) {
					removed = true;
					return true;
				}

				return false;
			});

			return removed;
		}

		/// <summary>
		/// Looks for a cursor in the cache with the given <paramref name="filename"/>.
		/// Returns the cursor or null if it was not found.
		/// <paramref name="filename"/> cannot be null.
		/// </summary>
		public Cursor Find(string filename) {
			if(filename == null) { throw new ArgumentNullException(nameof(filename)); }

			Cursor found = null;

			List<WeakReference<Cursor>> removes = new List<WeakReference<Cursor>>();

			AbsolutePath file = new AbsolutePath(filename);

			foreach(WeakReference<Cursor> wr in _cursors) {
				if(wr.TryGetTarget(out Cursor c)) {
					if(found == null && (Path)c.FilePath == (Path)file) {
						found = c;
					}
				} else {
					removes.Add(wr);
				}
			}

			foreach(WeakReference<Cursor> wr in removes) {
				_cursors.Remove(wr);
			}

			return found;
		}
		/// <summary>
		/// Looks for a cursor in the cache with the given params.
		/// Returns the cursor or null if it was not found.
		/// <paramref name="filename"/> cannot be null.
		/// </summary>
		public Cursor Find(string filename, IntVector2D hotSpot) {
			if(filename == null) { throw new ArgumentNullException(nameof(filename)); }

			Cursor found = null;

			List<WeakReference<Cursor>> removes = new List<WeakReference<Cursor>>();

			AbsolutePath file = new AbsolutePath(filename);

			foreach(WeakReference<Cursor> wr in _cursors) {
				if(wr.TryGetTarget(out Cursor c)) {
					if(found == null && (Path)c.FilePath == (Path)file && c.HotSpot == hotSpot) {
						found = c;
					}
				} else {
					removes.Add(wr);
				}
			}

			foreach(WeakReference<Cursor> wr in removes) {
				_cursors.Remove(wr);
			}

			return found;
		}
	}
}
