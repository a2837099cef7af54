using System;
using static System.Math;
// Halfling.Geometry causes collisions:
using Vector2D = Halfling.Geometry.Vector2D;
using Vector3D = Halfling.Geometry.Vector3D;
using Vector4D = Halfling.Geometry.Vector4D;

namespace Halfling.Graphics
{
    /// <summary>
    /// Contains information about a constant in a shader.
    /// </summary>
    public abstract partial class ShaderConstant
    {
        /// <summary>
        /// Gets the associated <see cref="Shader"/>.
        /// </summary>
        public Shader Shader { get; private set; }

        /// <summary>
        /// Gets the name of the shader constant.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Gets the data type of the shader constant.
        /// </summary>
        public ShaderConstantType Type { get; }

        /// <summary>
        /// Gets the .NET representation of <see cref="Type"/>.
        /// </summary>
        public Type SystemType
        {
            get
            {
                switch (Type)
                {
                    case ShaderConstantType.Bool: return typeof(bool);
                    case ShaderConstantType.Int: return typeof(int);
                    case ShaderConstantType.Float: return typeof(float);
                    case ShaderConstantType.Float2: return typeof(Vector2D);
                    case ShaderConstantType.Float3: return typeof(Vector3D);
                    case ShaderConstantType.Float4: return typeof(Vector4D);
                    case ShaderConstantType.Float4x4: return typeof(Halfling.Geometry.Matrix);
                    case ShaderConstantType.Sampler2D: return typeof(Texture);
                    default: throw new NotSupportedException(String.Format("Unknown ShaderConstantType '{0}'.", Type));
                }
            }
        }

        protected ShaderConstant(Shader shader, string name, ShaderConstantType type)
        {
            Shader = shader;
            Name = name;
            Type = type;
        }
    }
}
