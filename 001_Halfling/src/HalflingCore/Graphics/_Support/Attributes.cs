using System;

namespace Halfling.Graphics{
	/// <summary>
	/// Specifies that a struct represents a custom primitive.
	/// </summary>
	[AttributeUsage(AttributeTargets.Struct)]
	public partial class CustomPrimitiveAttribute : Attribute {

		/// <summary>
		/// Creates an instance of the <see cref="CustomPrimitiveAttribute"/> class.
		/// </summary>
		/// <param name="underlyingType">The underlying primitive type.</param>
		/// <param name="underlyingCount">The number of underlying primitives that are needed to draw one custom primitive.</param>
		/// <param name="vertexType">The <see cref="Type"/> that this custom primitive uses internally.</param>
		public CustomPrimitiveAttribute(UnderlyingPrimitiveType underlyingType, int underlyingCount, Type vertexType){
			this.UnderlyingType = underlyingType;
			this.UnderlyingCount = underlyingCount;
			this.VertexType = vertexType;
		}
	}
}
