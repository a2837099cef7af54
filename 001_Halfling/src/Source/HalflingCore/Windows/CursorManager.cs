using System;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using SWF = System.Windows.Forms;

namespace Halfling.Windows
{
	public abstract partial class CursorManager
		: IEnumerable<Cursor>
		, IGenericSerializer
		, IObjectTextSerializer
		, IGenericDeserializer
		, IObjectTextDeserializer
	{
		private Dictionary<OSCursor, Cursor> _osCursors;
		private List<WeakReference<Cursor>> _cursors;

		/// <summary>
		/// Gets an osCursor.
		/// </summary>
		/// <param name="osCursor">The cursor to get.</param>
		/// <returns>A Cursor object representing the given type of cursor.</returns>
		/// <exception cref="InvalidEnumArgumentException">If the value of osCursor is not a member of the OSCursor enumeration.</exception>
		public Cursor GetOSCursor(OSCursor osCursor)
		{
			if (!Enum.IsDefined(typeof(OSCursor), osCursor))
			{
				throw new System.ComponentModel.InvalidEnumArgumentException(
					"osCursor",
					(int)osCursor,
					typeof(OSCursor));
			}

			Cursor c;
			if (!this._osCursors.TryGetValue(osCursor, out c))
			{
				this._osCursors.Add(osCursor, c = this.CreateOSCursor(osCursor));
			}

			return c;
		}

		// Methods
		/// <summary>
		/// Loads a new cursor, or returns an existing one.
		/// </summary>
		/// <param name="filepath">
		///		The path of the file containing the content of the cursor, 
		///		relative to the application directory.
		///	</param>
		/// <param name="hotSpot">
		///		The position on the cursor that represnts the "tip" of the cursor.
		///		For example, on a default cursor, it is the point around (0,0).
		///	</param>
		/// <param name="useExisting">
		///		If true, the cursor manager will be search for an 
		///		existing cursor that was loaded from the given file path.
		///		If one is found, it is returned by this method.
		///		If false, a new Cursor object is created for every load,
		///		and is not the same as any other cursor, even if they are used for the exact same image.
		///	</param>
		/// <returns>A Cursor object that matches the given parameters.</returns>
		public Cursor Load(string filepath, IntVector2D hotSpot = new IntVector2D(), bool useExisting = true)
		{
			if (filepath == null)
				throw new ArgumentNullException(nameof(filepath));

			if (useExisting)
			{
				Cursor existing = this.FirstOrDefault(
					c => (string)c.CreateParams.FilePath == filepath
					&& c.CreateParams.HotSpot == hotSpot);
				if (existing != null)
					return existing;
			}

			using (var sdCursor = new System.Drawing.Bitmap(filepath))
			{
				var cursor = this.CreateCursor(
					sdCursor,
					new AbsolutePath(filepath),
					hotSpot);
				this._cursors.Add(new WeakReference<Cursor>(cursor));
				return cursor;
			}
		}
		/// <summary>
		/// Creates a new cursor.
		/// </summary>
		/// <param name="bmp">The image that the resulting cursor will show.</param>
		/// <param name="hotSpot">
		///		The position on the cursor that represnts the "tip" of the cursor.
		///		For example, on a default cursor, it is the point around (0,0).
		///	</param>
		/// <returns>A Cursor object that matches the given parameters.</returns>
		public Cursor Create(System.Drawing.Bitmap bmp, IntVector2D hotSpot = new IntVector2D())
		{
			var cursor = this.CreateCursor(bmp, null, hotSpot);
			this._cursors.Add(new WeakReference<Cursor>(cursor));
			return cursor;
		}
		/// <summary>
		/// Creates a new cursor.
		/// </summary>
		/// <param name="tex">
		///		A Texture object from which a System.Drawing.Bitmap will be derived,
		///		which is then passed to CreateCursor.
		///	</param>
		/// <param name="hotSpot">
		///		The position on the cursor that represnts the "tip" of the cursor.
		///		For example, on a default cursor, it is the point around (0,0).
		///	</param>
		/// <returns>A Cursor object that matches the given parameters.</returns>
		public virtual Cursor Create(Texture tex, IntVector2D hotSpot = new IntVector2D())
		{
			if (tex == null)
				throw new ArgumentNullException(nameof(tex));

			using (var bmp = tex.ToBitmap(true))
			{
				return this.Create(bmp, hotSpot);
			}
		}

		// Implementations
		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		public IEnumerator<Cursor> GetEnumerator()
		{
			for (int i = 0; i < this._cursors.Count; /* conditional */)
			{
				if (this._cursors[i].TryGetTarget(out Cursor managedObj))
				{
					yield return managedObj;
					++i;
				}
				else
				{
					this._cursors.RemoveAt(i);
					continue;
				}
			}
		}

		// ISerializer
		bool IGenericSerializer.CanWrite(Type type)
		{
			return typeof(Cursor).IsAssignableFrom(type);
		}
		void IGenericSerializer.Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
		{
			if (writer == null)
				throw new ArgumentNullException(nameof(writer));
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));

			var c = (Cursor)obj;
			var filePath = c.CreateParams.FilePath;
			if (filePath != null)
			{
				writer.Write("IsOSCursor", false);
				writer.Write("File", c.CreateParams.FilePath);
				writer.Write("HotSpot", c.CreateParams.HotSpot);
				return;
			}

			var osCursor = c.CreateParams.OSCursor;
			if (osCursor != null)
			{
				writer.Write("IsOSCursor", true);
				writer.Write("OSCursor", osCursor.Value);
				return;
			}

			throw new SerializeException("Cannot serialize a Cursor that was neither loaded from a file or is not a system cursor.");
		}
		bool IObjectTextSerializer.CanWrite(Type type)
		{
			return typeof(Cursor).IsAssignableFrom(type);
		}
		void IObjectTextSerializer.Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (node == null)
				throw new ArgumentNullException(nameof(node));
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));
			var c = (Cursor)obj;

			if (node is Field
				&& c.CreateParams.FilePath != null
				&& c.CreateParams.HotSpot == IntVector2D.Zero)
			{
				s.Write(node, c.CreateParams.FilePath);
				return;
			}

			var group = node as Group;
			if (group == null)
				group = Group.Replace(node);

			var filePath = c.CreateParams.FilePath;
			if (filePath != null)
			{
				if (group.LocalChildren.Contains("OSCursor"))
					group.LocalChildren.Remove("OSCursor");

				s.Write(group, "File", c.CreateParams.FilePath);
				if (c.CreateParams.HotSpot != IntVector2D.Zero
					|| group.Contains("HotSpot"))
				{
					s.Write(group, "HotSpot", c.CreateParams.HotSpot);
				}
				return;
			}

			var osCursor = c.CreateParams.OSCursor;
			if (osCursor != null)
			{
				if (group.LocalChildren.Contains("File"))
					group.LocalChildren.Remove("File");

				s.Write(group, "OSCursor", osCursor.Value);
				return;
			}

			throw new SerializeException("Cannot serialize a Cursor that was neither loaded from a file or is not a system cursor.");
		}
		bool IGenericDeserializer.CanRead(Type type)
		{
			return type == typeof(Cursor);
		}
		object IGenericDeserializer.Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
		{
			if (reader == null)
				throw new ArgumentNullException(nameof(reader));

			bool isOSCursor = reader.Read<bool>("IsOSCursor");
			if (isOSCursor)
			{
				OSCursor osCursor = reader.Read<OSCursor>("OSCursor");
				return this.GetOSCursor(osCursor);
			}
			else
			{
				string file = reader.Read<string>("File");
				IntVector2D hotSpot = reader.Read<IntVector2D>("HotSpot");
				return this.Load(file, hotSpot);
			}
		}
		bool IObjectTextDeserializer.CanRead(Type type)
		{
			return type == typeof(Cursor);
		}
		object IObjectTextDeserializer.Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (node == null)
				throw new ArgumentNullException(nameof(node));

			if (node is Field)
			{
				var file = s.Read<AbsolutePath>(node);
				return this.Load((string)file);
			}
			else
			{
				var group = (Group)node;
				if (group.Contains("File"))
				{
					var file = s.Read<AbsolutePath>(group["File"]);
					var hotSpot = new IntVector2D();
					if (group.Contains("HotSpot"))
						hotSpot = s.Read<IntVector2D>(group["HotSpot"]);
					return this.Load((string)file, hotSpot);
				}
				else if (group.Contains("OSCursor"))
				{
					var osCursor = s.Read<OSCursor>(group["OSCursor"]);
					return this.GetOSCursor(osCursor);
				}
				else
				{
					throw new DeserializeException("Cannot deserialize a cursor from a node that contains neither a File or an OSCursor field.");
				}
			}
		}

		// Constructors
		protected CursorManager()
		{
			this._osCursors = new Dictionary<OSCursor, Cursor>();
			this._cursors = new List<WeakReference<Cursor>>();
		}
	} // class
} // namespace
