using System;

using Halfling.IO;
using Halfling.Serialization;

namespace Halfling.Graphics
{
    /// <summary>
    /// A <see cref="Shader"/> is used to change the appearance of objects.
    /// </summary>
    [DeserializeOnceAndSave]
    public abstract partial class Shader : IDisposable
    {
        /// <summary>
        /// The path of the shader file.
        /// </summary>
        public AbsolutePath FilePath { get; private set; }
        /// <summary>
        /// The name of the shader's vertex processing entry point.
        /// </summary>
        public string VertexEntryPoint { get; private set; }
        /// <summary>
        /// The name of the shader's pixel processing entry point.
        /// </summary>
        public string PixelEntryPoint { get; private set; }

        protected Shader(AbsolutePath filepath, string vertexEntryPoint, string pixelEntryPoint)
        {
            FilePath = filepath;
            VertexEntryPoint = vertexEntryPoint;
            PixelEntryPoint = pixelEntryPoint;
        }

        public void Dispose()
        {
            Dispose(true);
        }
        protected virtual void Dispose(bool disposing)
        { }

        /// <summary>
        /// Gets a <see cref="ShaderConstant"/> with a given name and type.
        /// If the shader does not declare a compatible constant with the requested name, 
        /// <see cref="KeyNotFoundException"/> is thrown.
        /// </summary>
        public ShaderConstant GetConstant(string name, ShaderConstantType type)
        {
            return GetConstant(ShaderConstantID.Lookup(name, type), type);
        }
        /// <summary>
        /// Gets a <see cref="ShaderConstant"/> with a given name and type.
        /// If the shader does not declare a compatible constant with the requested name,
        /// the given output variable is set to null ans the method returns false.
        /// </summary>
        public bool TryGetConstant(string name, ShaderConstantType type, out ShaderConstant sc)
        {
            ShaderConstantID @const;
            if (!ShaderConstantID.TryLookup(name, type, out @const))
            {
                sc = null;
                return false;
            }
            return TryGetConstant(@const, type, out sc);
        }

        /// <summary>
        /// Returns whether this <see cref="Shader"/> declares a constant with the specified
        /// name and type.
        /// </summary>
        public bool DefinesConstant(string name, ShaderConstantType type)
        {
            ShaderConstantID @const;
            if (!ShaderConstantID.TryLookup(name, type, out @const))
                return false;
            return DefinesConstant(@const, type);
        }
    }

    public abstract partial class ShaderConstant
    {
        /// <summary>
        /// A .NET <see cref="Type"/> that corresponds or is compatible with
        /// this constant's type.
        /// </summary>
        public Type SystemType
        {
            get
            {
                switch (Type)
                {
                    case ShaderConstantType.Bool:
                        return typeof(bool);
                    case ShaderConstantType.Int:
                        return typeof(int);
                    case ShaderConstantType.Float:
                        return typeof(float);
                    case ShaderConstantType.Float2:
                        return typeof(Geometry.Vector2D);
                    case ShaderConstantType.Float3:
                        return typeof(Geometry.Vector3D);
                    case ShaderConstantType.Float4:
                        return typeof(Geometry.Vector4D);
                    case ShaderConstantType.Float4x4:
                        return typeof(Geometry.Matrix);
                    case ShaderConstantType.Sampler2D:
                        return typeof(Texture);

                    default:
                        throw new NotSupportedException(
                            string.Format("Unknown {0} '{1}'.",
                            typeof(ShaderConstantType).Name, Type));
                }
            }
        }

        protected ShaderConstant(Shader shader, string name, ShaderConstantType type)
        {
            Shader = shader;
            Name = name;
            Type = type;
            
            ID = ShaderConstantID.Allocate(name, type);
        }
    }
}
