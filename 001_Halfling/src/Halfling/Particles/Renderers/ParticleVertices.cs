using System.Runtime.InteropServices;
using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Particles.Renderers
{
	// The vertices StandardParticleQuadRenderer draws with: each is one field of a particle's corner, kept in arrays of
	// its own and drawn interleaved (DefaultParticleShader.hlsl reads them by these semantics).

	/// <summary>The particle's center, the same at its four corners.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct ParticleCenterVertex
	{
		[VertexField(SemanticClass.Position)]
		public Vector2D Center;
	}

	/// <summary>The corner's offset from the center, in units of the renderer's BaseSize.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct ParticleOffsetVertex
	{
		[VertexField(SemanticClass.TexCoord, 1)]
		public Vector2D Offset;
	}

	/// <summary>The particle's scale.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct ParticleScaleVertex
	{
		[VertexField(SemanticClass.TexCoord, 2)]
		public float Scale;
	}

	/// <summary>The particle's rotation in radians (clockwise).</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct ParticleRotVertex
	{
		[VertexField(SemanticClass.TexCoord, 3)]
		public float Rotation;
	}

	/// <summary>The particle's color.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct ParticleColorVertex
	{
		[VertexField(SemanticClass.Color)]
		public Color Color;
	}

	/// <summary>The corner's texture coordinate.</summary>
	[StructLayout(LayoutKind.Sequential, Pack = 4)]
	public struct ParticleUvVertex
	{
		[VertexField(SemanticClass.TexCoord)]
		public Vector2D TextureUV;
	}
}
