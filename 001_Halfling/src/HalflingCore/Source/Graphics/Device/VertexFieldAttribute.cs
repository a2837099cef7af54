/*
 * Marks a field of a vertex structure with a shader input semantic and an index; the index
 * defaults to zero, so the first use of a semantic needs none.
 */
using System;
using System.Runtime.CompilerServices;


namespace Halfling.Graphics
{
    [AttributeUsage(AttributeTargets.Field)]
    public partial class VertexFieldAttribute : Attribute
    {
        #region - Constructors -
        #region - CTORs -

        public VertexFieldAttribute(Semantic semantic, byte semanticIndex = 0)
        {
            Semantic = semantic;
            SemanticIndex = semanticIndex;
        }
        #endregion
        #endregion
    }
}
