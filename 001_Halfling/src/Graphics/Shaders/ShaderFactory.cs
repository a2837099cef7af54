/*
 * Keeps weak references to every shader this factory produces, so loaded shaders can be listed and
 * reused without being kept alive by the factory. Load and the Create overloads check their
 * arguments, hand construction to LoadShader or CreateShader, and then register the result in the
 * shared _shaders list under a lock on that list. Load can return an already-tracked shader whose
 * path and both entry points match. The object-text serializer writes a shader as a bare path or
 * as a group with File and any non-default entry points, and reading sends these values back
 * through Load, so it can reuse live shaders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;
using Path = Halfling.IO.Path;

namespace Halfling.Graphics
{
	public abstract partial class ShaderFactory : IEnumerable<Shader>, IObjectTextSerializer, IObjectTextDeserializer
	{
		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public IEnumerator<Shader> GetEnumerator()
		{
			lock (_shaders)
			{
				// The index advances only past a live shader; a collected entry is removed in
				// place, so the next element shifts down to index i. The lock stays held while the
				// caller consumes each yielded shader, until enumeration ends or is disposed.
				for (int i = 0; i < _shaders.Count; )
				{
					Shader shdr;
					if (_shaders[i].TryGetTarget(out shdr))
					{
						yield return shdr;
						++i;
						continue;
					}
					_shaders.RemoveAt(i);
				}
			}
		}

		public Shader Load(string filepath, string vertexEntryPoint = @"vert", string pixelEntryPoint = @"pix", bool useExisting = true)
		{
			if (vertexEntryPoint == null)
				throw new ArgumentNullException(@"vertexEntryPoint");
			if (pixelEntryPoint == null)
				throw new ArgumentNullException(@"pixelEntryPoint");

			// A null or empty path gives null rather than an exception.
			if (String.IsNullOrEmpty(filepath))
				return null;

			Shader newShdr;
			if (useExisting)
			{
				//Search for an existing shader that used the same file/entry-points to load it from...
				Shader shdr;
				// Matches the string form of each stored path against filepath exactly as passed,
				// and both entry points by ordinal equality. Enumerating this way also prunes
				// collected entries.
				shdr = this.FirstOrDefault(s => (String)(Path)s.CreateParams.FilePath == filepath && s.CreateParams.VertexEntryPoint == vertexEntryPoint && s.CreateParams.PixelEntryPoint == pixelEntryPoint);
				if (shdr != null)
					return shdr;
			}

			newShdr = LoadShader(new AbsolutePath(filepath), vertexEntryPoint, pixelEntryPoint);
			lock (_shaders)
				_shaders.Add(new WeakReference<Shader>(newShdr));
			return newShdr;
		}

		public Shader Create(byte[] textBytes, string vertexEntryPoint = @"vert", string pixelEntryPoint = @"pix")
		{
			if (textBytes == null)
				throw new ArgumentNullException(@"textBytes");
			if (vertexEntryPoint == null)
				throw new ArgumentNullException(@"vertexEntryPoint");
			if (pixelEntryPoint == null)
				throw new ArgumentNullException(@"pixelEntryPoint");

			Shader newShdr;
			newShdr = CreateShader(textBytes, vertexEntryPoint, pixelEntryPoint);
			lock (_shaders)
				_shaders.Add(new WeakReference<Shader>(newShdr));
			return newShdr;
		}

		public Shader Create(string text, string vertexEntryPoint = @"vert", string pixelEntryPoint = @"pix")
		{
			if (text == null)
				throw new ArgumentNullException(@"text");
			// ASCII encoding turns each non-ASCII character into '?' before compilation.
			var textBytes = Encoding.ASCII.GetBytes(text);
			return Create(textBytes, vertexEntryPoint, pixelEntryPoint);
		}

		public Shader Create(TextReader reader, string vertexEntryPoint = @"vert", string pixelEntryPoint = @"pix")
		{
			return Create(reader.ReadToEnd(), vertexEntryPoint, pixelEntryPoint);
		}

		#region IObjectText Serialization

		bool IObjectTextSerializer.CanWrite(Type type)
		{
			if (type == null)
				throw new ArgumentNullException(@"type");
			return typeof(Shader).IsAssignableFrom(type);
		}

		void IObjectTextSerializer.Write(ObjectTextSerializer s, IOTNode node, Object obj, Type type, ProgressTracker progressTracker)
		{
			if (s == null)
				throw new ArgumentNullException("s");
			if (node == null)
				throw new ArgumentNullException("node");
			var shader = (Shader)obj;

			// A null shader is written as an empty path; a shader that was not created from a file
			// yields null here.
			String filepath = shader != null ? (String)(Path)shader.CreateParams.FilePath : String.Empty;
			if (filepath == null)
				throw new SerializeException("Cannot serialize the path of a Shader that was not originally created from a file.");
			if (node is OTFieldNode)
			{
				// The compact field form is used only when nothing but the path needs saving, for
				// example entry points "vert" and "pix".
				if (shader == null || shader.CreateParams.VertexEntryPoint == @"vert" && shader.CreateParams.PixelEntryPoint == @"pix")
				{
					s.Write(node, (Path)filepath);
					return;
				}
			}
			OTGroupNode groupNode = node as OTGroupNode ?? OTGroupNode.Replace(node);
			// Each key is written if it differs from its default or already exists in the node, so
			// existing keys get updated while new output leaves out defaults.
			if (filepath != "" || groupNode.Contains("File"))
				s.Write(groupNode, "File", (Path)filepath);
			if (shader != null)
			{
				if (shader.CreateParams.VertexEntryPoint != @"vert" || groupNode.Contains("VertexEntryPoint"))
					s.Write(groupNode, "VertexEntryPoint", shader.CreateParams.VertexEntryPoint);
				if (shader.CreateParams.PixelEntryPoint != @"pix" || groupNode.Contains("PixelEntryPoint"))
					s.Write(groupNode, "PixelEntryPoint", shader.CreateParams.PixelEntryPoint);
			}
		}

		bool IObjectTextDeserializer.CanRead(Type type)
		{
			if (type == null)
				throw new ArgumentNullException(@"type");
			// Only the exact Shader type is accepted, whereas CanWrite also accepts subclasses.
			return (type == typeof(Shader));
		}

		object IObjectTextDeserializer.Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
		{
			if (s == null)
				throw new ArgumentNullException("s");
			if (node == null)
				throw new ArgumentNullException("node");

			AbsolutePath filepath = null;
			string vertexEntryPoint = @"vert";
			string pixelEntryPoint = @"pix";
			if (node is OTFieldNode)
			{
				String str = s.Read<String>(node);
				// An empty string leaves filepath null, which marks a shader with no file.
				if (str != "")
					filepath = s.Read<AbsolutePath>(node);
			}
			else
			{
				// A node that is neither a field nor a group throws InvalidCastException here.
				OTGroupNode groupNode = (OTGroupNode)node;
				if (groupNode.Contains("File"))
				{
					String str = s.Read<String>(groupNode["File"]);
					if (str != "")
						filepath = s.Read<AbsolutePath>(groupNode["File"]);
				}

				if (groupNode.Contains("VertexEntryPoint"))
					vertexEntryPoint = s.Read<String>(groupNode["VertexEntryPoint"]);
				if (groupNode.Contains("PixelEntryPoint"))
					pixelEntryPoint = s.Read<String>(groupNode["PixelEntryPoint"]);
			}

			// Going through Load with useExisting left at true means that reading the same file
			// and entry points twice returns the same live shader.
			return Load((String)(Path)filepath, vertexEntryPoint, pixelEntryPoint);
		}

		#endregion

		protected ShaderFactory()
		{
			_shaders = new List<WeakReference<Shader>>();
		}
	}
}
