using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;

namespace Halfling.Windows
{
	/// <summary>
	/// Provides a way of creating, or accessing a pool of, cursors.
	/// </summary>
	public abstract partial class CursorManager : IEnumerable<Cursor>, IBaseSerializer<ObjectTextSerializer, IOTNode>,
	                                      IBaseDeserializer<ObjectTextSerializer, IOTNode>
	{
		#region Methods

		/// <summary>
		/// Gets the specified <see cref="OSCursor"/>, creating it if it has not been already created.
		/// </summary>
		/// <param name="osCursor">The operating system <see cref="OSCursor"/> you wish to retrieve.</param>
		/// <returns></returns>
		/// <exception cref="InvalidEnumArgumentException">
		/// Thrown if <exception cref="osCursor"/> is not a value defined in <see cref="OSCursor"/>.
		/// </exception>
		public Cursor GetOSCursor(OSCursor osCursor)
		{
			if (!Enum.IsDefined(typeof(OSCursor), osCursor))
				throw new InvalidEnumArgumentException(nameof(osCursor), (int) osCursor, typeof(OSCursor));

			Cursor cursor;
			if (!_osCursors.TryGetValue(osCursor, out cursor))
				_osCursors.Add(osCursor, cursor = this.CreateOSCursor(osCursor));

			return cursor;
		}

		/// <summary>
		/// Loads the image file and creates a <see cref="Cursor"/> from one of its image frames.
		/// </summary>
		/// <param name="filepath">
		/// The file path of the image you wish to create a <see cref="Cursor"/> from.
		/// </param>
		/// <param name="hotSpot">The hotspot of the cursor. (This is the origin of the cursor image)</param>
		/// <param name="scale">The scale of the cursor.</param>
		/// <param name="useExisting">
		/// Only applies when the file has already been loaded. If <see cref="useExisting"/> is true, the
		/// load function returns the existing instance rather than loading a new texture from the file.
		/// </param>
		public Cursor Load(string filepath, IntVector2D hotSpot = default(IntVector2D), float scale = 1f, bool useExisting = true)
		{
			if (filepath == null)
				throw new ArgumentNullException(nameof(filepath));

			if (useExisting)
			{
				var existing = this.FirstOrDefault(c => (string) c.CreateParams.FilePath == filepath &&
				                                        c.CreateParams.HotSpot == hotSpot &&
				                                        c.CreateParams.Scale.Equals(scale * CursorScale));
				if (existing != null)
					return existing;
			}

			var texData = TextureData.LoadFrom(filepath);
			var tex = this.CreateCursor(texData, true, new AbsolutePath(filepath), hotSpot, scale * CursorScale);
			_cursors.Add(tex);
			return tex;
		}

		/// <summary>
		/// Loads the image file and creates a <see cref="Cursor"/> from one of its image frames.
		/// </summary>
		/// <param name="stream">The stream of the image file you wish to create a <see cref="Cursor"/> from.</param>
		/// <param name="hotSpot">The hotspot of the cursor. (This is the origin of the cursor image)</param>
		/// <param name="scale">The scale of the cursor.</param>
		public Cursor Load(Stream stream, IntVector2D hotSpot = default(IntVector2D), float scale = 1f)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			var texData = TextureData.LoadFrom(stream);
			var tex = this.CreateCursor(texData, true, null, hotSpot, scale * CursorScale);
			_cursors.Add(tex);
			return tex;
		}

		/// <summary>
		/// Creates a <see cref="Cursor"/> from the given <see cref="TextureData"/>.
		/// </summary>
		/// <param name="data">The texture data with which to initialize the texture.</param>
		/// <param name="hotSpot">The hotspot of the cursor. (This is the origin of the cursor image)</param>
		/// <param name="scale">The scale of the cursor.</param>
		/// <exception cref="ArgumentNullException">Thrown when <see cref="data"/> is null.</exception>
		/// <exception cref="InvalidOperationException">
		/// Thrown when <see cref="data"/> has a format that is not uncompressed.
		/// </exception>
		public Cursor Create(TextureData data, IntVector2D hotSpot = default(IntVector2D), float scale = 1f)
		{
			if (data == null)
				throw new ArgumentNullException(nameof(data));

			if (data.Format != TextureFormat.Uncompressed)
				throw new InvalidOperationException("Cannot create a Cursor from a compressed TextureData.");

			var cur = this.CreateCursor(data, false, null, hotSpot, scale * CursorScale);
			_cursors.Add(cur);
			return cur;
		}

		#region IEnumerable Implementation

		IEnumerator IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}

		/// <summary>
		/// Gets an enumerator for all <see cref="Cursor"/>s owned by this <see cref="CursorManager"/>.
		/// </summary>
		/// <returns></returns>
		public IEnumerator<Cursor> GetEnumerator()
		{
			foreach (var c in _osCursors.Values)
				yield return c;
			foreach (var c in _cursors)
				yield return c;
		}

		#endregion

		#region IBaseSerializer Implementation

		bool IBaseSerializer<ObjectTextSerializer, IOTNode>.CanWrite(Type type)
		{
			return typeof(Cursor).IsAssignableFrom(type);
		}

		void IBaseSerializer<ObjectTextSerializer, IOTNode>.Write(
			ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (node == null)
				throw new ArgumentNullException(nameof(node));
			if (obj == null)
				throw new ArgumentNullException(nameof(obj));

			var cursor = (Cursor) obj;
			if (node is OTFieldNode && cursor.CreateParams.FilePath != null && cursor.CreateParams.HotSpot == IntVector2D.Zero &&
			    cursor.CreateParams.Scale.Equals(1f))
			{
				// Cursor is a file. Write to a field node.
				s.Write(node, cursor.CreateParams.FilePath);
			}
			else
			{
				// Cursor contains more information than just a file.
				var group = node as OTGroupNode ?? OTGroupNode.Replace(node, new string[0], new string[0]);
				if (cursor.CreateParams.FilePath != null)
				{
					if (group.LocalChildren.Contains("OSCursor"))
						group.LocalChildren.Remove("OSCursor");
					s.WriteToPath(group, "File", cursor.CreateParams.FilePath);
						
					if (cursor.CreateParams.HotSpot != IntVector2D.Zero || group.Contains("HotSpot"))
						s.WriteToPath(group, "HotSpot", cursor.CreateParams.HotSpot);
					if (!cursor.CreateParams.Scale.Equals(1f) || group.Contains("Scale"))
						s.WriteToPath(group, "Scale", cursor.CreateParams.Scale);
				}
				else if (cursor.CreateParams.OSCursor.HasValue)
				{
					if (group.LocalChildren.Contains("File"))
						group.LocalChildren.Remove("File");
					s.WriteToPath(group, "OSCursor", cursor.CreateParams.OSCursor.Value);
				}
				else
				{
					throw new SerializeException("Cannot serialize a Cursor that was neither loaded from" +
					                             " a file or is not a system cursor.");
				}
			}
		}

		#endregion

		#region IBaseDeserializer Implementation

		bool IBaseDeserializer<ObjectTextSerializer, IOTNode>.CanRead(Type type)
		{
			return type == typeof(Cursor);
		}

		object IBaseDeserializer<ObjectTextSerializer, IOTNode>.Read(
			ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (node == null)
				throw new ArgumentNullException(nameof(node));

			if (node is OTFieldNode) // Load cursor from file.
			{
				var filepath = s.Read<AbsolutePath>(node);
				return Load((string) filepath);
			}
			else // Load Cursor from configuration block
			{
				var group = (OTGroupNode) node;
				if (group.Contains("File"))
				{
					var filepath = s.Read<AbsolutePath>(group["File"]);
					var hotspot = IntVector2D.Zero;
					if (group.Contains("HotSpot"))
						hotspot = s.Read<IntVector2D>(group["HotSpot"]);
					var scale = 1f;
					if (group.Contains("Scale"))
						scale = s.Read<float>(group["Scale"]);
					return Load((string) filepath, hotspot, scale);
				}
				else if (group.Contains("OSCursor"))
				{
					return this.GetOSCursor(s.Read<OSCursor>(group["OSCursor"]));
				}
				else
				{
					throw new DeserializeException("Cannot deserialize a cursor from a node that contains" +
					                              " neither a File or an OSCursor field.");
				}
			}
		}

		#endregion

		#endregion

		#region Constructor

		protected CursorManager()
		{
			_osCursors = new Dictionary<OSCursor, Cursor>();
			_cursors = new WeakCollection<Cursor>(8, false);
		}

		#endregion

		#region Protected Abstract Functions

		/// <summary>
		/// Creates a cursor that can later be created on the GPU.
		/// </summary>
		/// <param name="data">The texture data containing the pixels.</param>
		/// <param name="ownsData">
		/// If true, the cursor takes ownership of the texture data and will dispose of it on its own disposal.
		/// </param>
		/// <param name="filepath">
		/// The (possibly relative to the base directory) filepath of the image that the texture data was loaded from.
		/// </param>
		/// <param name="hotspot">The hotspot to be used for the cursor.</param>
		/// <param name="scale">The scale to be used for the cursor.</param>
		protected abstract Cursor CreateCursor(TextureData data, bool ownsData, AbsolutePath filepath, IntVector2D hotspot, float scale);
		/// <summary>
		/// Creates the requested operating system cursor.
		/// </summary>
		/// <param name="osCursor">The operating system cursor to be create.</param>
		protected abstract Cursor CreateOSCursor(OSCursor osCursor);

		#endregion
	}
}
