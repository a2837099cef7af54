using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Halfling.Geometry;
using Halfling.Graphics;
using HalflingCore.Properties;
using Halfling.Serialization;

namespace Halfling.Particles.Renderers
{
	/// <summary>
	/// Describes a basic quad "particle renderer" that supports non-uniform scaling,
	/// rotation, coloration, and custom texture coordinates
	/// </summary>
	[ReflectiveSerialization( Explicit = true )]
	[SerialDerivedType( TypeName = "StandardQuadRenderer" )]
	public partial class StandardParticleQuadRenderer : BaseParticleRenderer<object>
	{
		#region Public Properties

		/// <summary>
		/// Gets or sets the particle data field that describes the particle's
		/// position. This data must be in the form of a <see cref="Vector2D"/>
		/// structure. If not specified the default is used ("LOCATION_IN").
		/// </summary>
		[Serialize( Optional = true )]
		public ParticleDataID LocationIn { get; set; } = ParticleDataID.LocationIn;

		/// <summary>
		/// Gets or sets the particle data field that describes the particle's
		/// scaling. This data must be in the form of a <see cref="float"/>
		/// value. If not specified the data field is not used and instead each
		/// particle is rendered at scale 1.0 (i.e. no scaling).
		/// </summary>
		[Serialize( Optional = true )]
		public ParticleDataID? ScaleIn { get; set; }

		/// <summary>
		/// Gets or sets the particle data field that describes the particle's
		/// rotation. This data must be in the form of a <see cref="float"/>
		/// and is assumed to be in units of radians. Positive numbers rotate
		/// the particle in a clockwise fashion. If not specified the data field
		/// is not used and instead each particle is rendered at rotation 0
		/// (i.e. no rotation).
		/// </summary>
		[Serialize( Optional = true )]
		public ParticleDataID? RotationIn { get; set; }

		/// <summary>
		/// Gets or sets the particle data field that describes the particle's
		/// coloration. This data must be in the form of a <see cref="Color"/>
		/// structure. If not specified the data field is not used and instead
		/// each particle is not colored and is drawn using a solid white
		/// color instead.
		/// </summary>
		[Serialize( Optional = true )]
		public ParticleDataID? ColorIn { get; set; }

		/// <summary>
		/// Gets or sets the particle data field that describes the particle's
		/// texture coordinates. This data must be in the form of a <see cref="Rect"/>
		/// structure. If not specified the data field is not used and instead
		/// always uses all UV coordinates (i.e. 0, 0, 1, 1).
		/// </summary>
		[Serialize( Optional = true )]
		public ParticleDataID? UvRectIn { get; set; }

		/// <summary>
		/// Gets or sets the base size which scaling operates on. On gross level
		/// one can imagine this is the size of the sprite the particle(s) are
		/// using. This size is effectively multiplied by how much the particle
		/// is scaled (up or down) to derive the particle's final size.
		/// </summary>
		[Serialize( Optional = true )]
		public Vector2D BaseSize { get; set; } = new Vector2D( 1f );

		#endregion

		#region Public Override Methods

		/// <inheritdoc/>
		protected override object CreateGeometry( GraphicsManager gfx, int count )
		{
			return new GeoArrays();
		}

		/// <inheritdoc/>
		protected override void AllocateGeometry( object geometry, int count ) { }

		/// <inheritdoc/>
		protected override void DeleteGeometry( object geometry, int startIndex, int count, ParticleDeleteMode deleteMode ) { }

		/// <inheritdoc/>
		protected override void PreUpdateGeometry( GraphicsManager gfx, ParticleSystemState state, object geometry )
		{
			// Get the number of particles we need to support
			int particleCount = state.ParticleCount;

			// Get the geometry pointers
			var geo = (GeoArrays)geometry;

			// Update our geometry arrays to meet the needs of the
			// particle system. The center quads are always dynamic
			// and the offset quads never change and are always
			// static. The others are dynamic depending on whether
			// the particle effect is requesting a specific feature
			// or not.

			UpdateGraphicsArray( gfx, ref geo.CenterQuads, particleCount, true, default( CenterQuad ) );
			UpdateGraphicsArray( gfx, ref geo.ScaleQuads, particleCount, ScaleIn.HasValue, new ScaleQuad( 1f ) );
			UpdateGraphicsArray( gfx, ref geo.RotQuads, particleCount, RotationIn.HasValue, new RotQuad( 0f ) );
			UpdateGraphicsArray( gfx, ref geo.ColorQuads, particleCount, ColorIn.HasValue, new ColorQuad( Color.White ) );
			UpdateGraphicsArray( gfx, ref geo.UvQuads, particleCount, UvRectIn.HasValue, new UvQuad( Quad.DefaultUVRect ) );
			UpdateGraphicsArray( gfx, ref geo.OffsetQuads, particleCount, false, OffsetQuad.Instance );
		}

		/// <inheritdoc/>
		protected override void DrawGeometry( GraphicsManager gfx, ParticleSystemState state, object geometry, int count )
		{
			// Validate we have a shader
			if ( gfx.Shader == null ) gfx.Shader = DefaultParticleShader;

			// Update the base size shader constant
			gfx.SetVector2D( BuiltinShaderConstantIDs.BaseSize, BaseSize );

			// Get the geometry pointers
			var geo = ( GeoArrays )geometry;

			// Draw the request
			gfx.DrawInterleaved(
				geo.CenterQuads,
				geo.ScaleQuads,
				geo.RotQuads,
				geo.ColorQuads,
				geo.UvQuads,
				geo.OffsetQuads,
				0,
				count
				);
		}

		/// <inheritdoc/>
		protected override unsafe Rect CalculateBoundingRect( ParticleSystemState state, int startIndex, int count )
		{
			// Get the base pointers we are going to need
			Vector2D* locs = (Vector2D*)state.GetParticleData( LocationIn, ParticleDataType.Vector2D ) + startIndex;

			// Create the rectangle that encompases all particles within the list as it is
			// known right now. This list is guaranteed to have at least one item in it. So
			// we can compute the initial rectangle position based on the first item.
			Rect bounds = new Rect( locs[0], Vector2D.Zero );

			// Loop over the other items in the list and resize the bounding rect.
			// This starts on the *second* item in the list!
			for ( int i = 1; i < count; i++ )
			{
				// Get the location
				Vector2D loc = locs[i];

				// Check x coordinate
				if ( bounds.Left > loc.X ) bounds.Left = loc.X;
				if ( bounds.Right < loc.X ) bounds.Right = loc.X;

				// Check y coordinate
				if ( bounds.Top > loc.Y ) bounds.Top = loc.Y;
				if ( bounds.Bottom < loc.Y ) bounds.Bottom = loc.Y;
			}

			// Determine the maximum scaling involved
			float maxScale;
			if ( ScaleIn.HasValue )
			{
				float* scales = (float*)state.GetParticleData( ScaleIn.Value, ParticleDataType.Float ) + startIndex;

				// Determine the scale. We can't just look at the start and end scales,
				// because the scale of any particle in between might be larger.
				maxScale = 0f;
				for ( int i = 0; i < count; i++ )
					maxScale = Mathx.Max( maxScale, scales[i] );
			}
			else
				maxScale = 1f;

			// So the size is the maximum dimension times 0.75, phew!
			float sz = Mathx.Max( BaseSize.X, BaseSize.Y ) * 0.75f * maxScale;

			// Inflate the rectangle and return it
			return bounds.Inflate( sz, sz );
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Updates the specified graphics array to preferably have the number
		/// of elements specified by <paramref name="requiredSize"/>.
		/// </summary>
		/// <typeparam name="T">
		/// Specifies the element type of the graphics array.
		/// </typeparam>
		/// <param name="gfx">
		/// Specifies the <see cref="GraphicsManager"/> to use for allocating
		/// and resizing graphics arrays.
		/// </param>
		/// <param name="ga">
		/// Specifies the existing <see cref="GraphicsArray{T}"/> to update
		/// arrays if it is deemed necessary. If this graphics array is null
		/// then a new graphics array will be allocated that satisfies the
		/// other parameter requirements.
		/// </param>
		/// <param name="requiredSize">
		/// Specifies the required size of the array. At a minimum this
		/// function will enforce that the graphics size is at least 32
		/// elements long.
		/// </param>
		/// <param name="dynamicDiscard">
		/// Specifies if the underlying array is going to be a 
		/// <see cref="PerformanceMode.DynamicStreaming"/> array
		/// that gets constantly written to.
		/// </param>
		/// <param name="initWith">
		/// When the array is a static array this parameter is used to define
		/// what the initial values of the array are (defaults to 0, but 0
		/// isn't always a sensible default). If the array is being allocated
		/// as a result of changes in this call then this parameter is used
		/// to initialize what is essentially new array space. If the array
		/// size isn't changing, but the array is being re-allocated from
		/// scratch then this parameter will define how entire initialized.
		/// <para/>
		/// This parameter has no meaningful effect for dynamic particle
		/// arrays that use discard hints.
		/// </param>
		/// <param name="forceReInit">
		/// If true, will force the values in the array to be reinitialized
		/// (with the value <paramref name="initWith"/>).
		/// </param>
		private static void UpdateGraphicsArray<T>(
			GraphicsManager gfx,
			ref GraphicsArray<T> ga,
			int requiredSize,
			bool dynamicDiscard,
			T initWith,
			bool forceReInit = false ) where T : unmanaged, ICustomPrimitive
		{
			// Always allocate at least 32 items, also in the case where the
			// required size is 0. We don't want a zero size graphics array and
			// a zero size is meaningless in this context
			requiredSize = Mathx.Max( requiredSize, 32 );

			// If the array doesn't exist we need to allocate it
			// if the performance mode doesn't match we need to
			// reallocate it
			if ( ga == null || dynamicDiscard !=
				( ga.PerformanceMode == PerformanceMode.DynamicStreaming ) )
			{
				// Dispose of the array if it does exist (this must be
				// a performance mode change since the array can't be
				// null at this point if the mode are different. It could
				// be null if the array was just never allocated)
				ga?.Dispose();

				// If we are dynamic streaming we allocate behind the
				// scenes (since its a "no init" array)
				if ( dynamicDiscard )
				{
					ga = gfx.CreateGraphicsArray<T>( requiredSize, PerformanceMode.DynamicStreaming );
				}

				// Static means we need to initialize it
				else
				{
					ga = gfx.CreateGraphicsArray<T>( requiredSize, PerformanceMode.Static );
					for ( int i = 0; i < requiredSize; i++ ) ga[i] = initWith;
				}

				// Done!
				return;
			}

			// If the existing size of the array is inadequate we need to resize
			// it. This will preserve the existing data for static arrays
			if ( ga.Size < requiredSize )
			{
				//
				// In the dynamic mode we just call resize with no preservation, because
				// the data is "volatile" and should be overwritten pretty much each frame.
				//

				// If we are in a dynamic situation resize in such a way the array grows
				// fast in tandom with the number of particles being handled
				if ( dynamicDiscard )
				{
					const int GrowthFactor = 2; // is twice as fast as normal growth
					ga.Resize( requiredSize * GrowthFactor, keepData: false );
				}
				else
				{
					// Grow the array, giving an opportunity for the original
					// array size to be captured
					int initIndex = ga.Size;
					ga.Resize( requiredSize, keepData: true );

					// We need to initialize new elements at the end of the array
					// only if we *aren't* forcing an array wide re-init. If we
					// don't initialize the new size we'll get garbage in the
					// newly allocated region
					for ( int i = forceReInit ? 0 : initIndex; i < requiredSize; i++ ) ga[i] = initWith;
				}

				// Done!
				return;
			}

			// If the caller wants a re-initialization as per above, do that
			// right now
			if ( forceReInit )
				for ( int i = 0; i < requiredSize; i++ )
					ga[i] = initWith;
		}

		#endregion

		#region Static Constructor

		static StandardParticleQuadRenderer()
		{
			// Create the shader that is used when none is set
			DefaultParticleShader = App.Graphics.Shaders.Create( Resources.DefaultParticleShader, "vert", "pix" );
		}

		#endregion

		#region Private Structures

		[StructLayout( LayoutKind.Sequential )]
		private partial struct ScaleQuad
		{
			#region Public Fields

			public ParticleScaleVertex V1, V2, V3, V4;

			#endregion

			#region Constructor

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public ScaleQuad( float scale )
			{
				// Update all four points
				V1.Scale = scale;
				V2.Scale = scale;
				V3.Scale = scale;
				V4.Scale = scale;
			}

			#endregion
		}

		[StructLayout( LayoutKind.Sequential )]
		private partial struct RotQuad
		{
			#region Public Fields

			public ParticleRotVertex V1, V2, V3, V4;

			#endregion

			#region Constructor

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public RotQuad( float rot )
			{
				// Update all four points
				V1.Rotation = rot;
				V2.Rotation = rot;
				V3.Rotation = rot;
				V4.Rotation = rot;
			}

			#endregion
		}

		[StructLayout( LayoutKind.Sequential )]
		private partial struct ColorQuad
		{
			#region Public Fields

			public ParticleColorVertex V1, V2, V3, V4;

			#endregion

			#region Constructor

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public ColorQuad( Color color )
			{
				// Update all four points
				V1.Color = color;
				V2.Color = color;
				V3.Color = color;
				V4.Color = color;
			}

			#endregion
		}

		[StructLayout( LayoutKind.Sequential )]
		private partial struct UvQuad
		{
			#region Public Fields

			public ParticleUvVertex V1, V2, V3, V4;

			#endregion

			#region Constructor

			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			public UvQuad( Rect uvRect )
			{
				// Define all four points
				float u0 = uvRect.Left;
				float v0 = uvRect.Top;
				float u1 = uvRect.Right;
				float v1 = uvRect.Bottom;
				V1.TextureUV.X = u0;
				V1.TextureUV.Y = v0;
				V2.TextureUV.X = u1;
				V2.TextureUV.Y = v0;
				V3.TextureUV.X = u0;
				V3.TextureUV.Y = v1;
				V4.TextureUV.X = u1;
				V4.TextureUV.Y = v1;
			}

			#endregion
		}

		[StructLayout( LayoutKind.Sequential )]
		private partial struct OffsetQuad
		{
			#region Static Members

			public readonly static OffsetQuad Instance;

			#endregion

			#region Constructor

			public OffsetQuad( Vector2D v1Offset, Vector2D v2Offset, Vector2D v3Offset, Vector2D v4offset )
			{
				// Define all four points
				V1.Offset = v1Offset;
				V2.Offset = v2Offset;
				V3.Offset = v3Offset;
				V4.Offset = v4offset;
			}

			static OffsetQuad()
			{
				const float MINVAL = -0.5f;
				const float MAXVAL = -MINVAL;

				// Initialize it
				Instance = new OffsetQuad(
					v1Offset: new Vector2D( MINVAL, MINVAL ),
					v2Offset: new Vector2D( MAXVAL, MINVAL ),
					v3Offset: new Vector2D( MINVAL, MAXVAL ),
					v4offset: new Vector2D( MAXVAL, MAXVAL )
					);
			}

			#endregion
		}

		private class GeoArrays : IDisposable
		{
			#region Public Fields

			public GraphicsArray<CenterQuad> CenterQuads;
			public GraphicsArray<ScaleQuad> ScaleQuads;
			public GraphicsArray<RotQuad> RotQuads;
			public GraphicsArray<ColorQuad> ColorQuads;
			public GraphicsArray<UvQuad> UvQuads;
			public GraphicsArray<OffsetQuad> OffsetQuads;

			#endregion

			#region IDisposable

			public void Dispose()
			{
				// Dispose of each graphic array if its set
				CenterQuads?.Dispose();
				ScaleQuads?.Dispose();
				RotQuads?.Dispose();
				ColorQuads?.Dispose();
				UvQuads?.Dispose();
				OffsetQuads?.Dispose();
			}

			#endregion
		}

		#endregion
	}
}
