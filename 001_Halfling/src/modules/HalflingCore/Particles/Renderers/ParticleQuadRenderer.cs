using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;
using HalflingCore.Properties;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Halfling.Particles.Renderers
{
	/// <summary>
	/// A simple renderer that requires the particle system to have vector2d for position, float for size, float for scale, and Quad for
	/// quad geometry. The primary purpose of this is to provide an easy point from which to build more complex renderers.
	/// </summary>
	[ReflectiveSerialization(Explicit = true)]
	[SerialDerivedType(TypeName = "StandardQuadRenderer")]
	public partial class StandardParticleQuadRenderer : BaseParticleRenderer<object>
	{
		/// <summary>
		/// The data ID to use as the particle location on the view plane before the view transform is applied.
		/// </summary>
		[Serialize(Optional = true)]
		public ParticleDataID LocationIn { get; set; }

		/// <summary>
		/// An optional particle ID to use as the scale of the particles in the view plane. If <see langword="null"/>, the default of 1.0 is applied.
		/// </summary>
		[Serialize(Optional = true)]
		public ParticleDataID? ScaleIn { get; set; }

		/// <summary>
		/// An optional particle ID to use as particle rotations. If <see langword="null"/>, the default of 0 is applied.
		/// </summary>
		[Serialize(Optional = true)]
		public ParticleDataID? RotationIn { get; set; }

		/// <summary>
		/// An optional particle ID to use as particle color. If <see langword="null"/>, the default of <see cref="Color.White"/> is applied.
		/// </summary>
		[Serialize(Optional = true)]
		public ParticleDataID? ColorIn { get; set; }

		/// <summary>
		/// An optional particle ID to use as UV location in the texture applied to the particles. If <see langword="null"/>, the default location
		/// spanning the entire texture is applied.
		/// </summary>
		[Serialize(Optional = true)]
		public ParticleDataID? UvRectIn { get; set; }

		/// <summary>
		/// the base size of each particle if the particles don't have an associated size (before scaling).
		/// </summary>
		[Serialize(Optional = true)]
		public Vector2D BaseSize { get; set; }

		/// <summary>
		/// the maximum scale that particles will have. This is used to calculate the rendering bounds of the particle area, which helps the
		/// renderer cull the particles properly.
		/// </summary>
		[Serialize(Optional = true)]
		public float MaxScale { get; set; }

		protected override object CreateGeometry(GraphicsManager gfx, int count)
		{
			return new GeoArrays();
		}

		protected override void AllocateGeometry(object geometry, int count)
		{
			//nothing to do here
		}

		protected override void DeleteGeometry(object geometry, int startIndex, int count, ParticleDeleteMode deleteMode)
		{
			//nothing to do here
		}

		protected override void PreUpdateGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry)
		{
			var requiredSize = state.ParticleCount;
			var geoArrays = (GeoArrays)geometry;
			//positions are required
			UpdateGraphicsArray(gfx, ref geoArrays.CenterQuads, requiredSize, true, default, false);

			//the presence or absence of data determines what kind of performance we want from the graphics.
			UpdateGraphicsArray(gfx, ref geoArrays.ScaleQuads, requiredSize, this.ScaleIn.HasValue, new ScaleQuad(1.0f),	false);
			UpdateGraphicsArray(gfx, ref geoArrays.RotQuads, requiredSize, this.RotationIn.HasValue, new RotQuad(0.0f), false);
			UpdateGraphicsArray(gfx, ref geoArrays.ColorQuads, requiredSize, this.ColorIn.HasValue, new ColorQuad(Color.White), false);
			UpdateGraphicsArray(gfx, ref geoArrays.UvQuads, requiredSize, this.UvRectIn.HasValue, new UvQuad(Quad.DefaultUVRect), false);

			//these are always static
			UpdateGraphicsArray(gfx, ref geoArrays.OffsetQuads, requiredSize, false, OffsetQuad.Instance, false);
		}

		/// <summary>
		/// the default particle shader. If users don't set a shader on the graphics manager before drawing, this shader is rebound to draw the particles.
		/// </summary>
		public static Shader DefaultParticleShader = App.Graphics.Shaders.Create(Resources.DefaultParticleShader,"vert","pix");
		protected override void DrawGeometry(GraphicsManager gfx, object geometry, int count)
		{
			//reset the shader if something is wrong. Probably not ideal, but makes the API simpler. We don't want to pass a shader
			//as an argument, because all renderers don't know what shader constants or vertex formats to use. We want user's to be able to
			//specify custom shaders with just normal graphics shader constants.
			if (gfx.Shader == null)
				gfx.Shader = DefaultParticleShader;
			gfx.SetVector2D(BuiltinShaderConstantIDs.BaseSize, this.BaseSize);

			var geoArrays = (GeoArrays)geometry;
			gfx.DrawInterleaved(geoArrays.CenterQuads, geoArrays.ScaleQuads, geoArrays.RotQuads, geoArrays.ColorQuads, geoArrays.UvQuads, geoArrays.OffsetQuads, 0, count);
		}

		protected override unsafe Rect CalculateBoundingRect(ParticleSystemState state, int startIndex, int count)
		{
			var ptr = (Vector2D*)state.GetParticleData(this.LocationIn, ParticleDataType.Vector2D);
			//set startIndex
			ptr = ptr + startIndex;

			var r = new Rect(*ptr, Vector2D.Zero);
			//skip the first one we just grabbed
			for(int i = 1; i < count; i++)
			{
				var p = ptr[i];
				if (r.Left > p.X)
					r.Left = p.X;
				if (r.Right < p.X)
					r.Right = p.X;

				if (r.Top > p.Y)
					r.Top = p.Y;
				if (r.Bottom < p.Y)
					r.Bottom = p.Y;
			}

			//this is a 'good-enough' calculation that tells us approximately how far out from the particle position data that
			//particles can actually draw to the screen.
			var maxMove = Mathx.Max(this.BaseSize.X, this.BaseSize.Y) * 0.75f * MaxScale;
			return r.Inflate(maxMove, maxMove);
		}

		static void UpdateGraphicsArray<T>(GraphicsManager gfx, ref GraphicsArray<T> ga,
			int requiredSize,
			bool dynamicDiscard,
			T initWith, bool forceReInit = false) where T : struct
		{
			//size must be at least this
			requiredSize = Mathx.Max(requiredSize, 32);

			if(ga == null || (dynamicDiscard != (ga.PerformanceMode == PerformanceMode.DynamicDiscard)))
			{
				//create a new one and release
				ga?.Dispose();
				if (dynamicDiscard)
				{
					//dynamic arrays don't get a default value because memory is discarded every frame
					ga = gfx.CreateGraphicsArray<T>(requiredSize, PerformanceMode.DynamicDiscard);
				}
				else
				{
					ga = gfx.CreateGraphicsArray<T>(requiredSize, PerformanceMode.Static);
					//init it with the default value
					for (int i = 0; i < requiredSize; i++)
						ga[i] = initWith;
				}
			}
			else if(ga.Size < requiredSize)
			{
				if (dynamicDiscard)
				{
					//we don't have to preserve memory
					ga.Resize(requiredSize * 2, false);
				}
				else
				{
					var oldSize = ga.Size;
					//only expand bounds if it's a static array
					ga.Resize(requiredSize, true);
					//reinit any new values we may have grabbed
					for (int i = forceReInit ? 0 : oldSize; i < requiredSize; i++)
						ga[i] = initWith;
				}
			}
			//force reinit the old values if we have too
			else if(forceReInit)
			{
				for (int i = 0; i < requiredSize; i++)
					ga[i] = initWith;
			}
		}

		partial class GeoArrays : IDisposable
		{
			public void Dispose()
			{
				this.CenterQuads?.Dispose();
				this.ScaleQuads?.Dispose();
				this.RotQuads?.Dispose();
				this.ColorQuads?.Dispose();
				this.UvQuads?.Dispose();
				this.OffsetQuads?.Dispose();
			}
		}

		partial struct ScaleQuad
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public ScaleQuad(float scale)
			{
				V1.Scale = scale;
				V2.Scale = scale;
				V3.Scale = scale;
				V4.Scale = scale;
			}
		}
		partial struct RotQuad
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public RotQuad(float rot)
			{
				V1.Rotation = rot;
				V2.Rotation = rot;
				V3.Rotation = rot;
				V4.Rotation = rot;
			}
		}

		partial struct ColorQuad
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public ColorQuad(Color color)
			{
				V1.Color = color;
				V2.Color = color;
				V3.Color = color;
				V4.Color = color;
			}
		}

		partial struct UvQuad
		{
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			public UvQuad(Rect uvRect)
			{
				var left = uvRect.Left;
				var top = uvRect.Top;
				var right = uvRect.Right;
				var bottom = uvRect.Bottom;

				V1.TextureUV.X = left;
				V1.TextureUV.Y = top;

				V2.TextureUV.X = right;
				V2.TextureUV.Y = top;

				V3.TextureUV.X = left;
				V3.TextureUV.Y = bottom;

				V4.TextureUV.X = right;
				V4.TextureUV.Y = bottom;
			}
		}

		partial struct OffsetQuad
		{
			static OffsetQuad()
			{
				Instance = new OffsetQuad(
					new Vector2D(-0.5f, -0.5f),
					new Vector2D(0.5f, -0.5f),
					new Vector2D(-0.5f, 0.5f),
					new Vector2D(0.5f, 0.5f));
			}

			public OffsetQuad(Vector2D v1Offset, Vector2D v2Offset, Vector2D v3Offset, Vector2D v4offset)
			{
				this.V1.Offset = v1Offset;
				this.V2.Offset = v2Offset;
				this.V3.Offset = v3Offset;
				this.V4.Offset = v4offset;
			}
		}
	}
}
