using System;

namespace Halfling.Graphics
{
	/// <summary>
	/// Attribute for defining a custom primitive type to be used in a GraphicsList.
	/// </summary>
	[AttributeUsage(AttributeTargets.Struct)]
	public partial class CustomPrimitiveAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CustomPrimitiveAttribute"/> class.
		/// </summary>
		/// <param name="underlyingType">The type of the underlying primitive.</param>
		/// <param name="underlyingCount">The number of underlying primitives that this custom primitive comprises.</param>
		/// <param name="vertexType">The type of the custom primitive's vertices.</param>
		/// <param name="indexPattern">The pattern describing how this custom primitive should be indexed.</param>
		public CustomPrimitiveAttribute(UnderlyingPrimitiveType underlyingType, int underlyingCount, Type vertexType, ushort[] indexPattern)
		{
			if(indexPattern == null) throw new ArgumentNullException("indexPattern");
			UnderlyingType = underlyingType;
			UnderlyingCount = underlyingCount;
			VertexType = vertexType;
			IndexPattern = indexPattern;
		}
	}
}
