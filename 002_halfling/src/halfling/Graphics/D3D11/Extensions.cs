/*
 * Converts engine geometry, color and render-state types to their SharpDX Direct3D 11
 * counterparts. The color and vector methods copy raw bytes through a pointer cast, so they are
 * correct only while the engine struct has the same memory layout as the SharpDX struct; nothing
 * checks this. The rectangle methods rebuild values from edges. The enum methods use one case per
 * member and throw ArgumentOutOfRangeException for any value they do not map.
 */
using System.Runtime.CompilerServices;
using Halfling.Geometry;
using SharpDX.Mathematics.Interop;
using SharpDX.Direct3D11;
using CompareFunction = SharpDX.Direct3D11.Comparison;
using StencilOperation = SharpDX.Direct3D11.StencilOperation;
using BlendOption = SharpDX.Direct3D11.BlendOption;
using BlendOperation = SharpDX.Direct3D11.BlendOperation;

namespace Halfling.Graphics.D3D11
{
	static class Extensions
	{
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static unsafe RawColor4 ToRawColor4(this Color color) { return *(RawColor4*)((void*)&color); }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static unsafe RawColorBGRA ToRawColorBGRA(this Color color) { IntColor temp = (IntColor)color; return *(RawColorBGRA*)((void*)&temp); }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static unsafe RawColorBGRA ToRawColorBGRA(this IntColor color) { return *(RawColorBGRA*)((void*)&color); }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static unsafe RawVector2 ToRawVector2(this Vector2D vector2d) { return *(RawVector2*)((void*)&vector2d); }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static unsafe RawVector3 ToRawVector3(this Vector3D vector3d) { return *(RawVector3*)((void*)&vector3d); }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static unsafe RawVector4 ToRawVector4(this Vector4D vector4d) { return *(RawVector4*)((void*)&vector4d); }

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static RawRectangle ToRawRectangle(this IntRect rect)
		{
			// The rectangle is passed by edges, not by position and size.
			return new RawRectangle(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		public static ResourceRegion ToResourceRegion(this IntRect rect)
		{
			// Front 0 and back 1 select a single depth slice, as a 2D resource needs; Direct3D 11
			// treats right, bottom and back as exclusive.
			return new ResourceRegion(rect.Left, rect.Top, 0, rect.Right, rect.Bottom, 1);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static RawRectangleF ToRawRectangleF(this Rect rect)
		{
			return new RawRectangleF(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static IntRect ToIntRect(this RawRectangle rect)
		{
			// Reverses ToRawRectangle through the edge-based factory.
			return IntRect.FromEdges(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static Rect ToRect(this RawRectangleF rect)
		{
			return Rect.FromEdges(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		public static CompareFunction ToD3DComparison(this StencilComparison sc)
		{
			switch (sc)
			{
				case StencilComparison.Always: return CompareFunction.Always;
				case StencilComparison.Never: return CompareFunction.Never;
				case StencilComparison.Equal: return CompareFunction.Equal;
				case StencilComparison.NotEqual: return CompareFunction.NotEqual;
				case StencilComparison.Less: return CompareFunction.Less;
				case StencilComparison.Greater: return CompareFunction.Greater;
				case StencilComparison.LessEqual: return CompareFunction.LessEqual;
				case StencilComparison.GreaterEqual: return CompareFunction.GreaterEqual;
				default: throw new System.ArgumentOutOfRangeException("sc", sc, null);
			}
		}

		public static StencilOperation ToD3DStencilOperation(this StencilModification sm)
		{
			switch (sm)
			{
				case StencilModification.Keep: return StencilOperation.Keep;
				// Only the member names differ: SetToZero maps to Zero, and the Clamp members to
				// the AndClamp operations.
				case StencilModification.SetToZero: return StencilOperation.Zero;
				case StencilModification.Replace: return StencilOperation.Replace;
				case StencilModification.IncrementClamp: return StencilOperation.IncrementAndClamp;
				case StencilModification.DecrementClamp: return StencilOperation.DecrementAndClamp;
				case StencilModification.Invert: return StencilOperation.Invert;
				default: throw new System.ArgumentOutOfRangeException("sm", sm, null);
			}
		}

		public static BlendOption ToD3DBlendOption(this BlendFactor bf)
		{
			switch (bf)
			{
				case BlendFactor.Zero: return BlendOption.Zero;
				case BlendFactor.One: return BlendOption.One;
				case BlendFactor.SourceColor: return BlendOption.SourceColor;
				// Each Complement factor maps to the matching Inverse option, meaning one minus
				// that value.
				case BlendFactor.SourceColorComplement: return BlendOption.InverseSourceColor;
				case BlendFactor.DestinationColor: return BlendOption.DestinationColor;
				case BlendFactor.DestinationColorComplement: return BlendOption.InverseDestinationColor;
				case BlendFactor.SourceAlpha: return BlendOption.SourceAlpha;
				case BlendFactor.SourceAlphaComplement: return BlendOption.InverseSourceAlpha;
				case BlendFactor.DestinationAlpha: return BlendOption.DestinationAlpha;
				case BlendFactor.DestinationAlphaComplement: return BlendOption.InverseDestinationAlpha;
				default: throw new System.ArgumentOutOfRangeException("bf", bf, null);
			}
		}

		public static BlendOperation ToD3DBlendOperation(this BlendOperator bo)
		{
			switch (bo)
			{
				case BlendOperator.Add: return BlendOperation.Add;
				case BlendOperator.Subtract: return BlendOperation.Subtract;
				case BlendOperator.ReverseSubtract: return BlendOperation.ReverseSubtract;
				case BlendOperator.Minimum: return BlendOperation.Minimum;
				case BlendOperator.Maximum: return BlendOperation.Maximum;
				default: throw new System.ArgumentOutOfRangeException("bo", bo, null);
			}
		}
	}
}
