using System;
using System.Runtime.CompilerServices;

namespace Halfling.Graphics
{
	// Vertex Field Attributes
	/// <summary>
	/// Specifies the usage intention and semantic index of a vertex field.
	/// <para>Indicates that the field is an individual piece of information stored as part of a vertex.</para>
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public partial class VertexFieldAttribute : Attribute
	{
		/// <summary>
		/// Specifies the usage intention and semantic index of the vertex field.
		/// </summary>
		/// <param name="semantic"></param>
		/// <param name="semanticIndex"></param>
		public VertexFieldAttribute(Semantic semantic, byte semanticIndex = 0)
		{
			this.Semantic = semantic;
			this.SemanticIndex = semanticIndex;
		}
	}
}
