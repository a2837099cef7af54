using System;
using Halfling.Collections;

namespace Halfling.Graphics
{
	/// <summary>
	/// Describes a custom primitive that is drawn using repeated instances of underlying primitives.
	/// </summary>
	[AttributeUsage(AttributeTargets.Struct)]
	public partial class CustomPrimitiveAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="CustomPrimitiveAttribute"/> class.
		/// </summary>
		/// <param name="underlyingType">
		/// Underlying type of primitive that is repeated to compose this primitive.
		/// </param>
		/// <param name="underlyingCount">
		/// Number of times the underlying primitive is repeated to compose this primitive.
		/// </param>
		/// <param name="vertexType">
		/// Type of <see cref="IVertex"/> used by the underlying primitive.
		/// </param>
		/// <param name="indexPattern">
		/// Index pattern used when drawing underlying primitives.
		/// </param>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="indexPattern"/> is null.
		/// </exception>
		public CustomPrimitiveAttribute(UnderlyingPrimitiveType underlyingType, int underlyingCount, Type vertexType, ushort[] indexPattern)
		{
			if (indexPattern == null)
				throw new ArgumentNullException("indexPattern");

			UnderlyingType = underlyingType;
			UnderlyingCount = underlyingCount;
			VertexType = vertexType;
			IndexPattern = indexPattern;
		}
	}
}
