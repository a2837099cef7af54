/*
 * Keeps the render state used for drawing and a CPU-side shadow copy of every shader constant
 * value, then tells the backend about changes through the OnStateChanged and
 * OnCurrent...ConstantChanged hooks. State setters compare the new value with the stored one and
 * report only real changes. Constant values live in one ConstantList per value type, indexed by
 * ShaderConstantID, so a value set once is kept across shader switches and pushed again by
 * RefreshShaderConstants whenever a shader that declares it becomes current. Transform, clipper
 * and render target can be saved on stacks and restored through shared popper objects. A backend
 * subclass must call InitDefaultShader so that a fallback shader exists.
 */
using Halfling.Geometry;
using Halfling.Windows;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Halfling.Graphics
{
	/// <summary>
	/// Provides the interface to Halfling's low-level graphics operations. You generally don't need to use this directly,
	/// since 2D rendering is encapsulated by the Sprite type.
	/// </summary>
	public abstract partial class GraphicsManager : IDisposable
	{
		/// <summary>
		/// Binds the manager to the given window. Call InitDefaultShader from the backend-specific implementation
		/// to load the default shader.
		/// </summary>
		protected GraphicsManager( Window win )
		{
			// Each stack holds saved values for the matching Push/Pop pair, and each ConstantList
			// is the shadow store for one shader constant type.
			_transformStack = new Stack<Matrix>();
			_clipperStack = new Stack<IntRect?>();
			_rtStack = new Stack<RenderTarget>();
			_boolConstants = new ConstantList<bool>();
			_intConstants = new ConstantList<int>();
			_floatConstants = new ConstantList<float>();
			_float2Constants = new ConstantList<Vector2D>();
			_float3Constants = new ConstantList<Vector3D>();
			_float4Constants = new ConstantList<Vector4D>();
			_float4x4Constants = new ConstantList<Matrix>();
			_sampler2DConstants = new ConstantList<Texture>();
			// These assign the backing fields directly instead of the properties, so the
			// constructor makes no OnStateChanged calls.
			p_targetBlendMode = Halfling.Graphics.TargetBlendMode.AlphaBlend;
			p_depthBufferMode = Halfling.Graphics.DepthBufferMode.Disabled;
			p_stencilBufferMode = Halfling.Graphics.StencilBufferMode.Disabled;
			Window = win;
			// Only one popper of each kind is ever created. Every Push call returns that same
			// instance, and each Dispose on it pops exactly one level.
			_transformPopper = new TransformPopper( this );
			_clipperPopper = new ClipperPopper( this );
			_rtPopper = new RenderTargetPopper( this );
		}


		#region BEGIN Shader constant management Region

		partial class ConstantList<T>
		{
			/// <summary>
			/// Indexed by the numeric value of the ID. Reading an ID past the end of the array
			/// returns default(T), so a constant that was never set reads as false, 0, a zero
			/// vector or a null texture instead of throwing.
			/// </summary>
			public T this[ ShaderConstantID id ]
			{
				[MethodImpl( MethodImplOptions.AggressiveInlining )]
				get
				{
					uint u = (uint)id;
					if( u < _array.Length )
						return _array[u];
					else
						return default(T);
				}
				[MethodImpl( MethodImplOptions.AggressiveInlining )]
				set
				{
					uint u = (uint)id;
					// Writing past the end grows the array first. Existing values are kept, and
					// the new slots hold default(T).
					if( u >= _array.Length )
						EnlargeToFit( u + 1 );
					_array[u] = value;
				}
			}
			void EnlargeToFit( uint neededSize )
			{
				// Example: writing ID 150 into the initial 100-slot array asks for 151 slots,
				// which becomes a new array of 302.
				neededSize *= 2;	// Be a little overzealous, after a while it won't matter

				T[] narr = new T[neededSize];
				_array.CopyTo( narr, 0 );
				_array = narr;
			}

			public ConstantList()
			{
				// Starting capacity of 100 slots. Higher IDs trigger EnlargeToFit on their first
				// write.
				_array = new T[ 100 ];
			}
		}

		#endregion

		#region BEGIN Properties Region

		public IntVector2D CurrentRenderSize
		{
			// Without a render target, drawing goes to the window, so the window size is used.
			get { return RenderTarget?.ActualSize ?? Window.Size; }
		}

		public IntVector2D CurrentViewportSize
		{
			// A null Viewport means the whole current render area.
			get { return Viewport?.Size ?? CurrentRenderSize; }
		}

		public Shader Shader
		{
			get { return p_shader; }
			set
			{
				// Nothing happens if the same shader is assigned again. _nonNullShader falls back
				// to DefaultShader for null, so constant lookups and refreshes always have a
				// shader to work with once DefaultShader is set.
				if( p_shader != value )
				{
					p_shader = value;
					_nonNullShader = value ?? DefaultShader;
					OnStateChanged( RenderStateProperty.Shader );

					// Shader will reload constants from the cpu shadows as needed
					if( !_suppressConstantRefreshing )
						RefreshShaderConstants();
				}
			}
		}

		// NOTE Important shader constants are duplicated as properties here.
		public Texture Texture
		{
			// Texture, Color and Transform are ordinary builtin shader constants. These properties
			// go through the same shadow store, change check and backend notification as any other
			// constant.
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get { return GetTexture( BuiltinShaderConstantIDs.Texture ); }
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			set { SetTexture( BuiltinShaderConstantIDs.Texture, value ); }
		}

		public Color Color
		{
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get { return (Color)GetFloat4( BuiltinShaderConstantIDs.Color ); }
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			set { SetFloat4( BuiltinShaderConstantIDs.Color, (Vector4D)value ); }
		}

		public unsafe Matrix Transform
		{
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			get { return GetMatrix( BuiltinShaderConstantIDs.Transform ); }
			[MethodImpl( MethodImplOptions.AggressiveInlining )]
			set { SetMatrix( BuiltinShaderConstantIDs.Transform, &value ); }
		}

		/// <summary>
		/// Returns the transform that the next PopTransform would restore, or identity when nothing
		/// has been pushed.
		/// </summary>
		public Matrix BaseTransform
		{
			get
			{
				if( _transformStack.Count > 0 )
					return _transformStack.Peek();
				else
					return Matrix.Identity;
			}
		}

		/// <summary>
		/// Nullable comparison: two nulls count as equal and make no state change, and a
		/// null-to-rectangle switch does count as a change.
		/// </summary>
		public IntRect? Viewport
		{
			get { return p_viewport; }
			set
			{
				if( p_viewport != value )
				{
					p_viewport = value;
					OnStateChanged( RenderStateProperty.Viewport );
				}
			}
		}

		/// <summary>
		/// A null clipper means no clipping. GetCurrentViewRect treats it as the full render area.
		/// </summary>
		public IntRect? Clipper
		{
			get { return p_clipper; }
			set
			{
				if( p_clipper != value )
				{
					p_clipper = value;
					OnStateChanged( RenderStateProperty.Clipper );
				}
			}
		}

		/// <summary>
		/// Returns null both when the stack is empty and when the saved clipper itself was null.
		/// </summary>
		public IntRect? BaseClipper
		{
			get
			{
				if( _clipperStack.Count > 0 )
					return _clipperStack.Peek();
				else
					return null;
			}
		}

		/// <summary>
		/// A null render target means drawing to the window. CurrentRenderSize then uses the window
		/// size.
		/// </summary>
		public RenderTarget RenderTarget
		{
			get { return p_renderTarget; }
			set
			{
				if( p_renderTarget != value )
				{
					p_renderTarget = value;
					OnStateChanged( RenderStateProperty.RenderTarget );
				}
			}
		}

		/// <summary>
		/// Returns the render target the next PopRenderTarget would restore, or null when nothing
		/// has been pushed.
		/// </summary>
		public RenderTarget BaseRenderTarget
		{
			get
			{
				if( _rtStack.Count > 0 )
					return _rtStack.Peek();
				else
					return null;
			}
		}

		/// <summary>
		/// The blend, depth and stencil modes follow the same change-check-then-notify pattern as
		/// Viewport.
		/// </summary>
		public TargetBlendMode TargetBlendMode
		{
			get { return p_targetBlendMode; }
			set
			{
				if( p_targetBlendMode != value )
				{
					p_targetBlendMode = value;
					OnStateChanged( RenderStateProperty.TargetBlendMode );
				}
			}
		}

		public DepthBufferMode DepthBufferMode
		{
			get { return p_depthBufferMode; }
			set
			{
				if( p_depthBufferMode != value )
				{
					p_depthBufferMode = value;
					OnStateChanged( RenderStateProperty.DepthBufferMode );
				}
			}
		}

		public StencilBufferMode StencilBufferMode
		{
			get { return p_stencilBufferMode; }
			set
			{
				if( p_stencilBufferMode != value )
				{
					p_stencilBufferMode = value;
					OnStateChanged( RenderStateProperty.StencilBufferMode );
				}
			}
		}

		#endregion

		#region BEGIN Initialization Region

		/// <summary>
		/// DefaultShader must be assigned before Shader, because the Shader setter uses it as the
		/// fallback for _nonNullShader. Setting Shader then refreshes that shader's constants
		/// before the builtin texture, color and transform defaults are written.
		/// </summary>
		protected void InitDefaultShader()
		{
			// Builds the fallback shader from embedded resource source, passing "vert" and "pix"
			// to Shaders.Create.
			DefaultShader = Shaders.Create( HalflingCore.Properties.Resources.DefaultShader, "vert", "pix" );
			Shader = DefaultShader;
			Texture = null;
			// These go through the constant setters, so the backend is notified only for values
			// that differ from what the shadow store already holds.
			Color = Halfling.Graphics.Color.White;
			Transform = Matrix.Identity;
		}

		#endregion

		#region BEGIN Cleanup Region

		/// <summary>
		/// Releases all resources allocated by this graphics implementation. It is good practice to use the 'using'
		/// keyword with this instance to destroy it at the end of a scope.
		/// </summary>
		public void Dispose()
		{
			// The base Dispose(bool) does nothing. Backends override it to release their
			// resources.
			Dispose( true );
		}

		/// <summary>
		/// Releases all resources allocated by this graphics implementation. Called by Dispose().
		/// </summary>
		protected virtual void Dispose( bool disposing )
		{ }

		#endregion

		#region BEGIN Immediate drawing Region

		/// <summary>
		/// Immediately draws the whole given array using the current render state.
		/// </summary>
		public void Draw<T>( GraphicsArray<T> array ) where T : struct, ICustomPrimitive
		{
			// Delegates to the range overload, covering elements 0 to Size.
			if( array == null )
				throw new ArgumentNullException( "array" );
			Draw( array, 0, array.Size );
		}

		/// <summary>
		/// Renders an visual object.
		/// </summary>
		public void Draw( IRenderable obj )
		{
			if( obj == null )
				throw new ArgumentNullException( "obj" );
			// Rendering is delegated to the object itself, which calls back into this manager.
			obj.Draw( this );
		}

		#endregion

		#region BEGIN Drawing and Rendering Operations Region

		/// <summary>
		/// Clears the entire render target with the black color.
		/// </summary>
		public void Clear()
		{
			// Uses the full Clear overload, passing 1f and 0 as its last two arguments.
			Clear( Color.Black, 1f, 0 );
		}

		#endregion

		#region BEGIN Render State Methods Region

		/// <summary>
		/// Pushes a context that saves the current render transform. When the returned Popper object is disposed, the
		/// saved transform will be restored.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public TransformPopper PushTransform()
		{
			// Saves the current transform without changing it. Each push must be matched by
			// exactly one PopTransform or Dispose of the returned popper. Popping an empty Stack
			// throws InvalidOperationException.
			_transformStack.Push( Transform );
			return _transformPopper;
		}

		/// <summary>
		/// Pushes a context that saves the current render transform and assigns a new one. When the returned Popper
		/// object is disposed, the saved transform will be restored.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public TransformPopper PushTransform( Matrix newTransform )
		{
			_transformStack.Push( Transform );
			// Assigning through the Transform property updates the shadow constant and notifies
			// the backend if the value changed.
			Transform = newTransform;
			return _transformPopper;
		}

		/// <summary>
		/// Pushes a context that saves the current render transform and assigns a new one by combining the given matrix
		/// with the current transform ( equivalent to matrix multiplication ). When the returned Popper object is
		/// disposed, the saved transform will be restored.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public TransformPopper PushTransformMultiply( Matrix multiplyWith )
		{
			_transformStack.Push( Transform );
			// The current transform is the left operand and the given matrix the right one, so the
			// order of nested PushTransformMultiply calls changes the result.
			Transform *= multiplyWith;
			return _transformPopper;
		}

		/// <summary>
		/// Pops the transform saved by PushTransform() and restores it as the current render transform.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void PopTransform()
		{
			// Restoring goes through the property, so the backend is notified only when the
			// restored matrix differs from the current one.
			Transform = _transformStack.Pop();
		}

		/// <summary>
		/// Pushes a context that saves the current clipping rectangle. When the returned Popper object is disposed,
		/// the saved clipping rectangle will be restored.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public ClipperPopper PushClipper()
		{
			// Saves the current clipper, null included, so a later pop can restore "no clipping".
			_clipperStack.Push( Clipper );
			return _clipperPopper;
		}

		/// <summary>
		/// Pushes a context that saves the current clipping rectangle and assigns a new one. When the returned Popper
		/// object is disposed, the saved clipping rectangle will be restored.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public ClipperPopper PushClipper( IntRect? newClipper )
		{
			_clipperStack.Push( Clipper );
			Clipper = newClipper;
			return _clipperPopper;
		}

		/// <summary>
		/// Pushes a context that saves the current clipping rectangle and assigns a new one that is the insection
		/// of the old and that of the given new one. When the returned Popper object is disposed, the saved clipping
		/// rectangle will be restored.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public ClipperPopper PushClipperIntersect( IntRect intersectWith )
		{
			// The old clipper is saved before the current one is replaced.
			_clipperStack.Push( Clipper );
			if( Clipper.HasValue )
			{
				// When the rectangles do not overlap, FindIntersection yields null. IntRect.Zero
				// is used instead, because null would mean no clipping at all rather than an empty
				// clip area.
				IntRect clip = Clipper.Value.FindIntersection( intersectWith ) ?? IntRect.Zero;
				Clipper = clip;
			}
			else
				Clipper = intersectWith;
			return _clipperPopper;
		}

		/// <summary>
		/// Pops the clip rect saved by PushClipper() and restores it as the current clip rect.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void PopClipper()
		{
			// Same pairing rule as PopTransform: each pop consumes one saved clipper.
			Clipper = _clipperStack.Pop();
		}

		/// <summary>
		/// Pushes a context that saves the current render target. When the returned Popper object is disposed, the
		/// saved render target will be restored.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public RenderTargetPopper PushRenderTarget()
		{
			// Saves the current render target, null (the window) included.
			_rtStack.Push( RenderTarget );
			return _rtPopper;
		}

		/// <summary>
		/// Pushes a context that saves the current render target and assigns a new one. When the returned Popper object
		/// is disposed, the saved render target will be restored.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public RenderTargetPopper PushRenderTarget( RenderTarget newRenderTarget )
		{
			_rtStack.Push( RenderTarget );
			RenderTarget = newRenderTarget;
			return _rtPopper;
		}

		/// <summary>
		/// Pops the render target saved by PushRenderTarget() and restores it as the current render target.
		/// </summary>
		[MethodImpl( MethodImplOptions.AggressiveInlining )]
		public void PopRenderTarget()
		{
			// Setting through the property raises OnStateChanged only when the restored target
			// differs.
			RenderTarget = _rtStack.Pop();
		}

		#endregion

		#region BEGIN Shader constants Region

		/// <summary>
		/// Applies every value in the collection, type by type. The Count checks skip enumeration
		/// for empty groups.
		/// </summary>
		public void SetConstants( ShaderConstantCollection constants )
		{
			if( constants == null )
				throw new ArgumentNullException( "constants" );

			// While suppressed, which happens inside SetToMaterial when the shader is switching,
			// values are written straight into the shadow stores with no change check or
			// notification. The RefreshShaderConstants call that follows pushes them all at once.
			if( _suppressConstantRefreshing )
			{
				// Fast copy
				if( constants.BoolConstants.Count > 0 )
				{
					foreach( var kv in constants.BoolConstants.FastEnumerable )
						_boolConstants[ kv.Key ] = kv.Value;
				}

				if( constants.IntConstants.Count > 0 )
				{
					foreach( var kv in constants.IntConstants.FastEnumerable )
						_intConstants[ kv.Key ] = kv.Value;
				}

				if( constants.FloatConstants.Count > 0 )
				{
					foreach( var kv in constants.FloatConstants.FastEnumerable )
						_floatConstants[ kv.Key ] = kv.Value;
				}

				if( constants.Float2Constants.Count > 0 )
				{
					foreach( var kv in constants.Float2Constants.FastEnumerable )
						_float2Constants[ kv.Key ] = kv.Value;
				}

				if( constants.Float3Constants.Count > 0 )
				{
					foreach( var kv in constants.Float3Constants.FastEnumerable )
						_float3Constants[ kv.Key ] = kv.Value;
				}

				if( constants.Float4Constants.Count > 0 )
				{
					foreach( var kv in constants.Float4Constants.FastEnumerable )
						_float4Constants[ kv.Key ] = kv.Value;
				}

				if( constants.MatrixConstants.Count > 0 )
				{
					foreach( var kv in constants.MatrixConstants.FastEnumerable )
						_float4x4Constants[ kv.Key ] = kv.Value;
				}

				if( constants.TextureConstants.Count > 0 )
				{
					foreach( var kv in constants.TextureConstants.FastEnumerable )
						_sampler2DConstants[ kv.Key ] = kv.Value;
				}
			}
			else
			{
				// Normal path: each typed setter compares with the shadow and notifies only for
				// changed values that the current shader declares.
				if( constants.BoolConstants.Count > 0 )
				{
					foreach( var kv in constants.BoolConstants.FastEnumerable )
						SetBool( kv.Key, kv.Value );
				}

				if( constants.IntConstants.Count > 0 )
				{
					foreach( var kv in constants.IntConstants.FastEnumerable )
						SetInt( kv.Key, kv.Value );
				}

				if( constants.FloatConstants.Count > 0 )
				{
					foreach( var kv in constants.FloatConstants.FastEnumerable )
						SetFloat( kv.Key, kv.Value );
				}

				if( constants.Float2Constants.Count > 0 )
				{
					foreach( var kv in constants.Float2Constants.FastEnumerable )
						SetFloat2( kv.Key, kv.Value );
				}

				if( constants.Float3Constants.Count > 0 )
				{
					foreach( var kv in constants.Float3Constants.FastEnumerable )
						SetFloat3( kv.Key, kv.Value );
				}

				if( constants.Float4Constants.Count > 0 )
				{
					foreach( var kv in constants.Float4Constants.FastEnumerable )
						SetFloat4( kv.Key, kv.Value );
				}

				if( constants.MatrixConstants.Count > 0 )
				{
					foreach( var kv in constants.MatrixConstants.FastEnumerable )
						SetMatrix( kv.Key, kv.Value );
				}

				if( constants.TextureConstants.Count > 0 )
				{
					foreach( var kv in constants.TextureConstants.FastEnumerable )
						SetTexture( kv.Key, kv.Value );
				}
			}
		}

		/// <summary>
		/// Unboxes value according to constant.Type. A boxed value of a different type throws
		/// InvalidCastException, and a null value for a value-type constant throws
		/// NullReferenceException. The backend is notified only when constant belongs to the
		/// current effective shader. The ID-based setters instead look the ID up in the current
		/// shader.
		/// </summary>
		public unsafe void SetConstant( ShaderConstant constant, object value )
		{
			if( constant == null )
				throw new ArgumentNullException( "constant" );

			switch( constant.Type )
			{
				case ShaderConstantType.Bool:
					bool bol = (bool)value;
					if( bol != _boolConstants[ constant.ID ] )
					{
						_boolConstants[ constant.ID ] = bol;
						// The shadow is updated even when the constant belongs to another shader,
						// so the value is picked up later by RefreshShaderConstants for any shader
						// declaring the same ID.
						if( !_suppressConstantRefreshing && _nonNullShader == constant.Shader )
							OnCurrentBoolConstantChanged( constant, bol );
					}
					break;
				case ShaderConstantType.Int:
					int @int = (int)value;
					if( @int != _intConstants[ constant.ID ] )
					{
						_intConstants[ constant.ID ] = @int;
						if( !_suppressConstantRefreshing && _nonNullShader == constant.Shader )
							OnCurrentIntConstantChanged( constant, @int );
					}
					break;
				case ShaderConstantType.Float:
					float flt = (float)value;
					if( flt != _floatConstants[ constant.ID ] )
					{
						_floatConstants[ constant.ID ] = flt;
						if( !_suppressConstantRefreshing && _nonNullShader == constant.Shader )
							OnCurrentFloatConstantChanged( constant, flt );
					}
					break;
				case ShaderConstantType.Float2:
					var f2 = (Vector2D)value;
					if( f2 != _float2Constants[ constant.ID ] )
					{
						_float2Constants[ constant.ID ] = f2;
						if( !_suppressConstantRefreshing && _nonNullShader == constant.Shader )
							OnCurrentFloat2ConstantChanged( constant, f2 );
					}
					break;
				case ShaderConstantType.Float3:
					var f3 = (Vector3D)value;
					if( f3 != _float3Constants[ constant.ID ] )
					{
						_float3Constants[ constant.ID ] = f3;
						if( !_suppressConstantRefreshing && _nonNullShader == constant.Shader )
							OnCurrentFloat3ConstantChanged( constant, f3 );
					}
					break;
				case ShaderConstantType.Float4:
					var f4 = (Vector4D)value;
					if( f4 != _float4Constants[ constant.ID ] )
					{
						_float4Constants[ constant.ID ] = f4;
						if( !_suppressConstantRefreshing && _nonNullShader == constant.Shader )
							OnCurrentFloat4ConstantChanged( constant, f4 );
					}
					break;
				case ShaderConstantType.Matrix:
					var mtx = (Matrix)value;
					if( mtx != _float4x4Constants[ constant.ID ] )
					{
						_float4x4Constants[ constant.ID ] = mtx;
						if( !_suppressConstantRefreshing && _nonNullShader == constant.Shader )
							OnCurrentMatrixConstantChanged( constant, &mtx );
					}
					break;
				case ShaderConstantType.Texture:
					var s2D = (Texture)value;
					if( s2D != _sampler2DConstants[ constant.ID ] )
					{
						_sampler2DConstants[ constant.ID ] = s2D;
						if( !_suppressConstantRefreshing && _nonNullShader == constant.Shader )
							OnCurrentTextureConstantChanged( constant, s2D );
					}
					break;
				default:
					// This overload throws InvalidOperationException for an unknown type, while
					// the ID-based overloads throw ArgumentException.
					throw new InvalidOperationException( string.Format( "Unknown ShaderConstantType '{0}'.", constant.Type ) );
			}
		}

		public void SetConstant( string constantName, ShaderConstantType constantType, object value )
		{
			// The name is resolved together with its type, then handled by the ID-based overload.
			SetConstant( ShaderConstantID.Lookup( constantName, constantType ), constantType, value );
		}

		/// <summary>
		/// Unboxes value by constantType and forwards it to the typed setter, so the same change
		/// check and notification rules apply.
		/// </summary>
		public unsafe void SetConstant( ShaderConstantID constantID, ShaderConstantType constantType, object value )
		{
			switch( constantType )
			{
				case ShaderConstantType.Bool:
					SetBool( constantID, (bool)value );
					break;
				case ShaderConstantType.Int:
					SetInt( constantID, (int)value );
					break;
				case ShaderConstantType.Float:
					SetFloat( constantID, (float)value );
					break;
				case ShaderConstantType.Float2:
					SetFloat2( constantID, (Vector2D)value );
					break;
				case ShaderConstantType.Float3:
					SetFloat3( constantID, (Vector3D)value );
					break;
				case ShaderConstantType.Float4:
					SetFloat4( constantID, (Vector4D)value );
					break;
				case ShaderConstantType.Matrix:
					var mtx = (Matrix)value;
					SetMatrix( constantID, &mtx );
					break;
				case ShaderConstantType.Texture:
					SetTexture( constantID, (Texture)value );
					break;
				default:
					throw new ArgumentException( string.Format( "Unknown ShaderConstantType '{0}'.", constantType ), "constantType" );
			}
		}

		/// <summary>
		/// Reads from the shadow store, not from the GPU. An ID that was never set yields the boxed
		/// default for its type.
		/// </summary>
		public object GetConstant( ShaderConstant constant )
		{
			if( constant == null )
				throw new ArgumentNullException( "constant" );
			else
				return GetConstant( constant.ID, constant.Type );
		}

		public object GetConstant( string constantName, ShaderConstantType constantType )
		{
			return GetConstant( ShaderConstantID.Lookup( constantName, constantType ), constantType );
		}

		/// <summary>
		/// The result is boxed. Unset IDs return false, 0, zero vectors, a default Matrix or null.
		/// </summary>
		public object GetConstant( ShaderConstantID constantID, ShaderConstantType constantType )
		{
			switch( constantType )
			{
				case ShaderConstantType.Bool:
					return GetBool( constantID );
				case ShaderConstantType.Int:
					return GetInt( constantID );
				case ShaderConstantType.Float:
					return GetFloat( constantID );
				case ShaderConstantType.Float2:
					return GetFloat2( constantID );
				case ShaderConstantType.Float3:
					return GetFloat3( constantID );
				case ShaderConstantType.Float4:
					return GetFloat4( constantID );
				case ShaderConstantType.Matrix:
					return GetMatrix( constantID );
				case ShaderConstantType.Texture:
					return GetTexture( constantID );
				default:
					throw new ArgumentException( string.Format( "Unknown ShaderConstantType '{0}'.", constantType ), "constantType" );
			}
		}

		public void SetBool( string constantName, bool value )
		{
			SetBool( ShaderConstantID.Lookup( constantName, ShaderConstantType.Bool ), value );
		}

		/// <summary>
		/// Typical setter pattern, repeated for every type below. An unchanged value returns
		/// without any work. Otherwise the shadow is updated, and the backend is told only if
		/// refreshing is not suppressed and the current effective shader declares a Bool constant
		/// with this ID.
		/// </summary>
		public void SetBool( ShaderConstantID constantID, bool value )
		{
			if( value != _boolConstants[ constantID ] )
			{
				_boolConstants[ constantID ] = value;
				ShaderConstant c;
				if( !_suppressConstantRefreshing && _nonNullShader.TryGetConstant( constantID, ShaderConstantType.Bool, out c ) )
					OnCurrentBoolConstantChanged( c, value );
			}
		}

		public bool GetBool( string constantName )
		{
			// Name-based getters do a Lookup on every call. The ID overloads skip that step.
			return _boolConstants[ ShaderConstantID.Lookup( constantName, ShaderConstantType.Bool ) ];
		}

		public bool GetBool( ShaderConstantID constantID )
		{
			return _boolConstants[ constantID ];
		}

		public void SetInt( string constantName, int value )
		{
			SetInt( ShaderConstantID.Lookup( constantName, ShaderConstantType.Int ), value );
		}

		public void SetInt( ShaderConstantID constantID, int value )
		{
			// Same change-check-then-notify logic as SetBool, for int constants.
			if( value != _intConstants[ constantID ] )
			{
				_intConstants[ constantID ] = value;
				ShaderConstant c;
				if( !_suppressConstantRefreshing && _nonNullShader.TryGetConstant( constantID, ShaderConstantType.Int, out c ) )
					OnCurrentIntConstantChanged( c, value );
			}
		}

		public int GetInt( string constantName )
		{
			return _intConstants[ ShaderConstantID.Lookup( constantName, ShaderConstantType.Int ) ];
		}

		public int GetInt( ShaderConstantID constantID )
		{
			return _intConstants[ constantID ];
		}
		
		public void SetFloat( string constantName, float value )
		{
			SetFloat( ShaderConstantID.Lookup( constantName, ShaderConstantType.Float ), value );
		}

		public void SetFloat( ShaderConstantID constantID, float value )
		{
			// Float comparison uses !=, so assigning NaN always counts as a change, since NaN
			// never equals itself.
			if( value != _floatConstants[ constantID ] )
			{
				_floatConstants[ constantID ] = value;
				ShaderConstant c;
				if( !_suppressConstantRefreshing && _nonNullShader.TryGetConstant( constantID, ShaderConstantType.Float, out c ) )
					OnCurrentFloatConstantChanged( c, value );
			}
		}

		public float GetFloat( string constantName )
		{
			return _floatConstants[ ShaderConstantID.Lookup( constantName, ShaderConstantType.Float ) ];
		}

		public float GetFloat( ShaderConstantID constantID )
		{
			return _floatConstants[ constantID ];
		}

		public void SetFloat2( string constantName, float x, float y )
		{
			// The component overloads only build the vector and forward to the vector overload, so
			// all change checking happens there.
			SetFloat2( constantName, new Vector2D( x, y ) );
		}

		public void SetFloat2( ShaderConstantID constantID, float x, float y )
		{
			SetFloat2( constantID, new Vector2D( x, y ) );
		}

		public void SetFloat2( string constantName, Vector2D value )
		{
			SetFloat2( ShaderConstantID.Lookup( constantName, ShaderConstantType.Float2 ), value );
		}

		public void SetFloat2( ShaderConstantID constantID, Vector2D value )
		{
			// Vectors are compared with their != operator before the shadow is updated and the
			// backend notified.
			if( value != _float2Constants[ constantID ] )
			{
				_float2Constants[ constantID ] = value;
				ShaderConstant c;
				if( !_suppressConstantRefreshing && _nonNullShader.TryGetConstant( constantID, ShaderConstantType.Float2, out c ) )
					OnCurrentFloat2ConstantChanged( c, value );
			}
		}

		public Vector2D GetFloat2( string constantName )
		{
			return _float2Constants[ ShaderConstantID.Lookup( constantName, ShaderConstantType.Float2 ) ];
		}

		public Vector2D GetFloat2( ShaderConstantID constantID )
		{
			return _float2Constants[ constantID ];
		}

		public void SetFloat3( string constantName, float x, float y, float z )
		{
			SetFloat3( constantName, new Vector3D( x, y, z ) );
		}

		public void SetFloat3( ShaderConstantID constantID, float x, float y, float z )
		{
			SetFloat3( constantID, new Vector3D( x, y, z ) );
		}

		public void SetFloat3( string constantName, Vector3D value )
		{
			SetFloat3( ShaderConstantID.Lookup( constantName, ShaderConstantType.Float3 ), value );
		}

		public void SetFloat3( ShaderConstantID constantID, Vector3D value )
		{
			if( value != _float3Constants[ constantID ] )
			{
				_float3Constants[ constantID ] = value;
				ShaderConstant c;
				if( !_suppressConstantRefreshing && _nonNullShader.TryGetConstant( constantID, ShaderConstantType.Float3, out c ) )
					OnCurrentFloat3ConstantChanged( c, value );
			}
		}

		public Vector3D GetFloat3( string constantName )
		{
			return _float3Constants[ ShaderConstantID.Lookup( constantName, ShaderConstantType.Float3 ) ];
		}

		public Vector3D GetFloat3( ShaderConstantID constantID )
		{
			return _float3Constants[ constantID ];
		}

		public void SetFloat4( string constantName, float x, float y, float z, float w )
		{
			SetFloat4( constantName, new Vector4D( x, y, z, w ) );
		}

		public void SetFloat4( ShaderConstantID constantID, float x, float y, float z, float w )
		{
			SetFloat4( constantID, new Vector4D( x, y, z, w ) );
		}

		public void SetFloat4( string constantName, Vector4D value )
		{
			SetFloat4( ShaderConstantID.Lookup( constantName, ShaderConstantType.Float4 ), value );
		}

		/// <summary>Sets a float4 shader constant to a color, as (R, G, B, A).</summary>
		public void SetFloat4( ShaderConstantID constantID, Color value )
		{
			// Example: a color with R=1, G=0.5, B=0, A=1 is stored as the vector (1, 0.5, 0, 1).
			SetFloat4( constantID, new Vector4D( value.R, value.G, value.B, value.A ) );
		}

		public void SetFloat4( ShaderConstantID constantID, Vector4D value )
		{
			// Float4 also backs the builtin Color property, so Color changes take this path.
			if( value != _float4Constants[ constantID ] )
			{
				_float4Constants[ constantID ] = value;
				ShaderConstant c;
				if( !_suppressConstantRefreshing && _nonNullShader.TryGetConstant( constantID, ShaderConstantType.Float4, out c ) )
					OnCurrentFloat4ConstantChanged( c, value );
			}
		}

		public Vector4D GetFloat4( string constantName )
		{
			return _float4Constants[ ShaderConstantID.Lookup( constantName, ShaderConstantType.Float4 ) ];
		}

		public Vector4D GetFloat4( ShaderConstantID constantID )
		{
			return _float4Constants[ constantID ];
		}

		public unsafe void SetMatrix( string constantName, Matrix* value )
		{
			SetMatrix( ShaderConstantID.Lookup( constantName, ShaderConstantType.Matrix ), value );
		}

		/// <summary>
		/// The matrix is compared and stored by value, so later changes to *value by the caller do
		/// not affect the shadow. The backend callback receives the caller's pointer, not the
		/// stored copy.
		/// </summary>
		public unsafe void SetMatrix( ShaderConstantID constantID, Matrix* value )
		{
			if( *value != _float4x4Constants[ constantID ] )
			{
				_float4x4Constants[ constantID ] = *value;
				ShaderConstant c;
				if( !_suppressConstantRefreshing && _nonNullShader.TryGetConstant( constantID, ShaderConstantType.Matrix, out c ) )
					OnCurrentMatrixConstantChanged( c, value );
			}
		}

		public unsafe void SetMatrix( string constantName, Matrix value )
		{
			// &value is the address of this method's parameter copy, which lives until the
			// forwarded call returns.
			SetMatrix( constantName, &value );
		}

		public unsafe void SetMatrix( ShaderConstantID constantID, Matrix value )
		{
			SetMatrix( constantID, &value );
		}

		public Matrix GetMatrix( string constantName )
		{
			return _float4x4Constants[ ShaderConstantID.Lookup( constantName, ShaderConstantType.Matrix ) ];
		}

		public Matrix GetMatrix( ShaderConstantID constantID )
		{
			return _float4x4Constants[ constantID ];
		}

		public void SetTexture( string constantName, Texture value )
		{
			SetTexture( ShaderConstantID.Lookup( constantName, ShaderConstantType.Texture ), value );
		}

		public void SetTexture( ShaderConstantID constantID, Texture value )
		{
			// Compared with the Texture != operator. Assigning the same texture again does
			// nothing.
			if( value != _sampler2DConstants[ constantID ] )
			{
				_sampler2DConstants[ constantID ] = value;
				ShaderConstant c;
				if( !_suppressConstantRefreshing && _nonNullShader.TryGetConstant( constantID, ShaderConstantType.Texture, out c ) )
					OnCurrentTextureConstantChanged( c, value );
			}
		}

		public Texture GetTexture( string constantName )
		{
			return _sampler2DConstants[ ShaderConstantID.Lookup( constantName, ShaderConstantType.Texture ) ];
		}

		public Texture GetTexture( ShaderConstantID constantID )
		{
			return _sampler2DConstants[ constantID ];
		}

		/// <summary>
		/// Applies a material's shader, texture, color, extra constants and blend mode in one step.
		/// A null material resets to the defaults instead.
		/// </summary>
		public void SetToMaterial( IMaterial material )
		{
			if( material != null )
			{
				if( material.Shader != Shader )
				{
					// During a shader switch, notifications are suppressed so the Shader setter
					// skips its refresh and the following constant writes skip their per-value
					// notifications. A single RefreshShaderConstants afterwards then sends each
					// constant of the new shader once.
					_suppressConstantRefreshing = true;

					Shader = material.Shader;
					Texture = material.Texture;
					Color = material.Color;
					if( material.ShaderConstants != null )
						SetConstants( material.ShaderConstants );

					// The flag must be cleared before refreshing, and the refresh must come after
					// every shadow write so that it sends the material's values.
					_suppressConstantRefreshing = false;
					RefreshShaderConstants();
				}
				else
				{
					// Same shader: only values that actually differ reach the backend through the
					// normal setters.
					Texture = material.Texture;
					Color = material.Color;
					if( material.ShaderConstants != null )
						SetConstants( material.ShaderConstants );
				}
				// Blend mode is applied in both branches, after the constants.
				TargetBlendMode = material.TargetBlendMode;
			}
			else
			{
				// A null Shader makes _nonNullShader fall back to DefaultShader. Constants written
				// by earlier materials stay in the shadow stores.
				Shader = null;
				Texture = null;
				Color = Halfling.Graphics.Color.White;
				TargetBlendMode = Halfling.Graphics.TargetBlendMode.AlphaBlend;
			}
		}
		
		#endregion

		#region BEGIN Miscellaneous Utility Methods Region

		/// <summary>
		/// After transforming with the current Transform, X and Y are treated as -1..1 coordinates
		/// and mapped to pixels, with Y flipped. Example on an 800x600 target: (0,0) gives
		/// (400,300), and (-1,1) gives (0,0). Z is returned as transformed.
		/// </summary>
		public virtual Vector3D WorldPointToScreenPoint( Vector3D v )
		{
			Vector3D ret = Transform.Transform( v, true );
			ret.X = ( ret.X + 1 ) * ( CurrentRenderSize.X / 2.0f );
			ret.Y = ( -ret.Y + 1 ) * ( CurrentRenderSize.Y / 2.0f );
			return ret;
		}
		
		public virtual Vector3D ScreenPointToWorldPoint( Vector3D v )
		{
			// Reverses the pixel mapping. On 800x600, (400,300) becomes (0,0) and (0,0) becomes
			// (-1,1), before the inverse Transform is applied.
			v.X = ( v.X / ( CurrentRenderSize.X / 2.0f ) ) - 1;
			v.Y = -( ( v.Y / ( CurrentRenderSize.Y / 2.0f ) ) - 1 );
			Matrix mat = Transform;
			mat = mat.Invert();
			return mat.Transform( v, true );
		}

		/// <summary>
		/// Creates a rendertarget of the same size as the current viewport. You may optionally
		/// provide a scale-factor to alter the target size by the given ratio.
		/// </summary>
		public RenderTarget CreateFullViewportRenderTarget( float scale = 1 )
		{
			// Example: a 1280x720 viewport with scale 0.5 gives a 640x360 target. The scaled size
			// is computed in floats and then converted to IntVector2D.
			return CreateRenderTarget( (IntVector2D)((Vector2D)CurrentViewportSize * scale) );
		}

		/// <summary>
		/// Updates the given render target reference if it doesn't already match the current size of the viewport.
		/// If the given render target is null, it is created, so after calling this, it can be assumed that the
		/// target exists and has the appropriate size. This is slow if already having the target in tact, because
		/// size matching isn't guaranteed, so the method must still look up the current viewport size and compare.
		/// </summary>
		/// <returns>
		/// True if the render target was created or resized, and therefore is likely empty and should not be drawn
		/// to, only from.
		/// </returns>
		public bool UpdateOrCreateFullViewportRenderTarget( ref RenderTarget rt, float scale = 1 )
		{
			// Computes the wanted size the same way as CreateFullViewportRenderTarget.
			IntVector2D ts = (IntVector2D)((Vector2D)CurrentViewportSize * scale);
			// A missing or differently sized target is replaced. The old one is disposed first,
			// and the caller's reference is overwritten through ref.
			if( rt == null || rt.ActualSize != ts )
			{
				if( rt != null )
					rt.Dispose();
				// This lets us recreate them after resolution changes, or something
				rt = CreateRenderTarget( ts );
				return true;
			}
			// The existing target already has the wanted size and is kept.
			return false;
		}

		/// <summary>
		/// Returns the world-space axis-aligned rectangle visible through the current clipper, or
		/// through the whole render area when there is no clipper, under the current Transform.
		/// </summary>
		public Rect GetCurrentViewRect()
		{
			Vector2D wsize = (Vector2D)CurrentRenderSize;
			Rect clip = (Rect)( Clipper ?? new IntRect( IntVector2D.Zero, CurrentRenderSize ) );
			// topLeft holds the per-axis scale 2/size that turns pixels into the -1..1 range.
			Vector2D topLeft = 2.0f / wsize;
			// Example on 800x600 with no clipper: location (0,0) becomes (-1,-1) and size
			// (800,600) becomes (2,2).
			clip.Location = topLeft * clip.Location - Vector2D.One;
			clip.Size = topLeft * clip.Size;
			// Pixel Y grows downward and normalized Y grows upward, so the new bottom edge is the
			// negated old top. Continuing the example, Y = -(-1) - 2 = -1, giving the rectangle
			// (-1,-1,2,2).
			clip.Location = new Vector2D( clip.Location.X, -clip.Location.Y - clip.Size.Y );
			Matrix inv = Transform;
			inv = inv.Invert();
			// All four corners are inverse-transformed, because a rotated transform does not keep
			// the rectangle axis-aligned. BoundPoints then takes their bounding box.
			Vector2D tl = inv.Transform( (Vector2D)clip.TopLeftCorner, true );
			Vector2D tr = inv.Transform( (Vector2D)clip.TopRightCorner, true );
			Vector2D bl = inv.Transform( (Vector2D)clip.BottomLeftCorner, true );
			Vector2D br = inv.Transform( (Vector2D)clip.BottomRightCorner, true );
			return Rect.BoundPoints( tl, tr, bl, br );
		}

		/// <summary>
		/// Copies the whole back-buffer to the provided render target.
		/// </summary>
		public void CopyBackBufferTo( RenderTarget target, bool copyRgba = true, bool copyDepthStencil = true )
		{
			// The source rectangle is the full window size at the origin, copied to the target's
			// origin, regardless of the current render target.
			CopyBackBufferTo( target, new IntRect( IntVector2D.Zero, Window.Size ), IntVector2D.Zero, copyRgba, copyDepthStencil );
		}

		#endregion

		#region BEGIN Private Functions Region

		/// <summary>
		/// Sends the shadow value of every constant the effective shader declares, changed or not.
		/// Constants never set are sent as their defaults. It runs on each shader switch, unless
		/// suppressed, and once at the end of SetToMaterial's shader-switch branch.
		/// </summary>
		protected unsafe void RefreshShaderConstants()
		{
			int count = _nonNullShader.Constants.Count;
			for( int i = 0; i < count; i++ )
			{
				ShaderConstant c = _nonNullShader.Constants[ i ];

				switch( c.Type )
				{
					case ShaderConstantType.Bool:
						OnCurrentBoolConstantChanged( c, _boolConstants[ c.ID ] );
						break;
					case ShaderConstantType.Int:
						OnCurrentIntConstantChanged( c, _intConstants[ c.ID ] );
						break;
					case ShaderConstantType.Float:
						OnCurrentFloatConstantChanged( c, _floatConstants[ c.ID ] );
						break;
					case ShaderConstantType.Float2:
						OnCurrentFloat2ConstantChanged( c, _float2Constants[ c.ID ] );
						break;
					case ShaderConstantType.Float3:
						OnCurrentFloat3ConstantChanged( c, _float3Constants[ c.ID ] );
						break;
					case ShaderConstantType.Float4:
						OnCurrentFloat4ConstantChanged( c, _float4Constants[ c.ID ] );
						break;
					case ShaderConstantType.Matrix:
						// The matrix is copied into a local so its address can be passed to the
						// pointer-based callback.
						var mtx = _float4x4Constants[c.ID];
						OnCurrentMatrixConstantChanged( c, &mtx );
						break;
					case ShaderConstantType.Texture:
						OnCurrentTextureConstantChanged( c, _sampler2DConstants[ c.ID ] );
						break;
					default:
						throw new InvalidOperationException( string.Format( "Unknown ShaderConstantType '{0}'.", c.Type ) );
				}
			}
		}

		#endregion

		#region BEGIN Nested type: TransformPopper Region

		public partial class TransformPopper : IDisposable
		{
			/// <summary>
			/// Holds the manager whose transform stack it pops. A single instance is shared by all
			/// PushTransform calls.
			/// </summary>
			public TransformPopper( Halfling.Graphics.GraphicsManager gfx )
			{
				if( gfx == null )
					throw new ArgumentNullException( "gfx" );
				_gfx = gfx;
			}

			public void Dispose()
			{
				// There is no guard against repeat calls: each Dispose pops one saved transform,
				// so disposing twice pops two levels.
				_gfx.PopTransform();
			}
		}

		#endregion

		#region BEGIN Nested type: ClipperPopper Region

		public partial class ClipperPopper : IDisposable
		{
			public ClipperPopper( GraphicsManager gfx )
			{
				if( gfx == null )
					throw new ArgumentNullException( "gfx" );
				_gfx = gfx;
			}

			public void Dispose()
			{
				// Restores one saved clipper per call, like TransformPopper.Dispose.
				_gfx.PopClipper();
			}
		}

		#endregion

		#region BEGIN Nested type: RenderTargetPopper Region

		public partial class RenderTargetPopper : IDisposable
		{
			public RenderTargetPopper( GraphicsManager gfx )
			{
				if( gfx == null )
					throw new ArgumentNullException( "gfx" );
				_gfx = gfx;
			}

			public void Dispose()
			{
				// Restores one saved render target per call, like TransformPopper.Dispose.
				_gfx.PopRenderTarget();
			}
		}

		#endregion
	}
}
