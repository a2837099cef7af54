using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Halfling.IO;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;
using Halfling.ObjectText;
using System.Text;

namespace Halfling.Graphics
{
	/// <summary>
	/// Provides methods to create shaders.
	/// </summary>
	public abstract partial class ShaderFactory : IEnumerable<Shader>, IObjectTextSerializer, IObjectTextDeserializer
	{
		/// <summary>
		/// Loads and compiles a shader from a file.
		/// </summary>
		/// <param name="filepath">The path of the file to create the <see cref="Shader"/> from.</param>
		/// <param name="vertexEntryPoint">The name of the entry point function in your HLSL code for the vertex shader.</param>
		/// <param name="pixelEntryPoint">The name of the entry point function in your HLSL code for the pixel shader.</param>
		/// <param name="useExisting">Whether to use an existing crated <see cref="Shader"/>,
		/// if there is one with the shader text file that can be found at 
		/// <paramref name="filepath"/> and has the same entry points.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="vertexEntryPoint"/> or <paramref name="pixelEntryPoint"/>
		/// are null.
		/// </exception>
		/// <exception cref="ShaderCompileException">
		/// The shader could not be compiled.
		/// The message will contain errors/warnings from the HLSL compiler.
		/// </exception>
		/// <returns>
		/// Returns the <see cref="Shader"/> that was created from the file, which shader can be bound to a pipeline in order to render with it.
		/// </returns>
		public Shader Load(string filepath, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix", bool useExisting = true)
		{
			if (vertexEntryPoint == null)
				throw new ArgumentNullException(nameof(vertexEntryPoint));
			if (pixelEntryPoint == null)
				throw new ArgumentNullException(nameof(pixelEntryPoint));

			if (string.IsNullOrEmpty(filepath))
				return null;

			//check the shaders
			if (useExisting)
			{
				var sh = this.FirstOrDefault(s => ((string)s.CreateParams.FilePath == filepath) &&
					(s.CreateParams.VertexEntryPoint == vertexEntryPoint) &&
					(s.CreateParams.PixelEntryPoint == pixelEntryPoint));

				if (sh != null)
					return sh;
			}

			//not found, so create it
			var ret = LoadShader(new AbsolutePath(filepath), vertexEntryPoint, pixelEntryPoint);

			//add the shader to the internal list
			lock (_shaders)
				_shaders.Add(new WeakReference<Shader>(ret));

			return ret;
		}

		/// <summary>
		/// Creates a shader from UTF8-encoded bytes of shader code.
		/// </summary>
		/// <param name="textBytes">The UTF8-encoded bytes of the shader code.</param>
		/// <param name="vertexEntryPoint">The name of the entry point function in 
		/// <paramref name="textBytes"/> for the vertex shader.</param>
		/// <param name="pixelEntryPoint">The name of the entry point function in 
		/// <paramref name="textBytes"/> for the pixel shader.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="textBytes"/> or <paramref name="vertexEntryPoint"/> or <paramref name="pixelEntryPoint"/>
		/// are null.
		/// </exception>
		/// <exception cref="ShaderCompileException">
		/// The shader could not be compiled.
		/// The message will contain errors/warnings from the HLSL compiler.
		/// </exception>
		/// <returns>
		/// Returns the <see cref="Shader"/> that was created from the shader code, which shader can be bound to a pipeline in order to render with it.
		/// </returns>
		public Shader Create(byte[] textBytes, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix")
		{
			if (textBytes == null)
				throw new ArgumentNullException(nameof(textBytes));
			if (vertexEntryPoint == null)
				throw new ArgumentNullException(nameof(vertexEntryPoint));
			if (pixelEntryPoint == null)
				throw new ArgumentNullException(nameof(pixelEntryPoint));

			//create the shader
			var ret = CreateShader(textBytes, vertexEntryPoint, pixelEntryPoint);

			//add the shader to the internal list
			lock (_shaders)
				_shaders.Add(new WeakReference<Shader>(ret));

			return ret;
		}

		/// <summary>
		/// Creates a shader from text of shader code.
		/// </summary>
		/// <param name="text">The text of the shader code.</param>
		/// <param name="vertexEntryPoint">The name of the entry point function in 
		/// <paramref name="text"/> for the vertex shader.</param>
		/// <param name="pixelEntryPoint">The name of the entry point function in
		/// <paramref name="text"/> for the pixel shader.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="text"/> or <paramref name="vertexEntryPoint"/> or <paramref name="pixelEntryPoint"/>
		/// are null.
		/// </exception>
		/// <exception cref="ShaderCompileException">
		/// The shader could not be compiled.
		/// The message will contain errors/warnings from the HLSL compiler.
		/// </exception>
		/// <returns>
		/// Returns the <see cref="Shader"/> that was created from the shader code, which shader can be bound to a pipeline in order to render with it.
		/// </returns>
		public Shader Create(string text, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix")
		{
			if (text == null)
				throw new ArgumentNullException(nameof(text));

			var rawText = Encoding.ASCII.GetBytes(text);

			return Create(rawText, vertexEntryPoint, pixelEntryPoint);
		}

		/// <summary>
		/// Creates a shader from text of shader code.
		/// </summary>
		/// <param name="reader">A <see cref="TextReader"/> set up to read the shader code.</param>
		/// <param name="vertexEntryPoint">The name of the entry point function in 
		/// <paramref name="reader"/> for the vertex shader.</param>
		/// <param name="pixelEntryPoint">The name of the entry point function in
		/// <paramref name="reader"/> for the pixel shader.</param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="vertexEntryPoint"/> or <paramref name="pixelEntryPoint"/>
		/// are null.
		/// </exception>
		/// <exception cref="ShaderCompileException">
		/// The shader could not be compiled.
		/// The message will contain errors/warnings from the HLSL compiler.
		/// </exception>
		/// <exception cref="IOException">
		/// An I/O error has occurred reading from the TextReader.
		/// </exception>
		/// <exception cref="OutOfMemoryException">
		/// A memory exception occured reading from the TextReader.
		/// </exception>
		/// <returns>
		/// Returns the <see cref="Shader"/> that was created from the shader code, 
		/// which shader can be bound to a pipeline in order to render with it.
		/// </returns>
		public Shader Create(TextReader reader, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix")
			=> Create(reader.ReadToEnd(), vertexEntryPoint, pixelEntryPoint);


		#region IEnumerator Members

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// Returns an enumerator that can iterate through the list of <see cref="Shader"/> objects created by this <see cref="ShaderFactory"/>.
		/// </summary>
		/// <returns>
		/// An <see cref="IEnumerator{T}"/> that can iterate through the list of <see cref="Shader"/> objects created by this <see cref="ShaderFactory"/>.
		/// </returns>
		/// <remarks>
		/// The enumerator is thread-safe.
		/// </remarks>
		public IEnumerator<Shader> GetEnumerator()
		{
			lock (_shaders)
			{
				int i = 0;
				while (i < _shaders.Count)
				{
					if (_shaders[i].TryGetTarget(out Shader s))
					{
						yield return s;
						++i;
					}
					else
						_shaders.RemoveAt(i);
				}
			}
		}


		#endregion



		#region PLOP Preparation

		bool IBaseSerializer<ObjectTextSerializer, IOTNode>.CanWrite(Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));
			
			return typeof(Shader).IsAssignableFrom(type);
		}

		void IBaseSerializer<ObjectTextSerializer, IOTNode>.Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (node == null)
				throw new ArgumentNullException(nameof(node));

			var shader = (Shader)obj;
			string filePath = shader != null ? (string)shader.CreateParams.FilePath : "";

			if (filePath == null)
				throw new SerializeException("Cannot serialize the path of a Shader that was not originally created from a file.");
			
			if (node is OTFieldNode)
			{
				//just write the filepath
				if (shader is null || (shader.CreateParams.VertexEntryPoint == "vert"
					&& shader.CreateParams.PixelEntryPoint == "pix"))
				{
					s.Write(node, (Path)filePath);
					return;
				}
			}


			var groupNode = node as OTGroupNode ?? OTGroupNode.Replace(node);
			if (filePath != "" || groupNode.Contains("File"))
				s.WriteToPath(groupNode, "File", (Path)filePath);
			if (shader != null)
			{
				if (shader.CreateParams.VertexEntryPoint != "vert" || groupNode.Contains("VertexEntryPoint"))
					s.WriteToPath(groupNode, "VertexEntryPoint", shader.CreateParams.VertexEntryPoint);
				if (shader.CreateParams.PixelEntryPoint != "pix" || groupNode.Contains("PixelEntryPoint"))
					s.WriteToPath(groupNode, "PixelEntryPoint", shader.CreateParams.PixelEntryPoint);
			}
		}

		bool IBaseDeserializer<ObjectTextSerializer, IOTNode>.CanRead(Type type)
		{
			if (type == null)
				throw new ArgumentNullException(nameof(type));

			return (type == typeof(Shader));
		}

		object IBaseDeserializer<ObjectTextSerializer, IOTNode>.Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
		{
			if (s == null)
				throw new ArgumentNullException(nameof(s));
			if (node == null)
				throw new ArgumentNullException(nameof(node));

			AbsolutePath filePath = null;
			string vertexEp = "vert";
			string pixelEp = "pix";

			if (node is OTFieldNode)
			{
				var fieldValue = s.Read<string>(node);
				if (fieldValue != "")
					filePath = s.Read<AbsolutePath>(node);
				//Note: s.Read to AbsolutePath so that s can resolve the relative path and start it from node's source
			}
			else
			{
				var og = (OTGroupNode)node;
				if (og.Contains("File"))
				{
					var fieldValue = s.Read<string>(og["File"]);
					if (fieldValue != "")
						filePath = s.Read<AbsolutePath>(og["File"]);
					//Note: s.Read to AbsolutePath so that s can resolve the relative path and start it from node's source
				}
				if (og.Contains("VertexEntryPoint"))
					vertexEp = s.Read<string>(og["VertexEntryPoint"]);
				if (og.Contains("PixelEntryPoint"))
					pixelEp = s.Read<string>(og["PixelEntryPoint"]);
			}

			return Load((string)filePath, vertexEp, pixelEp);
		}

		#endregion



		#region Data

		/// <summary>
		/// Holds references to the shaders that this factory created.
		/// We have a list of weak references so that we don't leak memory,
		/// because if a shader was leaked we would have no reference to it
		/// and thus couldn't dispose it.
		/// </summary>
		readonly List<WeakReference<Shader>> _shaders = new List<WeakReference<Shader>>();

		#endregion

		/// <summary>
		/// Constructs a <see cref="ShaderFactory"/>.
		/// </summary>
		protected ShaderFactory() { }
	}
}
