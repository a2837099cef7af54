using System;
using static System.Math;
// Halfling.Geometry causes collisions:
using Vector2D = Halfling.Geometry.Vector2D;
using Vector3D = Halfling.Geometry.Vector3D;
using Vector4D = Halfling.Geometry.Vector4D;

namespace Halfling.Graphics
{
    /// <summary>
    /// Attribute to decorate custom vertex fields with.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class VertexFieldAttribute : Attribute
    {
        /// <summary>
        /// Gets the semantic class of the field.
        /// </summary>
        public SemanticClass SemanticClass { get; }

        /// <summary>
        /// Gets the index of the field's semantic.
        /// </summary>
        public byte SemanticIndex { get; }

        /// <summary>
        /// Initializes a new <see cref="VertexFieldAttribute"/> instance with the specified semantic class and index.
        /// </summary>
        public VertexFieldAttribute(SemanticClass semanticClass, byte semanticIndex = 0)
        {
            SemanticClass = semanticClass;
            SemanticIndex = semanticIndex;
        }
    }
}
