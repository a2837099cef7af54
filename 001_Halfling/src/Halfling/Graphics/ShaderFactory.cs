/*
 * Loads and creates Shader objects and records each one in a shared collection. That collection
 * backs both the path lookup in Load and the enumeration this class exposes. Load either returns a
 * recorded shader whose file path and both entry points match, or calls LoadShader and records the
 * result. Every Create overload ends in the byte-array version, which calls CreateShader and
 * records the result without any lookup. Each read or change of the collection happens under a
 * lock on it. The object-text methods write a shader as its file path plus any non-default entry
 * points, and read it back through Load, so deserialized references share recorded shaders.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Halfling.Collections;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics
{
    public abstract partial class ShaderFactory : IEnumerable<Shader>, IBaseSerializer<ObjectTextSerializer, IOTNode>, IBaseDeserializer<ObjectTextSerializer, IOTNode>
    {
        #region Fields

        /// <summary>
        /// Every shader returned by Load or Create is added here. The collection is also the lock
        /// object that guards each access, including the full span of an enumeration.
        /// </summary>
        private readonly WeakCollection<Shader> _shaders;

        #endregion

        #region Constructors

        protected ShaderFactory()
        {
            _shaders = new WeakCollection<Shader>(8, false);
        }

        #endregion

        #region Methods

        #region Loading/Creating

        /// <summary>
        /// A null or empty filepath returns null without loading anything, but null entry points
        /// throw even then. With useExisting, a shader is reused only when its path string equals
        /// filepath (ordinal comparison) and both entry points match. For example, the same file
        /// with pixelEntryPoint "main" loads separately from its "pix" version.
        /// </summary>
        public Shader Load(string filepath, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix",
            bool useExisting = true)
        {
            if (vertexEntryPoint == null) throw new ArgumentNullException(nameof(vertexEntryPoint));
            if (pixelEntryPoint == null) throw new ArgumentNullException(nameof(pixelEntryPoint));

            Shader result;
            if (string.IsNullOrEmpty(filepath))
            {
                result = null;
            }
            else
            {
                Shader existing = null;
                if (useExisting)
                {
                    lock (_shaders)
                    {
                        existing = _shaders.FirstOrDefault(s => (string) (Halfling.IO.Path) s.CreateParams.FilePath == filepath &&
                                                                s.CreateParams.VertexEntryPoint == vertexEntryPoint &&
                                                                s.CreateParams.PixelEntryPoint == pixelEntryPoint);
                    }
                }

                // On a miss, or when useExisting is false, a fresh shader is loaded from the file
                // as an AbsolutePath and recorded so later calls can find it.
                if (existing != null)
                {
                    result = existing;
                }
                else
                {
                    Shader shader = LoadShader(new AbsolutePath(filepath), vertexEntryPoint, pixelEntryPoint);
                    lock (_shaders)
                    {
                        _shaders.Add(shader);
                    }
                    result = shader;
                }
            }

            return result;
        }

        /// <summary>
        /// Always builds a new shader with no lookup, so two calls with identical bytes produce two
        /// separate entries in the collection.
        /// </summary>
        public Shader Create(byte[] textBytes, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix")
        {
            if (textBytes == null) throw new ArgumentNullException(nameof(textBytes));
            if (vertexEntryPoint == null) throw new ArgumentNullException(nameof(vertexEntryPoint));
            if (pixelEntryPoint == null) throw new ArgumentNullException(nameof(pixelEntryPoint));
            
            Shader shader = CreateShader(textBytes, vertexEntryPoint, pixelEntryPoint);

            lock (_shaders)
            {
                _shaders.Add(shader);
            }

            return shader;
        }

        public Shader Create(string text, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix")
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            
            // Encoding.ASCII replaces every non-ASCII character with '?', so such characters reach
            // CreateShader as '?'.
            var bytes = Encoding.ASCII.GetBytes(text);
            return Create(bytes, vertexEntryPoint, pixelEntryPoint);
        }

        public Shader Create(TextReader reader, string vertexEntryPoint = "vert", string pixelEntryPoint = "pix")
        {
            // Reads to the end and passes the text through the string overload, where the ASCII
            // conversion and null checks apply.
            return Create(reader.ReadToEnd(), vertexEntryPoint, pixelEntryPoint);
        }
        
        #endregion
        #region Collection

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Because this is an iterator, the lock is taken on the first MoveNext and held until the
        /// loop ends or the enumerator is disposed. Load and Create on other threads block while
        /// any caller is iterating.
        /// </summary>
        public IEnumerator<Shader> GetEnumerator()
        {
            lock (_shaders)
            {
                foreach (Shader s in _shaders)
                    yield return s;
            }
        }

        #endregion
        #region Serialization

        #region Object Text

        #region Deserialization

        bool IBaseDeserializer<ObjectTextSerializer, IOTNode>.CanRead(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            // Reading accepts Shader itself only, while CanWrite below also accepts subclasses.
            return type == typeof (Shader);
        }

        object IBaseDeserializer<ObjectTextSerializer, IOTNode>.Read(ObjectTextSerializer s, IOTNode node, Type type, ProgressTracker progressTracker)
        {
            if (s == null) throw new ArgumentNullException(nameof(s));
            if (node == null) throw new ArgumentNullException(nameof(node));

            AbsolutePath filepath = null;
            string vertexEntryPoint = "vert";
            string pixelEntryPoint = "pix";
            
            // A field node holds just the path and keeps both default entry points. The string is
            // read first so that an empty value leaves filepath null instead of being read as an
            // AbsolutePath.
            if (node is OTFieldNode)
            {
                string value = s.Read<string>(node);
                if (value != "") filepath = s.Read<AbsolutePath>(node);
            }
            else
            {
                // Any other node is cast to a group, and each missing key keeps its default. For
                // example, a group with only File and PixelEntryPoint "main" loads with vertex
                // entry point "vert".
                var collection = (OTGroupNode) node;

                if (collection.Contains("File"))
                {
                    string value = s.Read<string>(collection["File"]);
                    if (value != "") filepath = s.Read<AbsolutePath>(collection["File"]);
                }
                if (collection.Contains("VertexEntryPoint"))
                    vertexEntryPoint = s.Read<string>(collection["VertexEntryPoint"]);
                if (collection.Contains("PixelEntryPoint"))
                    pixelEntryPoint = s.Read<string>(collection["PixelEntryPoint"]);
            }

            // Goes through Load with useExisting left true, so repeated references to the same
            // file and entry points resolve to one recorded shader.
            return Load((string) (Halfling.IO.Path) filepath, vertexEntryPoint, pixelEntryPoint);
        }

        #endregion
        #region Serialization

        bool IBaseSerializer<ObjectTextSerializer, IOTNode>.CanWrite(Type type)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));
            return typeof (Shader).IsAssignableFrom(type);
        }

        void IBaseSerializer<ObjectTextSerializer, IOTNode>.Write(ObjectTextSerializer s, IOTNode node, object obj, Type type, ProgressTracker progressTracker)
        {
            if (s == null) throw new ArgumentNullException(nameof(s));
            if (node == null) throw new ArgumentNullException(nameof(node));

            var shader = (Shader) obj;
            // A null shader is written as an empty path string.
            string filepath = shader != null ? (string) (Halfling.IO.Path) shader.CreateParams.FilePath : "";

            // A null converted path means there is no file to refer to, so writing stops with an
            // exception.
            if (filepath == null)
                throw new SerializeException("Cannot serialize the path of a Shader that was not originally created from a file.");

            // The compact field form is used only when the node is already a field and either the
            // shader is null or both entry points are defaults. Otherwise the node is turned into
            // a group through OTGroupNode.Replace so the entry points can be stored.
            if (node is OTFieldNode && (shader == null || (shader.CreateParams.VertexEntryPoint == "vert" && shader.CreateParams.PixelEntryPoint == "pix")))
                s.Write(node, (Halfling.IO.Path) filepath);
            else
            {
                var group = node as OTGroupNode ?? OTGroupNode.Replace(node, new string[0], new string[0]);
                // A key is written when it carries a non-default value or already exists in the
                // group, so an existing key is overwritten instead of keeping an old value. For
                // example, a shader with "vert" and "main" written to a field node becomes a group
                // with File and PixelEntryPoint only.
                if (filepath != "" || group.Contains("File"))
                    s.WriteToPath(group, "File", (Halfling.IO.Path) filepath);
                if (shader != null)
                {
                    if (shader.CreateParams.VertexEntryPoint != "vert" || group.Contains("VertexEntryPoint"))
                        s.WriteToPath(group, "VertexEntryPoint", shader.CreateParams.VertexEntryPoint);
                    if (shader.CreateParams.PixelEntryPoint != "pix" || group.Contains("PixelEntryPoint"))
                        s.WriteToPath(group, "PixelEntryPoint", shader.CreateParams.PixelEntryPoint);
                }
            }
        }

        #endregion

        #endregion

        #endregion

        #endregion
    }
}
