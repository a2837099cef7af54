using System;
using System.Runtime.CompilerServices;

using Halfling;
            
namespace Halfling.Graphics
{
    /// <summary>
    /// Used for custom vertex types.
    /// Apply this to any fields in a custom vertex type to indicate how
    /// the field should be used by a vertex shader.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public partial class VertexFieldAttribute
    : System.Attribute
    {
        public VertexFieldAttribute(Semantic semantic, byte semanticIndex = 0)
        {
            Semantic = semantic;
            SemanticIndex = semanticIndex;
        }
    } // End class VertexFieldAttribute
}
