using System;
using System.Collections.Generic;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.Factories {
	/// <summary>
	/// Creates <see cref="Shader"/> objects, caching them so that the same file is not read multiple times.
	/// </summary>
	public class ShaderFactory : IShaderFactory, IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer {
		private readonly Renderer _ren;
		private readonly List<WeakReference<Shader>> _shaders = new List<WeakReference<Shader>>();


		/// <summary>
		/// Creates a <see cref="ShaderFactory"/> that uses the given <see cref="Renderer"/> to create and cache Shaders.
		/// <paramref name="ren"/> cannot be null.
		/// </summary>
		public ShaderFactory(Renderer ren) {
			if(ren == null) { throw new ArgumentNullException(nameof(ren)); }

			_ren = ren;
		}


		#region ICreateShader
		/// <summary>
		/// Gets a <see cref="Shader"/> with the given params from the <see cref="ShaderFactory"/>,
		/// creating a new one if needed.
		/// </summary>
		public Shader Create(string filename, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix") {
			if(filename == null) { throw new ArgumentNullException(nameof(filename)); }

			Shader shader = Find(filename, vertexEntryPoint, pixelEntryPoint);
			if(shader != null) { return shader; }

			shader = _ren.CreateShader(filename, vertexEntryPoint, pixelEntryPoint);
			Store(shader);

			return shader;
		}

		/// <summary>
		/// Gets a <see cref="Shader"/> with the given params from the <see cref="ShaderFactory"/>,
		/// creating a new one if needed.
		/// </summary>
		public Shader Create(byte[] textBytes, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix") {
			return _ren.CreateShader(textBytes, vertexEntryPoint, pixelEntryPoint);
		}
		#endregion


		/// <summary>
		/// Places the <see cref="Shader"/> in the cache. <paramref name="shader"/> cannot be null.
		/// </summary>
		public void Store(Shader shader) {
			if(shader == null) { throw new ArgumentNullException(nameof(shader)); }

			WeakReference<Shader> wr = new WeakReference<Shader>(shader);
			_shaders.Add(wr);
		}

		/// <summary>
		/// Removes the <see cref="Shader"/> from the cache.
		/// Returns true if the <see cref="Shader"/> was removed, or false if it was not found.
		/// <paramref name="shader"/> cannot be null.
		/// </summary>
		public bool Remove(Shader shader) {
			if(shader == null) { throw new ArgumentNullException(nameof(shader)); }

			bool removed = false;
			_shaders.RemoveAll(wr => {
				if(!wr.TryGetTarget(out Shader target)) { return true; }

				if(target == shader) {
					removed = true;
					return true;
				}

				return false;
			});

			return removed;
		}

		/// <summary>
		/// Looks for a <see cref="Shader"/> in the cache with the given params.
		/// Returns the <see cref="Shader"/> or null if it was not found.
		/// </summary>
		public Shader Find(string filename, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix") {
			if(filename == null) { throw new ArgumentNullException(nameof(filename)); }

			Shader found = null;

			List<WeakReference<Shader>> removes = new List<WeakReference<Shader>>();

			AbsolutePath file = new AbsolutePath(filename);

			foreach(WeakReference<Shader> wr in _shaders) {
				if(wr.TryGetTarget(out Shader target)) {
					if(found == null && (Path)target.FilePath == (Path)file && target.VertexEntryPoint == vertexEntryPoint && target.PixelEntryPoint == pixelEntryPoint) {
						found = target;
					}
				} else {
					removes.Add(wr);
				}
			}

			foreach(WeakReference<Shader> wr in removes) {
				_shaders.Remove(wr);
			}

			return found;
		}
		#region IShaderSerializer
		public bool CanWrite(Type type) {
			if(type == null) { throw new ArgumentNullException(nameof(type)); }
			return typeof(Shader).IsAssignableFrom(type);
		}
		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker) {
			if(writer == null) { throw new ArgumentNullException(nameof(writer)); }

			Shader shader = (Shader)obj;
			string file = shader != null ? (string)(Path)shader.FilePath : "";
			if(file == null) {
				throw new SerializeException("Cannot serialize the path of a Shader that was not originally created from a file.");
			}

			writer.Write("File", (Path)file);
			if(file != "") {
				writer.Write("VertexEntryPoint", shader.VertexEntryPoint);
				writer.Write("PixelEntryPoint", shader.PixelEntryPoint);
			}
		}
		public void Write(ObjectTextSerializer s, ObjectText.INode node, object obj, Type type, ProgressTracker progressTracker) {
			if(s == null) { throw new ArgumentNullException(nameof(s)); }
			if(node == null) { throw new ArgumentNullException(nameof(node)); }

			Shader shader = (Shader)obj;
			string file = shader != null ? (string)(Path)shader.FilePath : "";
			if(file == null) {
				throw new SerializeException("Cannot serialize the path of a Shader that was not originally created from a file.");
			}

			// If we're just supposed to write the filename, do so
			if(node is ObjectText.Field) {
				if(shader == null || (shader.VertexEntryPoint == "vert" && shader.PixelEntryPoint == "pix")) {
					s.Write(node, (Path)file);
					return;
				}
			}

			// Make sure the node is a group
			ObjectText.Group group = node as ObjectText.Group;
			if(group == null) {
				group = ObjectText.Group.Replace(node);
			}

			// Write the path
			if(file != "" || group.Contains("File")) {
				s.Write(group, "File", (Path)file);
			}

			// Write the entry points if necessary
			if(shader != null) {
				if(shader.VertexEntryPoint != "vert" || group.Contains("VertexEntryPoint")) {
					s.Write(group, "VertexEntryPoint", shader.VertexEntryPoint);
				}
				if(shader.PixelEntryPoint != "pix" || group.Contains("PixelEntryPoint")) {
					s.Write(group, "PixelEntryPoint", shader.PixelEntryPoint);
				}
			}
		}

		public bool CanRead(Type type) {
			if(type == null) { throw new ArgumentNullException(nameof(type)); }
			return type == typeof(Shader);
		}
		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker) {
			if(reader == null) { throw new ArgumentNullException(nameof(reader)); }

			// Create the shader
			string filename = reader.Read<string>("File");
			if(!string.IsNullOrEmpty(filename)) {
				string vertexEntryPoint = reader.Read<string>("VertexEntryPoint");
				string pixEntryPoint = reader.Read<string>("PixelEntryPoint");
				return Create(filename, vertexEntryPoint, pixEntryPoint);
			} else {	// Empty shader
				return Create(filename);
			}
		}
		public object Read(ObjectTextSerializer s, ObjectText.INode node, Type type, ProgressTracker progressTracker) {
			if(s == null) { throw new ArgumentNullException(nameof(s)); }
			if(node == null) { throw new ArgumentNullException(nameof(node)); }

			AbsolutePath filename = null;
			string vertexEntryPoint = "vert";
			string pixEntryPoint = "pix";

			// Check if this is a filename
			if(node is ObjectText.Field) {
				string str = s.Read<string>(node);
				if(str != "") { filename = s.Read<AbsolutePath>(node); }
			} else {
				ObjectText.Group group = (ObjectText.Group)node;

				// Try to find the filename
				if(group.Contains("File")) {
					string str = s.Read<string>(group["File"]);
					if(str != "") { filename = s.Read<AbsolutePath>(group["File"]); }
				}

				// Try to find the entry points
				if(group.Contains("VertexEntryPoint")) {
					vertexEntryPoint = s.Read<string>(group["VertexEntryPoint"]);
				}
				if(group.Contains("PixelEntryPoint")) {
					pixEntryPoint = s.Read<string>(group["PixelEntryPoint"]);
				}
			}

			if(filename == null) { return null; }
			return Create((string)(Path)filename, vertexEntryPoint, pixEntryPoint);
		}
		#endregion
	}
}
