using System;
using Halfling.Collections;
using Halfling.ObjectText;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Serialization.ObjectText;

namespace Halfling.Graphics {
	/// <summary>
	/// Contains references to shaders, textures, and color information.
	/// </summary>
	[ReflectiveSerializable( Explicit = true )]
	[ReflectivePortableHashable]
	public class Material : IMaterial, IEquatable<Material>, IObjectTextSerializable {
		/// <summary>
		/// Gets the shader that renders the texture.
		/// </summary>
		[PortableHash]
		[Serial( Optional = true )]
		public Shader Shader { get; set; }

		/// <summary>
		/// Gets the optional table of parameters for the <see cref="Shader"/>.
		/// This data should be treated as immutable.
		/// </summary>
		[PortableHash]
		[Serial( Optional = true )]
		public ShaderConstantCollection ShaderConstants { get; set; }

		/// <summary>
		/// Gets the optional texture of the shape.
		/// </summary>
		[PortableHash]
		[Serial( Optional = true )]
		public Texture Texture { get; set; }

		/// <summary>
		/// A constant color to multiply to the fragment color.
		/// </summary>
		[PortableHash]
		[Serial( Optional = true )]
		public Color Color { get; set; }

		/// <summary>
		/// Gets the blending mode used when applying this material.
		/// </summary>
		[PortableHash]
		[Serial( Optional = true )]
		public TargetBlendMode TargetBlendMode { get; set; }

		/// <summary>
		/// Creates a new instance of the <see cref="Material"/> class.
		/// </summary>
		public Material() { }

		/// <summary>
		/// Creates a new instance of the <see cref="Material"/> class with the specified parameters.
		/// </summary>
		public Material( Texture texture ) {
			Texture = texture;
			Color   = Color.White;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="Material"/> class with the specified parameters.
		/// </summary>
		public Material( Texture texture, Color color ) {
			Texture = texture;
			Color   = color;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="Material"/> class with the specified parameters.
		/// </summary>
		/// <param name="shader">The shader that renders the texture.</param>
		/// <param name="shaderConstants">Optional table of parameters for the <paramref name="shader"/>. This instance
		/// will take ownership of this memory, so make sure nothing else is touching its contents after this is called.</param>
		public Material( Shader shader, ShaderConstantCollection shaderConstants = null ) {
			Shader         = shader;
			ShaderConstants = shaderConstants;
			Color          = Color.White;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="Material"/> class with the specified parameters.
		/// </summary>
		/// <param name="shader">The shader that renders the texture.</param>
		/// <param name="texture">The texture to use, or <see langword="null"/> to not use a texture.</param>
		/// <param name="shaderConstants">Optional table of parameters for the <paramref name="shader"/>. This instance
		/// will take ownership of this memory, so make sure nothing else is touching its contents after this is called.</param>
		public Material( Shader shader, Texture texture, ShaderConstantCollection shaderConstants = null ) {
			Shader         = shader;
			ShaderConstants = shaderConstants;
			Texture        = texture;
			Color          = Color.White;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="Material"/> class with the specified parameters.
		/// </summary>
		/// <param name="shader">The shader that renders the texture.</param>
		/// <param name="texture">The texture to use, or <see langword="null"/> to not use a texture.</param>
		/// <param name="color">The color of the shape.</param>
		/// <param name="shaderConstants">Optional table of parameters for the <paramref name="shader"/>. This instance
		/// will take ownership of this memory, so make sure nothing else is touching its contents after this is called.</param>
		public Material( Shader shader, Texture texture, Color color, ShaderConstantCollection shaderConstants = null ) {
			Shader         = shader;
			ShaderConstants = shaderConstants;
			Texture        = texture;
			Color          = color;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="Material"/> class by copying the properties of the specified <see cref="IMaterial"/>.
		/// </summary>
		public Material( IMaterial material ) {
			if( material == null ) throw new ArgumentNullException( "material" );

			Shader = material.Shader;
            if( material.ShaderConstants != null && material.ShaderConstants.Count > 0 )
    			ShaderConstants = new ShaderConstantCollection( material.ShaderConstants );
            Texture = material.Texture;
			Color = material.Color;
			TargetBlendMode = material.TargetBlendMode;
		}

		/// <summary>
		/// Reads data from an object notation.
		/// </summary>
		public Material( ObjectTextSerializer s, INode node, ProgressTracker pt ) {
			var group = node as Group;
			if( group == null )
				throw new DeserializeException( $"Unable to read {nameof( Material )} from non-{nameof( Group )} node at path '{node.FullPath}'." );

			pt?.PushSlice( 1, 2.1f );

			pt?.PushSlice( 1, 1, nameof( Shader ) );
			
			if( group.Contains( nameof( Shader ) ) ) {
				Shader = s.Read<Shader>( group[nameof( Shader )], progressTracker: pt );
				foreach( var c in Shader.Constants ) {
					if( group.Contains( c.Name ) ) {
						var obj = s.Read( group[c.Name], c.SystemType );
	                    if( ShaderConstants == null )
    	                    ShaderConstants = new ShaderConstantCollection();
						ShaderConstants.Add( c.ID, c.Type, obj );
					}
				}
			}

			pt?.PopSlice();
			pt?.PushSlice( 1, 1, nameof( Texture ) );

			if( group.Contains( nameof( Texture ) ) )
				Texture = s.Read<Texture>( group[nameof( Texture )], progressTracker: pt );
			else
				Texture = null;

			pt?.PopSlice();

			if( group.Contains( nameof( TargetBlendMode ) ) )
				TargetBlendMode = s.Read<TargetBlendMode>( group[nameof( TargetBlendMode )] );
			else
				TargetBlendMode = TargetBlendMode.AlphaBlend;

			if( group.Contains( nameof( Color ) ) )
				Color = s.Read<Color>( group[nameof( Color )] );
			else
				Color = GetDefaultColor( group );

			pt?.PopSlice();
		}

		/// <summary>
		/// Compares this instance with the specified object and returns if they are equal.
		/// </summary>
		public override bool Equals( object obj ) {
			var m = obj as Material;
			return m != null && Equals( m );
		}

		/// <summary>
		/// Compares this instance with the specified material and returns if they are equal.
		/// </summary>
		public bool Equals( Material m ) {
			if( m == null )
				return false;
			if( Shader != m.Shader || Texture != m.Texture || Color != m.Color || TargetBlendMode != m.TargetBlendMode )
				return false;

            int tc = ShaderConstants?.Count ?? 0, oc = m.ShaderConstants?.Count ?? 0;

            if( tc != oc )
                return false;
            if( tc > 0 )
				foreach( var c in ShaderConstants )
					if( !m.ShaderConstants.Contains( c ) )
						return false;

			return true;
		}

		/// <summary>
		/// Gets a hash code for this instance.
		/// </summary>
		public override int GetHashCode() {
			unchecked {
				int hash = 17;
				hash = hash * 23 + ( Shader?.GetHashCode() ?? 0 );
				hash = hash * 23 + ( Texture?.GetHashCode() ?? 0 );
				hash = hash * 23 + Color.GetHashCode();
				hash = hash * 23 + TargetBlendMode.GetHashCode();
				if( ShaderConstants != null )
	                foreach( var c in ShaderConstants ) {
						hash = hash * 23 + c.Key.GetHashCode();
						hash = hash * 23 + c.Value.GetHashCode();
					}

				return hash;
			}
		}

		/// <summary>
		/// Writes the properties of this instance to an object notation.
		/// </summary>
		public virtual void WriteTo( ObjectTextSerializer s, INode node, ProgressTracker progressTracker ) {
			var g = node as Group;
			if( g == null )
				g = Group.Replace( node );

			if( Shader != null ) {
				s.Write( g, nameof( Shader ), Shader );
				if( ShaderConstants != null )
		            foreach( var c in ShaderConstants )
						if( Shader.DefinesConstant( c.Key.Item1, c.Key.Item2 ) )
							s.Write( g, c.Key.Item1.GetConstantName( c.Key.Item2 ), c.Value );
			} else if( g.Contains( nameof( Shader ) ) )
				g[nameof( Shader )].Parent.LocalChildren.Remove( g[nameof( Shader )] );
			if( Texture != null || g.Contains( nameof( Texture ) ) )
				s.Write( g, nameof( Texture ), Texture );
			if( TargetBlendMode != default( TargetBlendMode ) || g.Contains( nameof( TargetBlendMode ) ) )
				s.Write( g, nameof( TargetBlendMode ), TargetBlendMode );
			if( Color != GetDefaultColor( g ) || g.Contains( nameof( Color ) ) )
				s.Write( g, nameof( Color ), Color );
		}

		internal static Color GetDefaultColor( Group group ) => group.Count == 0 ? Graphics.Color.Zero : Graphics.Color.White;


		/// <summary>
		/// Compares two materials for equality.
		/// </summary>
		public static bool operator ==( Material m1, Material m2 ) => Equals( m1, m2 );

		/// <summary>
		/// Compares two materials for inequality.
		/// </summary>
		public static bool operator !=( Material m1, Material m2 ) => !Equals( m1, m2 );
	}
}
