using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using Halfling.Geometry;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

namespace Halfling.Graphics.D3D11
{
	/// <summary>
	/// Describes how a primitive struct is laid out for Direct3D 11: its vertices, their input elements, the underlying
	/// topology and the index pattern that draws one primitive. A primitive struct carries a
	/// <see cref="CustomPrimitiveAttribute"/>; a struct without it is a single vertex drawn as a point.
	/// </summary>
	internal class PrimitiveInfo
	{
		#region Fields

		/// <summary>The primitive struct.</summary>
		public readonly Type PrimitiveType;

		/// <summary>The vertex struct that the primitive repeats.</summary>
		public readonly Type VertexType;

		/// <summary>The input elements of one vertex (slot 0; a shader sets the slot for interleaved arrays).</summary>
		public readonly InputElement[] InputElements;

		/// <summary>The indices that draw one primitive, relative to its first vertex.</summary>
		public readonly ushort[] IndexPattern;

		public readonly PrimitiveTopology UnderlyingTopology;

		/// <summary>Bytes per vertex.</summary>
		public readonly int VertexLength;

		/// <summary>Bytes per primitive.</summary>
		public readonly int TotalLength;

		/// <summary>Vertices per primitive.</summary>
		public readonly int TotalVertexCount;

		/// <summary>Indices per primitive.</summary>
		public readonly int TotalIndexCount;

		/// <summary>How many primitives one shared index buffer of <see cref="D3D11GraphicsManager.INDEX_BUFFER_COUNT"/> 16-bit indices can draw.</summary>
		public readonly int IndexBufferPrimitives;

		#endregion

		public PrimitiveInfo(Type primitiveType)
		{
			if (primitiveType == null)
			{
				throw new ArgumentNullException(nameof(primitiveType));
			}
			if (!primitiveType.IsValueType)
			{
				throw new ArgumentException($"Primitive type '{primitiveType}' must be a struct.", nameof(primitiveType));
			}

			PrimitiveType = primitiveType;
			TotalLength = Marshal.SizeOf(primitiveType);

			var attr = primitiveType.GetCustomAttribute<CustomPrimitiveAttribute>();
			UnderlyingPrimitiveType underlyingType;
			int underlyingCount;
			if (attr != null)
			{
				underlyingType = attr.UnderlyingType;
				underlyingCount = attr.UnderlyingCount;
				VertexType = attr.VertexType ?? primitiveType;
			}
			else
			{
				underlyingType = UnderlyingPrimitiveType.Point;
				underlyingCount = 1;
				VertexType = primitiveType;
			}

			if (underlyingCount < 1)
			{
				throw new ArgumentException($"Primitive type '{primitiveType}' must consist of at least one underlying primitive.", nameof(primitiveType));
			}

			VertexLength = Marshal.SizeOf(VertexType);
			if (TotalLength % VertexLength != 0)
			{
				throw new ArgumentException($"The size of primitive type '{primitiveType}' ({TotalLength} bytes) is not a multiple of the size of its vertex type '{VertexType}' ({VertexLength} bytes).", nameof(primitiveType));
			}
			TotalVertexCount = TotalLength / VertexLength;

			UnderlyingTopology = GetTopology(underlyingType);
			IndexPattern = GetExplicitIndexPattern(attr) ?? MakeIndexPattern(underlyingType, underlyingCount, TotalVertexCount);
			TotalIndexCount = IndexPattern.Length;
			for (int i = 0; i < IndexPattern.Length; i++)
			{
				if (IndexPattern[i] >= TotalVertexCount)
				{
					throw new ArgumentException($"The index pattern of primitive type '{primitiveType}' refers to vertex {IndexPattern[i]}, but the primitive has {TotalVertexCount} vertices.", nameof(primitiveType));
				}
			}

			IndexBufferPrimitives = Math.Min(D3D11GraphicsManager.INDEX_BUFFER_COUNT / TotalIndexCount, (ushort.MaxValue + 1) / TotalVertexCount);

			InputElements = MakeInputElements(VertexType);
		}

		#region Static Methods

		internal static PrimitiveTopology GetTopology(UnderlyingPrimitiveType underlyingType)
		{
			switch (underlyingType)
			{
				case UnderlyingPrimitiveType.Point:
					return PrimitiveTopology.PointList;
				case UnderlyingPrimitiveType.Line:
					return PrimitiveTopology.LineList;
				case UnderlyingPrimitiveType.Triangle:
					return PrimitiveTopology.TriangleList;
				default:
					throw new ArgumentOutOfRangeException(nameof(underlyingType), underlyingType, null);
			}
		}

		/// <summary>
		/// Makes the index pattern of a primitive of <paramref name="vertexCount"/> vertices drawn as <paramref name="count"/>
		/// underlying primitives: separate ones when it has a vertex for every corner of each, otherwise a strip (e.g. a
		/// quad, whose corners run top-left, top-right, bottom-left, bottom-right, is 0 1 2 2 1 3).
		/// </summary>
		internal static ushort[] MakeIndexPattern(UnderlyingPrimitiveType underlyingType, int count, int vertexCount)
		{
			int corners;
			switch (underlyingType)
			{
				case UnderlyingPrimitiveType.Point: corners = 1; break;
				case UnderlyingPrimitiveType.Line: corners = 2; break;
				case UnderlyingPrimitiveType.Triangle: corners = 3; break;
				default: throw new ArgumentOutOfRangeException(nameof(underlyingType), underlyingType, null);
			}

			var pattern = new ushort[count * corners];
			if (vertexCount == count * corners)
			{
				for (int i = 0; i < pattern.Length; i++)
				{
					pattern[i] = (ushort)i;
				}
			}
			else if (vertexCount == count + corners - 1 && corners > 1)
			{
				for (int p = 0; p < count; p++)
				{
					if (corners == 2)
					{
						pattern[p * 2] = (ushort)p;
						pattern[p * 2 + 1] = (ushort)(p + 1);
					}
					else
					{
						pattern[p * 3] = (ushort)(p % 2 == 0 ? p : p + 1);
						pattern[p * 3 + 1] = (ushort)(p % 2 == 0 ? p + 1 : p);
						pattern[p * 3 + 2] = (ushort)(p + 2);
					}
				}
			}
			else
			{
				throw new ArgumentException($"{count} {underlyingType} primitive(s) cannot be drawn from {vertexCount} vertices without an index pattern.");
			}
			return pattern;
		}

		/// <summary>
		/// Gets the DXGI format of a vertex field of the given type.
		/// </summary>
		internal static Format GetFormat(Type fieldType)
		{
			if (fieldType == typeof(float)) return Format.R32_Float;
			if (fieldType == typeof(Vector2D)) return Format.R32G32_Float;
			if (fieldType == typeof(Vector3D)) return Format.R32G32B32_Float;
			if (fieldType == typeof(Vector4D) || fieldType == typeof(Color)) return Format.R32G32B32A32_Float;
			if (fieldType == typeof(IntColor)) return Format.B8G8R8A8_UNorm;
			if (fieldType == typeof(int)) return Format.R32_SInt;
			if (fieldType == typeof(uint)) return Format.R32_UInt;
			if (fieldType == typeof(IntVector2D)) return Format.R32G32_SInt;
			throw new NotSupportedException($"Vertex fields of type '{fieldType}' are not supported.");
		}

		private static ushort[] GetExplicitIndexPattern(CustomPrimitiveAttribute attr)
		{
			// Some versions of the attribute carry an explicit index pattern.
			return attr?.GetType().GetProperty("IndexPattern")?.GetValue(attr) as ushort[];
		}

		private static InputElement[] MakeInputElements(Type vertexType)
		{
			var elements = new List<InputElement>();
			foreach (var field in vertexType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				var vf = field.GetCustomAttribute<VertexFieldAttribute>();
				if (vf == null)
				{
					continue;
				}

				elements.Add(new InputElement(
					vf.SemanticClass.ToString().ToUpperInvariant(),
					vf.SemanticIndex,
					GetFormat(field.FieldType),
					Marshal.OffsetOf(vertexType, field.Name).ToInt32(),
					0));
			}

			if (elements.Count == 0)
			{
				throw new ArgumentException($"Vertex type '{vertexType}' has no fields marked with {nameof(VertexFieldAttribute)}.");
			}

			elements.Sort((a, b) => a.AlignedByteOffset.CompareTo(b.AlignedByteOffset));
			return elements.ToArray();
		}

		#endregion
	}
}
