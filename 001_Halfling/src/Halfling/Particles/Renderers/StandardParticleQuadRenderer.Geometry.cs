/*
 * Copies per-particle data from a ParticleSystemState into parallel quad arrays, one quad per
 * particle and one array per vertex field, and defines those quad structs. UpdateGeometry always
 * writes centers, and writes scale, rotation, color and UV only when their input IDs are set; each
 * quad copies itself to and from raw memory as one block.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Particles.Renderers
{
	// The geometry half of StandardParticleQuadRenderer (StandardParticleQuadRenderer.cs holds the rest): the quads of
	// particle vertices it draws, the shader it draws them with, and the update that writes the particles into them.

	public partial class StandardParticleQuadRenderer
	{
		/// <summary>The shader the particles are drawn with when no shader is set (DefaultParticleShader.hlsl).</summary>
		public static readonly Shader DefaultParticleShader;

		/// <inheritdoc/>
		protected override unsafe void UpdateGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry, int startIndex, int count)
		{
			// The geometry is the object this renderer made; a geometry object of another type
			// makes this cast throw InvalidCastException.
			var geo = (GeoArrays)geometry;

			// Each data pointer is advanced by startIndex, so element i pairs with quad startIndex
			// + i; with startIndex 100 and count 50 only quads 100 to 149 are written, so calls on
			// separate ranges touch separate entries.
			var locs = (Vector2D*)state.GetParticleData(LocationIn, ParticleDataType.Vector2D) + startIndex;
			for (int i = 0; i < count; i++)
				geo.CenterQuads[startIndex + i] = new CenterQuad(locs[i]);

			// Without a ScaleIn ID the scale quads keep their old contents; the same holds for
			// rotation, color and UV below.
			if (ScaleIn.HasValue)
			{
				var scales = (float*)state.GetParticleData(ScaleIn.Value, ParticleDataType.Float) + startIndex;
				for (int i = 0; i < count; i++)
					geo.ScaleQuads[startIndex + i] = new ScaleQuad(scales[i]);
			}
			if (RotationIn.HasValue)
			{
				var rots = (float*)state.GetParticleData(RotationIn.Value, ParticleDataType.Float) + startIndex;
				for (int i = 0; i < count; i++)
					geo.RotQuads[startIndex + i] = new RotQuad(rots[i]);
			}
			if (ColorIn.HasValue)
			{
				var colors = (Color*)state.GetParticleData(ColorIn.Value, ParticleDataType.Color) + startIndex;
				for (int i = 0; i < count; i++)
					geo.ColorQuads[startIndex + i] = new ColorQuad(colors[i]);
			}
			if (UvRectIn.HasValue)
			{
				// UV rectangles are stored in a Vector4D data block and read through a Rect
				// pointer, one rectangle per particle.
				var uvRects = (Rect*)state.GetParticleData(UvRectIn.Value, ParticleDataType.Vector4D) + startIndex;
				for (int i = 0; i < count; i++)
					geo.UvQuads[startIndex + i] = new UvQuad(uvRects[i]);
			}
		}

		/// <summary>
		/// Sequential layout keeps V1 to V4 contiguous, so BlitTo and BlitFrom can copy the whole
		/// quad as one block.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		[CustomPrimitive(UnderlyingPrimitiveType.Triangle, 2, typeof(ParticleCenterVertex))]
		private struct CenterQuad : ICustomPrimitive
		{
			/// <summary>
			/// One vertex per corner; all four get the same center, and corner placement comes from
			/// the offset vertices.
			/// </summary>
			public ParticleCenterVertex V1, V2, V3, V4;

			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public CenterQuad(Vector2D center)
			{
				V1.Center = center;
				V2.Center = center;
				V3.Center = center;
				V4.Center = center;
			}

			/// <summary>
			/// Reinterprets dest as a CenterQuad and stores this struct there, so dest needs room
			/// for the whole quad; BlitFrom reads it back the same way.
			/// </summary>
			unsafe void ICustomPrimitive.BlitTo(byte* dest) => *(CenterQuad*)dest = this;

			unsafe void ICustomPrimitive.BlitFrom(byte* source) => this = *(CenterQuad*)source;
		}

		[CustomPrimitive(UnderlyingPrimitiveType.Triangle, 2, typeof(ParticleScaleVertex))]
		private partial struct ScaleQuad : ICustomPrimitive
		{
			unsafe void ICustomPrimitive.BlitTo(byte* dest) => *(ScaleQuad*)dest = this;

			unsafe void ICustomPrimitive.BlitFrom(byte* source) => this = *(ScaleQuad*)source;
		}

		[CustomPrimitive(UnderlyingPrimitiveType.Triangle, 2, typeof(ParticleRotVertex))]
		private partial struct RotQuad : ICustomPrimitive
		{
			unsafe void ICustomPrimitive.BlitTo(byte* dest) => *(RotQuad*)dest = this;

			unsafe void ICustomPrimitive.BlitFrom(byte* source) => this = *(RotQuad*)source;
		}

		[CustomPrimitive(UnderlyingPrimitiveType.Triangle, 2, typeof(ParticleColorVertex))]
		private partial struct ColorQuad : ICustomPrimitive
		{
			unsafe void ICustomPrimitive.BlitTo(byte* dest) => *(ColorQuad*)dest = this;

			unsafe void ICustomPrimitive.BlitFrom(byte* source) => this = *(ColorQuad*)source;
		}

		[CustomPrimitive(UnderlyingPrimitiveType.Triangle, 2, typeof(ParticleUvVertex))]
		private partial struct UvQuad : ICustomPrimitive
		{
			unsafe void ICustomPrimitive.BlitTo(byte* dest) => *(UvQuad*)dest = this;

			unsafe void ICustomPrimitive.BlitFrom(byte* source) => this = *(UvQuad*)source;
		}

		[CustomPrimitive(UnderlyingPrimitiveType.Triangle, 2, typeof(ParticleOffsetVertex))]
		private partial struct OffsetQuad : ICustomPrimitive
		{
			/// <summary>
			/// Corner offsets, one per vertex; UpdateGeometry writes no particle data into offset
			/// quads.
			/// </summary>
			public ParticleOffsetVertex V1, V2, V3, V4;

			unsafe void ICustomPrimitive.BlitTo(byte* dest) => *(OffsetQuad*)dest = this;

			unsafe void ICustomPrimitive.BlitFrom(byte* source) => this = *(OffsetQuad*)source;
		}
	}
}
