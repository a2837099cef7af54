using Halfling.Geometry;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Windows;
using System;
using System.Collections.Generic;

namespace Halfling.Factories
{
	public partial class CursorFactory : IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer
	{
		//
		// Window factory methods
		//

		/// <summary>
		/// Creates a cursor factory attached to the specified window.
		/// </summary>
		/// <param name="win"></param>
		public CursorFactory(Window win)
		{
			// Check args
			if (win == null) throw new ArgumentNullException(nameof(win));

			// Store
			_win = win;

			// Init
			_cursors = new List<WeakReference<Cursor>>();
		}

		/// <summary>
		/// Retrieve an OS cursor.
		/// </summary>
		/// <param name="osCursor"></param>
		/// <returns></returns>
		public Cursor GetOSCursor(OSCursor osCursor)
		{
			return _win.GetOSCursor(osCursor);
		}

		/// <summary>
		/// Loads a cursor from a file.
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="hotSpot"></param>
		/// <returns></returns>
		public Cursor Create(string filename, IntVector2D hotSpot = default)
		{
			// Check args
			if (filename == null) throw new ArgumentNullException(nameof(filename));

			// Look in already created cursors
			Cursor cursor = Find(filename, hotSpot);
			if (cursor == null)
			{
				cursor = _win.CreateCursor(filename, hotSpot);
				Store(cursor);
			}
			return cursor;
		}

		/// <summary>
		/// Creates a cursor from a bitmap. This is called an "unshared resource" because the factory cannot retrieve the cursor from cache. 
		/// </summary>
		/// <param name="bmp"></param>
		/// <param name="hotSpot"></param>
		/// <returns></returns>
		public Cursor Create(System.Drawing.Bitmap bmp, IntVector2D hotSpot = default)
		{
			return _win.CreateCursor(bmp, hotSpot);
		}

		/// <summary>
		/// Creates a cursor from a texture. This is called an "unshared resource" because the factory cannot retrieve the cursor from cache.
		/// </summary>
		/// <param name="tex"></param>
		/// <param name="hotSpot"></param>
		/// <returns></returns>
		public Cursor Create(Graphics.Texture tex, IntVector2D hotSpot = default)
		{
			return _win.CreateCursor(tex, hotSpot);
		}

		/// <summary>
		/// Stores a cursor opened from a file.
		/// </summary>
		/// <param name="cursor"></param>
		public void Store(Cursor cursor)
		{
			// Check args
			if (cursor == null)
				throw new ArgumentNullException(nameof(cursor));

			// Store
			WeakReference<Cursor> weakCursor = new WeakReference<Cursor>(cursor);
			_cursors.Add(weakCursor);
		}

		/// <summary>
		/// Removes a cursor from storage, and returns whether the cursor has been found and removed.
		/// </summary>
		/// <param name="cursor"></param>
		/// <returns></returns>
		public bool Remove(Cursor cursor)
		{
			// Check args
			if (cursor == null)
				throw new ArgumentNullException(nameof(cursor));

			// Remove
			bool removed = false;
			_cursors.RemoveAll(wr =>
			{
				if (!wr.TryGetTarget(out Cursor cs))
				{
					return true;
				}
				else if (cs == cursor) 
				{
					removed = true; 
					return true;
				}
				return false;
			});
			return removed;
		}

		/// <summary>
		/// Looks for a cursor based on the set loading options.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public Cursor Find(string filename)
		{
			// Check args
			if (filename == null) throw new ArgumentNullException(nameof(filename));

			// Find
			Cursor cursor = null;
			List<WeakReference<Cursor>> removeList = new List<WeakReference<Cursor>>();
			AbsolutePath filepath = new AbsolutePath(filename);	//Filepath needs to be an absolute path or different cursors with the same filename might not be recognized as the same
			foreach (WeakReference<Cursor> weakCursor in _cursors)
			{
				if (weakCursor.TryGetTarget(out Cursor cs))
				{
					if (cursor == null && cs.FilePath == filepath)
					{
						cursor = cs;
					}
				}
				else
				{
					removeList.Add(weakCursor);
				}
			}

			// Remove null references of cursors
			foreach (WeakReference<Cursor> weakCursor in removeList)
			{
				_cursors.Remove(weakCursor);
			}
			return cursor;
		}

		/// <summary>
		/// Looks for a cursor based on the set loading options.
		/// </summary>
		/// <param name="filename"></param>
		/// <param name="hotSpot"></param>
		/// <returns></returns>
		public Cursor Find(string filename, IntVector2D hotSpot)
		{
			// Check args
			if (filename == null) throw new ArgumentNullException(nameof(filename));

			// Find
			Cursor cursor = null;
			List<WeakReference<Cursor>> removeList = new List<WeakReference<Cursor>>();
			AbsolutePath filepath = new AbsolutePath(filename);	//Filepath needs to be an absolute path or different cursors with the same filename might not be recognized as the same

			// Look through cursors for a cursor with the same filepath
			foreach (WeakReference<Cursor> weakCursor in _cursors)
			{
				if (weakCursor.TryGetTarget(out Cursor cs))
				{
					if (cursor == null && cs.FilePath == filepath && cs.HotSpot == hotSpot)
					{
						// Found a cursor matching the filename and the hotspot, save it
						cursor = cs;
					}
				}
				else
				{
					// Found cursor that no longer exists in memory, mark it for removal from the masterlist
					removeList.Add(weakCursor);
				}
			}

			// Remove null references of cursors
			foreach (WeakReference<Cursor> weakCursor in removeList)
			{
				_cursors.Remove(weakCursor);
			}

			// Return
			return cursor;
		}

		//
		// Serialization
		//

		bool IObjectTextSerializer.CanWrite(Type type)
		{
			// Check args
			if (type == null) throw new ArgumentNullException(nameof(type));

			// Test
			return typeof(Cursor).IsAssignableFrom(type);
		}
		bool IGenericSerializer.CanWrite(Type type)
		{
			// Check args
			if (type == null) throw new ArgumentNullException(nameof(type));

			// Test
			return typeof(Cursor).IsAssignableFrom(type);
		}
		void IGenericSerializer.Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
		{
			// Check args
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			if (obj == null) throw new ArgumentNullException(nameof(obj));

			// Get
			Cursor cursor = (Cursor)obj;

			// Serialize
			if (cursor.FilePath != null)
			{
				writer.Write("IsOSCursor", false);
				writer.Write("File", cursor.FilePath);
				writer.Write("HotSpot", cursor.HotSpot);
			}
			else
			{
				if (cursor.OSCursor != null)
				{
					writer.Write("IsOSCursor", true);
					writer.Write("OSCursor", cursor.OSCursor.Value);
				}
				else
				{
					throw new SerializeException("Cannot serialize a Cursor that was neither loaded from a file or is not a system cursor.");
				}
			}
		}
		void IObjectTextSerializer.Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
		{
			// Check args
			if (s == null) throw new ArgumentNullException(nameof(s));
			if (node == null) throw new ArgumentNullException(nameof(node));
			if (obj == null) throw new ArgumentNullException(nameof(obj));

			// Get
			Cursor cursor = (Cursor)obj;

			// Check for default
			if (node is Field && cursor.FilePath != null && cursor.HotSpot == IntVector2D.Zero)
			{
				s.Write(node, cursor.FilePath);
				return;
			}

			// Prepare group
			Group group = node as Group;
			if (group == null)
				group = Group.Replace(node);

			// Serialize
			if (cursor.FilePath != null)
			{
				if (group.LocalChildren.Contains("OSCursor"))
					group.LocalChildren.Remove("OSCursor");
				s.Write(group, "File", cursor.FilePath);

				if (cursor.HotSpot != IntVector2D.Zero
					|| group.Contains("HotSpot"))
					s.Write(group, "HotSpot", cursor.HotSpot);
			}
			else
			{
				if (cursor.OSCursor != null)
				{
					if (group.LocalChildren.Contains("File"))
						group.LocalChildren.Remove("File");
					s.Write(group, "OSCursor", cursor.OSCursor.Value);
				}
				else
				{
					throw new SerializeException("Cannot serialize a Cursor that was neither loaded from a file or is not a system cursor.");
				}
			}
		}

		bool IObjectTextDeserializer.CanRead(Type type)
		{
			// Check args
			if (type == null) throw new ArgumentNullException(nameof(type));

			// Test
			return type == typeof(Cursor);
		}
		bool IGenericDeserializer.CanRead(Type type)
		{
			// Check args
			if (type == null) throw new ArgumentNullException(nameof(type));

			// Test
			return type == typeof(Cursor);
		}
		object IGenericDeserializer.Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
		{
			// Check args
			if (reader == null) throw new ArgumentNullException(nameof(reader));

			// Read
			bool isOSCursor = reader.Read<bool>("IsOSCursor");
			if (isOSCursor)
			{
				OSCursor osCursor = reader.Read<OSCursor>("OSCursor");
				return GetOSCursor(osCursor);
			}
			else
			{
				string filename = reader.Read<string>("File");
				IntVector2D hotspot = reader.Read<IntVector2D>("HotSpot");
				return Create(filename, hotspot);
			}
		}
		public object Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
		{
			// Check args
			if (s == null) throw new ArgumentNullException(nameof(s));
			if (node == null) throw new ArgumentNullException(nameof(node));

			// Handle Field
			if (node is Field)
			{
				AbsolutePath filepath = s.Read<AbsolutePath>(node);
				return Create(filepath, default);
			}

			// Handle Group
			Group group = (Group)node;
			if (group.Contains("File"))
			{
				// Read
				AbsolutePath filepath = s.Read<AbsolutePath>(group["File"]);
				IntVector2D hotspot = IntVector2D.Zero;
				if (group.Contains("HotSpot"))
					hotspot = s.Read<IntVector2D>(group["HotSpot"]);

				// Return
				return Create(filepath, hotspot);
			}

			if (group.Contains("OSCursor"))
			{
				OSCursor osCursor = s.Read<OSCursor>(group["OSCursor"]);
				return GetOSCursor(osCursor);
			}

			throw new DeserializeException("Cannot deserialize a cursor from a node that contains neither a File or an OSCursor field.");
		}
	}
}
