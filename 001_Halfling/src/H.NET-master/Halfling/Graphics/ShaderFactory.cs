using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics
{
	/// <summary>
	/// Represents the loader of a certain kind of shader.
	/// Can create and cache Shader objects.
	/// </summary>
	public abstract partial class ShaderFactory : IEnumerable<Shader>, IObjectTextSerializer, IGenericSerializer, IGenericDeserializer, IObjectTextDeserializer
	{
		#region Protected Constructors

		/// <summary>
		/// Constructs a ShaderFactory.
		/// </summary>
		protected ShaderFactory()
		{
			this._shaders = new List<WeakReference<Shader>>();
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Loads a Shader from a file.
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="vertexEntryPoint"/> or <paramref name="pixelEntryPoint"/> is <see langword="null"/>.
		/// </exception>
		public Shader Load(string filepath, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix", bool useExisting = true)
		{
			if (vertexEntryPoint == null) throw new ArgumentNullException(nameof(vertexEntryPoint));
			if (pixelEntryPoint == null) throw new ArgumentNullException(nameof(pixelEntryPoint));

			if (string.IsNullOrEmpty(filepath)) return null;

			// Return existing Shader if useExisting is true and one is found.
			if (useExisting)
			{
				var existing = this.FirstOrDefault(s =>
				                                   (string) s.CreateParams.FilePath == filepath &&
				                                   s.CreateParams.VertexEntryPoint == vertexEntryPoint &&
				                                   s.CreateParams.PixelEntryPoint == pixelEntryPoint);

				if (existing != null) return existing;
			}

			// Create a new Shader and cache it.
			var newShader = LoadShader(new AbsolutePath(filepath), vertexEntryPoint, pixelEntryPoint);
			this._shaders.Add(new WeakReference<Shader>(newShader));
			return newShader;
		}
		/// <summary>
		/// Creates a Shader from its source code.
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="textBytes"/>, <paramref name="vertexEntryPoint"/>, or <paramref name="pixelEntryPoint"/> is <see langword="null"/>.
		/// </exception>
		public Shader Create(byte[] textBytes, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix")
		{
			if (textBytes == null) throw new ArgumentNullException(nameof(textBytes));
			if (vertexEntryPoint == null) throw new ArgumentNullException(nameof(vertexEntryPoint));
			if (pixelEntryPoint == null) throw new ArgumentNullException(nameof(pixelEntryPoint));

			// Create a new Shader and cache it.
			var newShader = this.CreateShader(textBytes, vertexEntryPoint, pixelEntryPoint);
			this._shaders.Add(new WeakReference<Shader>(newShader));
			return newShader;
		}
		/// <summary>
		/// Creates a Shader from its source code.
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="text"/>, <paramref name="vertexEntryPoint"/>, or <paramref name="pixelEntryPoint"/> is <see langword="null"/>.
		/// </exception>
		public Shader Create(string text, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix")
		{
			if (text == null) throw new ArgumentNullException(nameof(text));

			var textBytes = System.Text.Encoding.ASCII.GetBytes(text);
			return this.Create(textBytes, vertexEntryPoint, pixelEntryPoint);
		}
		/// <summary>
		/// Creates a Shader from its source code.
		/// </summary>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="reader"/>, <paramref name="vertexEntryPoint"/>, or <paramref name="pixelEntryPoint"/> is <see langword="null"/>.
		/// </exception>
		public Shader Create(System.IO.TextReader reader, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix")
		{
			return this.Create(reader.ReadToEnd(), vertexEntryPoint, pixelEntryPoint);
		}


		// Hands out all shaders, avoiding dead ones.
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		/// <summary>
		/// Enumerates all non-garbage collected Shaders created by this ShaderFactory.
		/// </summary>
		public IEnumerator<Shader> GetEnumerator()
		{
			int i = 0;
			while (i < this._shaders.Count)
			{
				Shader shader;

				if (this._shaders[i].TryGetTarget(out shader))
				{
					yield return shader;
					++i;
				}
				// Remove the WeakReference if the shader is not available anymore.
				else this._shaders.RemoveAt(i);
			}
		}

		#endregion

		#region Private Explicit Methods




		bool IObjectTextSerializer.CanWrite(Type type)
		{
			if (type == null) throw new ArgumentNullException(nameof(type));

			return typeof(Shader).IsAssignableFrom(type);
		}

		bool IGenericSerializer.CanWrite(Type type)
		{
			if (type == null) throw new ArgumentNullException(nameof(type));

			return typeof(Shader).IsAssignableFrom(type);
		}

		void IGenericSerializer.Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
		{
			if (writer == null) throw new ArgumentNullException(nameof(writer));

			var shader = (Shader) obj;

			var filepath = shader == null ? "" : (string) shader.CreateParams.FilePath;
			if (filepath == null)
				throw new SerializeException("Cannot serialize the path of a Shader that was not originally created from a file.");

			writer.Write("File", (Path) filepath);
			if (filepath != "")
			{
				writer.Write("VertexEntryPoint", shader.CreateParams.VertexEntryPoint);
				writer.Write("PixelEntryPoint", shader.CreateParams.PixelEntryPoint);
			}
		}

		void IObjectTextSerializer.Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
		{
			if (s == null) throw new ArgumentNullException(nameof(s));
			if (node == null) throw new ArgumentNullException(nameof(node));

			var shader = (Shader) obj;

			var filepath = shader == null ? "" : (string) shader.CreateParams.FilePath;
			if (filepath == null)
				throw new SerializeException("Cannot serialize the path of a Shader that was not originally created from a file.");


			// If node is a Field, shader might be null and the entry points default.
			if (node is Field &&
				(shader == null || (shader.CreateParams.VertexEntryPoint == "vert" && shader.CreateParams.PixelEntryPoint == "pix")))
			{
				s.Write(node, (Path) filepath);
				return;
			}

			// Otherwise this item may have to write entry points.
			var group = node as Group;
			if (group == null)
				group = Group.Replace(node);


			// Write the File if it is nonempty or forced because the other entry points are non-default.
			if (filepath != "" || group.Contains("File"))
				s.Write(group, "File", (Path) filepath);

			if (shader != null)
			{
				// Write the entry points if they are non-default or forced because the file name is nonempty.
				if (shader.CreateParams.VertexEntryPoint != "vert" || group.Contains("VertexEntryPoint"))
					s.Write(group, "VertexEntryPoint", shader.CreateParams.VertexEntryPoint);

				if (shader.CreateParams.PixelEntryPoint != "pix" || group.Contains("PixelEntryPoint"))
					s.Write(group, "PixelEntryPoint", shader.CreateParams.PixelEntryPoint);
			}

		}

		bool IObjectTextDeserializer.CanRead(Type type)
		{
			if (type == null) throw new ArgumentNullException(nameof(type));

			return type == typeof(Shader);
		}

		bool IGenericDeserializer.CanRead(Type type)
		{
			if (type == null) throw new ArgumentNullException(nameof(type));

			return type == typeof(Shader);
		}

		object IGenericDeserializer.Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
		{
			if (reader == null) throw new ArgumentNullException(nameof(reader));


			var fileName = reader.Read<string>("File");

			if (!string.IsNullOrEmpty(fileName))
			{
				var vertexEntryPoint = reader.Read<string>("VertexEntryPoint");
				var pixEntryPoint = reader.Read<string>("PixelEntryPoint");

				return this.Load(fileName, vertexEntryPoint, pixEntryPoint);
			}
			return this.Load(fileName);
		}

		object IObjectTextDeserializer.Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
		{
			if (s == null) throw new ArgumentNullException(nameof(s));
			if (node == null) throw new ArgumentNullException(nameof(node));


			AbsolutePath filepath = null;
			string vertexEntryPoint = "vert", pixelEntryPoint = "pix";

			if (node is Field)
			{
				var str = s.Read<string>(node);
				if (str != "")
					filepath = s.Read<AbsolutePath>(node);
			}

			else
			{
				var group = (Group) node;

				if (group.Contains("File"))
				{
					var str = s.Read<string>(group["File"]);
					if (str != "")
						filepath = s.Read<AbsolutePath>(group["File"]);
				}
				if (group.Contains("VertexEntryPoint"))
					vertexEntryPoint = s.Read<string>(group["VertexEntryPoint"]);
				if (group.Contains("PixelEntryPoint"))
					pixelEntryPoint = s.Read<string>(group["PixelEntryPoint"]);
			}


			// Do not use Loader.Default because it might not be a ShaderLoader.
			return this.Load((string) filepath, vertexEntryPoint, pixelEntryPoint);
		}
		#endregion

	}
}
