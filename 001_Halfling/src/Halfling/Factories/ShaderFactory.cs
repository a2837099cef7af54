using Halfling.Graphics;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using System;
using System.Collections.Generic;

namespace Halfling.Factories
{
	public partial class ShaderFactory : IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer
	{
		//
		// Graphics factory methods
		//

		/// <summary>
		/// Creates a shader factory attached to the specified graphics manager.
		/// </summary>
		/// <param name="gfx"></param>
		public ShaderFactory(GraphicsManager gfx)
		{
			// Check args
			if (gfx == null) throw new ArgumentNullException(nameof(gfx));

			// Store
			_gfx = gfx;

			// Init
			_shaders = new List<WeakReference<Shader>>();
		}

		/// <summary>
		/// Loads a shader from a file.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public Shader Create(string filename, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix")
		{
			// Check args
			if (filename == null) throw new ArgumentNullException(nameof(filename));

			// Look in already created shaders
			Shader shader = Find(filename, vertexEntryPoint, pixelEntryPoint);
			if (shader == null)
			{
				shader = _gfx.CreateShader(filename, vertexEntryPoint, pixelEntryPoint);
				Store(shader);
			}
			return shader;
		}

		/// <summary>
		/// Creates a shader from HLSL text bytes. This is called an "unshared resource" because the factory cannot retrieve the shader from cache.
		/// </summary>
		/// <param name="textBytes"></param>
		/// <returns></returns>
		public Shader Create(byte[] textBytes, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix")
		{
			return _gfx.CreateShader(textBytes, vertexEntryPoint, pixelEntryPoint);
		}
		
		/// <summary>
		/// Stores a shader opened from a file.
		/// </summary>
		/// <param name="shader"></param>
		public void Store(Shader shader)
		{
			// Check args
			if (shader == null)
				throw new ArgumentNullException(nameof(shader));

			// Store
			WeakReference<Shader> weakShader = new WeakReference<Shader>(shader);
			_shaders.Add(weakShader);
		}

		/// <summary>
		/// Removes a shader from storage, and returns whether the shader has been found and removed.
		/// </summary>
		/// <param name="shader"></param>
		/// <returns></returns>
		public bool Remove(Shader shader)
		{
			// Check args
			if (shader == null)
				throw new ArgumentNullException(nameof(shader));

			// Remove
			bool removed = false;
			_shaders.RemoveAll(wr =>
			{
				if (!wr.TryGetTarget(out Shader s))
				{
					return true;
				}
				else if (s == shader)
				{
					removed = true;
					return true;
				}
				return false;
			});
			return removed;
		}

		/// <summary>
		/// Looks for a shader based on the set loading options.
		/// </summary>
		/// <param name="filename"></param>
		/// <returns></returns>
		public Shader Find(string filename, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix")
		{
			// Check args
			if (filename == null) throw new ArgumentNullException(nameof(filename));

			// Find
			Shader shader = null;
			List<WeakReference<Shader>> removeList = new List<WeakReference<Shader>>();
			AbsolutePath filepath = new AbsolutePath(filename);	//Filepath needs to be an absolute path or different shaders with the same filename might not be recognized as the same

			// Look through shaders for a shader with the same filepath
			foreach (WeakReference<Shader> weakShader in _shaders)
			{
				if (weakShader.TryGetTarget(out Shader s))
				{
					// Found an existing shader
					// If this is the first found, and the filepath matches, and all the other settings match
					if (shader == null && s.FilePath == filepath && s.VertexEntryPoint == vertexEntryPoint && s.PixelEntryPoint == pixelEntryPoint)
					{
						shader = s;
					}
				}
				else
				{
					// Found shader that no longer exists in memory, mark it for removal from the masterlist
					removeList.Add(weakShader);
				}
			}

			// Remove null references of shaders
			foreach (WeakReference<Shader> weakshader in removeList)
			{
				_shaders.Remove(weakshader);
			}

			// Return
			return shader;
		}

		//
		// Serialization
		//

		bool IObjectTextSerializer.CanWrite(Type type)
		{
			// Check args
			if (type == null) throw new ArgumentNullException(nameof(type));

			// Test
			return typeof(Shader).IsAssignableFrom(type);
		}
		bool IGenericSerializer.CanWrite(Type type)
		{
			// Check args
			if (type == null) throw new ArgumentNullException(nameof(type));

			// Test
			return typeof(Shader).IsAssignableFrom(type);
		}
		void IGenericSerializer.Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker)
		{
			// Check args
			if (writer == null) throw new ArgumentNullException(nameof(writer));

			// Get
			Shader shader = (Shader)obj;
			string filepath = shader != null ? (string)shader.FilePath : "";
			if (filepath == null)
				throw new SerializeException("Cannot serialize the path of a Shader that was not originally created from a file.");

			// Write
			writer.Write("File", (Path)filepath);

			// Optionals
			if (filepath != "")
			{
				writer.Write("VertexEntryPoint", shader.VertexEntryPoint);
				writer.Write("PixelEntryPoint", shader.PixelEntryPoint);
			}
		}
		void IObjectTextSerializer.Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker)
		{
			// Check args
			if (s == null) throw new ArgumentNullException(nameof(s));
			if (node == null) throw new ArgumentNullException(nameof(node));

			// Get
			Shader shader = (Shader)obj;
			string filepath = shader != null ? (string)shader.FilePath : "";
			if (filepath == null)
				throw new SerializeException("Cannot serialize the path of a Shader that was not originally created from a file.");

			// Check for default
			if (node is Field)
			{
				if (shader == null ||
					(shader.VertexEntryPoint == "vert" 
						&& shader.PixelEntryPoint == "pix"))
				{ 
					s.Write(node, (Path)filepath);
					return;
				}
			}

			// Write group
			Group group = node as Group;
			if (group == null)
				group = Group.Replace(node);

			// Always write File for empty path, which represents that no shader is used
			if (filepath != "" 
				|| group.Contains("File"))
				s.Write(group, "File", (Path)filepath);

			// Write optionals
			if (shader != null)
			{
				if (shader.VertexEntryPoint != "vert"
					|| group.Contains("VertexEntryPoint"))
					s.Write(group, "VertexEntryPoint", shader.VertexEntryPoint);

				if (shader.PixelEntryPoint != "pix"
					|| group.Contains("PixelEntryPoint"))
					s.Write(group, "PixelEntryPoint", shader.PixelEntryPoint);
			}
		}

		bool IObjectTextDeserializer.CanRead(Type type)
		{
			// Check args
			if (type == null) throw new ArgumentNullException(nameof(type));

			// Test
			return type == typeof(Shader);
		}
		bool IGenericDeserializer.CanRead(Type type)
		{
			// Check args
			if (type == null) throw new ArgumentNullException(nameof(type));

			// Test
			return type == typeof(Shader);
		}
		object IGenericDeserializer.Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
		{
			// Check args
			if (reader == null) throw new ArgumentNullException(nameof(reader));

			// Read
			string filename = reader.Read<string>("File");
			if (!String.IsNullOrEmpty(filename))
			{
				string vertexEntryPoint = reader.Read<string>("VertexEntryPoint");
				string pixEntryPoint = reader.Read<string>("PixelEntryPoint");
				return Create(filename, vertexEntryPoint, pixEntryPoint);
			}
			else
				return null;
		}
		object IObjectTextDeserializer.Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker)
		{
			// Check args
			if (s == null) throw new ArgumentNullException(nameof(s));
			if (node == null) throw new ArgumentNullException(nameof(node));

			// Default
			AbsolutePath filepath = null;
			string vertexEntryPoint = "vert";
			string pixelEntryPoint = "pix";
			
			// Handle Field
			if (node is Field)
			{
				string filename = s.Read<string>(node);
				if (filename != "")
				{
					filepath = s.Read<AbsolutePath>(node);
				}
			}
			else
			{
				// Handle Group
				Group group = (Group)node;
				if (group.Contains("File"))
				{
					string filename = s.Read<string>(group["File"]);
					if (filename != "")
					{
						// Load "File" by default
						filepath = s.Read<AbsolutePath>(group["File"]);
					}
				}
				if (group.Contains("VertexEntryPoint"))
				{
					vertexEntryPoint = s.Read<string>(group["VertexEntryPoint"]);
				}
				if (group.Contains("PixelEntryPoint"))
				{
					pixelEntryPoint = s.Read<string>(group["PixelEntryPoint"]);
				}
			}
			
			// Load shader
			if (filepath == null)
				return null;
			return Create((string)(Path)filepath, vertexEntryPoint, pixelEntryPoint);
		}
	}
}
