/*
 * Attribute for structs only, recording an underlying primitive type, a count and a vertex Type,
 * all set once by the constructor.
 */
using System;

namespace Halfling.Graphics
{
	[AttributeUsage(AttributeTargets.Struct)]
	public class CustomPrimitiveAttribute : Attribute
	{
		public UnderlyingPrimitiveType UnderlyingType { get; private set; }
		public int UnderlyingCount { get; private set; }
		public Type VertexType { get; private set; }

		/// <summary>
		/// Arguments are stored unchecked, so a zero or negative count or a null type is kept as
		/// given.
		/// </summary>
		public CustomPrimitiveAttribute(UnderlyingPrimitiveType underlyingType, int underlyingCount, Type vertexType)
		{
			UnderlyingType = underlyingType;
			UnderlyingCount = underlyingCount;
			VertexType = vertexType;
		}
	}
}
