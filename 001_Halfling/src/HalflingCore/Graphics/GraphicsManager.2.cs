/*
 * Keeps the render state shared by every graphics backend and routes each change of it to the
 * backend's notification hooks. Shader constants of eight kinds are kept in per-kind tables keyed
 * by ShaderConstantID. The tables keep their values across shader switches, and when a shader
 * becomes current RefreshShaderConstants sends every constant it declares from those tables.
 * Transform, clipper and render target can each be saved on a stack, and a reusable popper object
 * restores them when a using block ends. Materials switch shader and constants in one batch with
 * refreshing suppressed, and Texture and Shader values are written to and read from generic and
 * object-text serial formats.
 */
using Halfling.Factories;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.IO;
using Halfling.ObjectText;
using Halfling.Performance;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Windows;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;

namespace Halfling.Graphics
{
	/// <summary>
	/// The base class for any graphics subsystem.
	/// Contains default implementations for certain standard drawing operations.
	/// </summary>
	public abstract partial class GraphicsManager : IGenericSerializer, IObjectTextSerializer, IGenericDeserializer, IObjectTextDeserializer, IDisposable
	{
		#region Nested Types
		/// <summary>Automatically pops the transform of a graphics manager when disposed, for use with using-statements.</summary>
		public partial class TransformPopper : IDisposable
		{
			/// <summary>
			/// Stores the manager to restore. The manager creates one instance in its constructor
			/// and returns it from every PushTransform call, so the popper holds no state of its
			/// own for each push.
			/// </summary>
			public TransformPopper(GraphicsManager gfx) {
				if (gfx == null)
					throw new ArgumentNullException("gfx");

				_gfx = gfx;
			}
			
			public void Dispose() {
				// Each call pops exactly one saved transform, so every push should be matched by a
				// single dispose.
				_gfx.PopTransform();
			}
		}

		/// <summary>Automatically pops the clipper of a graphics manager when disposed, for use with using-statements.</summary>
		public partial class ClipperPopper : IDisposable
		{
			/// <summary>
			/// Created once per manager and returned by every PushClipper call.
			/// </summary>
			public ClipperPopper(GraphicsManager gfx) {
				if (gfx == null)
					throw new ArgumentNullException("gfx");

				_gfx = gfx;
			}
			
			public void Dispose() {
				// Each call pops exactly one saved clip rectangle.
				_gfx.PopClipper();
			}
		}

		/// <summary>Automatically pops the render target of a graphics manager when disposed, for use with using-statements.</summary>
		public partial class RenderTargetPopper : IDisposable
		{
			/// <summary>
			/// Created once per manager and returned by every PushRenderTarget call.
			/// </summary>
			public RenderTargetPopper(GraphicsManager gfx) {
				if (gfx == null)
					throw new ArgumentNullException("gfx");

				_gfx = gfx;
			}
			
			public void Dispose() {
				// Each call pops exactly one saved render target.
				_gfx.PopRenderTarget();
			}
		}
		#endregion

		#region Events
		/// <summary>Occurs when a graphics frame is beginning.</summary>
		public event EventHandler<EventArgs> FrameBeginning;
		/// <summary>Occurs when a graphics frame has begun.</summary>
		public event EventHandler<EventArgs> FrameBegun;
		/// <summary>Occurs when a graphics frame is ending.</summary>
		public event EventHandler<EventArgs> FrameEnding;
		/// <summary>Occurs when a graphics frame has ended.</summary>
		public event EventHandler<EventArgs> FrameEnded;
		#endregion

		#region Properties

		#region Derived Properties
		/// <summary>Gets the size of the render target, or of the current window if render target is null.</summary>
		public IntVector2D CurrentRenderSize {
			// A non-null render target supplies its ActualSize. With a null target the window's
			// size is used instead.
			get { return RenderTarget?.ActualSize ?? Window.Size; }
		}
		/// <summary>Gets the size of the current viewport.</summary>
		public IntVector2D CurrentViewportSize {
			get {
				// A null viewport means the whole render area. For example, with no render target,
				// no viewport and an 800x600 window, this returns 800x600.
				IntRect? vp = Viewport;
				if (vp != null)
					return vp.GetValueOrDefault().Size;
				else
					return CurrentRenderSize;
			}
		}

		#endregion

		#region Shader Properties
		/// <summary>Gets or sets the shader. Null refers to the default shader.</summary>
		public Shader Shader {
			get { return p_shader; }
			set {
				// Null is mapped to DefaultShader, so the getter never returns null once
				// DefaultShader has been set.
				if (value == null)
					value = DefaultShader;

				// Compared by reference. Assigning the current shader again raises no state change
				// and resends no constants.
				if (!ReferenceEquals(p_shader, value)) {
					p_shader = value;

					OnStateChanged(RenderStateProperty.Shader);

					// SetToMaterial sets this flag while it switches shaders. The constants are
					// then sent once after all material values are stored, not once here and again
					// for each material constant.
					if (!_suppressConstantRefreshing)
						RefreshShaderConstants(value);
				}
			}
		}
		/// <summary>Gets or sets the texture.</summary>
		public Texture Texture {
			// Stored as a sampler constant under a builtin ID. It therefore lives in the same
			// table as user constants and follows the same change checks.
			get { return GetSampler2D(BuiltinShaderConstantIDs.Texture); }
			set { SetSampler2D(BuiltinShaderConstantIDs.Texture, value); }
		}
		/// <summary>Gets or sets the coloring color.</summary>
		public Color Color {
			// Stored as a float4 constant. The casts convert between Color and Vector4D in both
			// directions.
			get { return (Color) GetFloat4(BuiltinShaderConstantIDs.Color); }
			set { SetFloat4(BuiltinShaderConstantIDs.Color, (Vector4D) value); }
		}
		/// <summary>Gets or sets the combined world-view-projection (WVP) transform.</summary>
		public Matrix Transform {
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			get { return p_transform; }
			[MethodImpl(MethodImplOptions.AggressiveInlining)]
			set {
				// The matrix is kept in p_transform and also in the float4x4 constant table.
				// SetFloat4x4 compares again and notifies the backend only if the current shader
				// declares the Transform constant.
				if (p_transform != value) {
					p_transform = value;
					SetFloat4x4(BuiltinShaderConstantIDs.Transform, ref p_transform);
				}
			}
		}

		
		#region Base Props
		/// <summary>Gets the base transform.</summary>
		public Matrix BaseTransform {
			// The top of the stack is the transform saved by the latest push, so inside a
			// PushTransform(m) block this is the transform that was active before m was applied.
			// With no push it is Identity.
			get { return (_transformStack.Count > 0) ? _transformStack.Peek() : Matrix.Identity; }
		}
		
		#endregion
		#endregion
		#region Other Normal Rendering States
		/// <summary>Gets or sets the region of the render target that will be rendered to. Null refers to the full render target.</summary>
		public IntRect? Viewport {
			get { return p_viewport; }
			set {
				// Nullable comparison, so changing between null and a rectangle also counts as a
				// change.
				if (p_viewport != value) {
					p_viewport = value;
					OnStateChanged(RenderStateProperty.Viewport);
				}
			}
		}
		/// <summary>Gets or sets the clip rectangle. Null means no clipping.</summary>
		public IntRect? Clipper {
			get { return p_clipper; }
			set {
				if (p_clipper != value) {
					p_clipper = value;
					OnStateChanged(RenderStateProperty.Clipper);
				}
			}
		}


		#region Base Props
		/// <summary>Gets the clip rectangle from the stack if one exists; otherwise null (no clipping).</summary>
		public IntRect? BaseClipper {
			// Null here can mean either an empty stack or a saved null clipper, which is "no
			// clipping" in both cases.
			get { return (_clipperStack.Count > 0) ? _clipperStack.Peek() : null; }
		}

		#endregion
		#endregion
		#region Render Target Rendering Properties
		/// <summary>Gets or sets the render target. Null refers to the current window.</summary>
		public RenderTarget RenderTarget {
			get { return p_renderTarget; }
			set {
				// Compared by reference. Null selects the window.
				if (!ReferenceEquals(p_renderTarget, value)) {
					p_renderTarget = value;

					OnStateChanged(RenderStateProperty.RenderTarget);
				}
			}
		}


		#region Base Props
		/// <summary>Gets the render target from the stack if one exists; otherwise null (current window).</summary>
		public RenderTarget BaseRenderTarget {
			// Null can mean either an empty stack or a saved null target, and both stand for the
			// window.
			get { return (_rtStack.Count > 0) ? _rtStack.Peek() : null; }
		}

		#endregion
		#endregion
		#region Per-Pixel Rendering Properties
		/// <summary>Gets or sets the target blend mode.</summary>
		public TargetBlendMode TargetBlendMode {
			get { return p_targetBlendMode; }
			set {
				// Like every state setter here, this raises OnStateChanged only when the value
				// really changes, so assigning the same value again does nothing.
				if (p_targetBlendMode != value) {
					p_targetBlendMode = value;
					OnStateChanged(RenderStateProperty.TargetBlendMode);
				}
			}
		}
		/// <summary>Gets or sets whether pixels will be written to the color buffer.</summary>
		public bool ColorWritingEnabled {
			get { return p_colorWritingEnabled; }
			set {
				if (p_colorWritingEnabled != value) {
					p_colorWritingEnabled = value;
					OnStateChanged(RenderStateProperty.ColorWritingEnabled);
				}
			}
		}
		/// <summary>Gets or sets whether pixels will be written to the depth buffer.</summary>
		public bool DepthWritingEnabled {
			get { return p_depthWritingEnabled; }
			set {
				if (p_depthWritingEnabled != value) {
					p_depthWritingEnabled = value;
					OnStateChanged(RenderStateProperty.DepthWritingEnabled);
				}
			}
		}
		/// <summary>Gets or sets whether pixels will be tested against the depth buffer.</summary>
		public bool DepthTestingEnabled {
			get { return p_depthTestingEnabled; }
			set {
				if (p_depthTestingEnabled != value) {
					p_depthTestingEnabled = value;
					OnStateChanged(RenderStateProperty.DepthTestingEnabled);
				}
			}
		}
		/// <summary>Gets or sets whether pixels will be written to the stencil buffer.</summary>
		public bool StencilWritingEnabled {
			get { return p_stencilWritingEnabled; }
			set {
				if (p_stencilWritingEnabled != value) {
					p_stencilWritingEnabled = value;
					OnStateChanged(RenderStateProperty.StencilWritingEnabled);
				}
			}
		}
		/// <summary>Gets or sets whether pixels will be tested against the stencil buffer.</summary>
		public bool StencilTestingEnabled {
			get { return p_stencilTestingEnabled; }
			set {
				if (p_stencilTestingEnabled != value) {
					p_stencilTestingEnabled = value;
					OnStateChanged(RenderStateProperty.StencilTestingEnabled);
				}
			}
		}
		/// <summary>Gets or sets the stencil reference value to be written or compared against.</summary>
		public byte StencilReference {
			get { return p_stencilReference; }
			set {
				// One byte, so references range from 0 to 255.
				if (p_stencilReference != value) {
					p_stencilReference = value;
					OnStateChanged(RenderStateProperty.StencilReference);
				}
			}
		}
		/// <summary>Gets or sets the stencil comparison function to be performed when testing the stencil.</summary>
		public StencilComparison StencilComparison {
			get { return p_stencilComparison; }
			set {
				if (p_stencilComparison != value) {
					p_stencilComparison = value;
					OnStateChanged(RenderStateProperty.StencilComparison);
				}
			}
		}
		/// <summary>Gets or sets the stencil write mask. Only stencil bits enabled in this bit-mask will be written to.</summary>
		public byte StencilWriteMask {
			get { return p_stencilWriteMask; }
			set {
				// The constructor sets this to 0xFF, so all eight stencil bits are writable by
				// default.
				if (p_stencilWriteMask != value) {
					p_stencilWriteMask = value;
					OnStateChanged(RenderStateProperty.StencilWriteMask);
				}
			}
		}
		/// <summary>Gets or sets the stencil test mask. Only stencil bits enabled in this bit-mask matter when performing stencil tests.</summary>
		public byte StencilTestMask {
			get { return p_stencilTestMask; }
			set {
				// The constructor sets this to 0xFF, so all eight bits take part in stencil tests
				// by default.
				if (p_stencilTestMask != value) {
					p_stencilTestMask = value;
					OnStateChanged(RenderStateProperty.StencilTestMask);
				}
			}
		}
		#endregion
		#endregion
		#region Constructors
		/// <summary>
		/// Allocates the stacks and constant tables first, because the calls at the end of the
		/// constructor may already use them.
		/// </summary>
		protected GraphicsManager(Window win) {
			_transformStack = new Stack<Matrix>();
			_clipperStack = new Stack<IntRect?>();
			_rtStack = new Stack<RenderTarget>();

			// One table per constant kind. All of them are indexed by ShaderConstantID and start
			// with 100 slots that read as default(T).
			_boolConstants = new ConstantList<bool>();
			_intConstants = new ConstantList<int>();
			_floatConstants = new ConstantList<float>();
			_float2Constants = new ConstantList<Vector2D>();
			_float3Constants = new ConstantList<Vector3D>();
			_float4Constants = new ConstantList<Vector4D>();
			_float4x4Constants = new ConstantList<Matrix>();
			_sampler2DConstants = new ConstantList<Texture>();

			// The field is assigned directly rather than through the Transform setter, so no
			// constant is written and no backend hook runs here. Color and depth writing and depth
			// testing start enabled, and the stencil options keep their default values.
			p_transform = Matrix.Identity;
			p_colorWritingEnabled = true;
			p_depthWritingEnabled = true;
			p_depthTestingEnabled = true;
			p_stencilWriteMask = 0xFF;
			p_stencilTestMask = 0xFF;

			Window = win;

			// These three poppers are shared by all pushes for the lifetime of the manager.
			_transformPopper = new TransformPopper(this);
			_clipperPopper = new ClipperPopper(this);
			_rtPopper = new RenderTargetPopper(this);

			// These are virtual calls made from the base constructor. A backend override therefore
			// runs before the derived class's own constructor body and must not rely on fields
			// that body sets.
			OptimizeCustomPrimitive<Vert>();
			OptimizeCustomPrimitive<Seg>();
			OptimizeCustomPrimitive<Tri>();
			OptimizeCustomPrimitive<Quad>();
		}
		#endregion
		#region Protected Methods
		protected void InitDefaultShader() {
			// Compiles the embedded default shader with entry points "vert" and "pix". The
			// serialization code below treats the same two names as the defaults for any shader.
			DefaultShader = CreateShader(HalflingCore.Properties.Resources.DefaultShader, "vert", "pix");
			// Goes through the Shader setter, so the backend is told about the change and the new
			// shader receives all its constants.
			Shader = DefaultShader;

			// Resets the builtin texture and color constants so that drawing starts untextured and
			// untinted.
			Texture = null;
			Color = Color.White;
		}
		#endregion
		#region Virtual Methods
		/// <summary>Performs any necessary optimization for the specified custom primitive, giving the opportunity to maximize data layout efficiency, skip step, etc.</summary>
		public virtual void OptimizeCustomPrimitive<T>() where T : struct, ICustomPrimitive { }
		#endregion
		#region Protected Virtual Methods
		/// <summary>Releases resources owned by this object.</summary>
		/// <param name="disposing">True if this method was invoked explicitly; false if this method was invoked by a destructor.</param>
		protected virtual void Dispose(bool disposing) { }
		#endregion
		#region Methods

		#region Drawing

		public void Draw<T>(GraphicsArray<T> array) where T : struct, ICustomPrimitive {
			if (array == null)
				throw new ArgumentNullException("array");

			// Draws every element by delegating to the range overload, from index 0 for array.Size
			// elements.
			Draw(array, 0, array.Size);
		}
		/// <summary>Renders the specified renderable object.</summary>
		public void Draw(IRenderable obj) {
			if (obj == null)
				throw new ArgumentNullException("obj");

			// The object draws itself through this manager. That lets it use the stacks and state
			// setters here.
			obj.Draw(this);
		}
		#endregion
		#region Miscellaneous
		public void Clear() {
			// Black color, depth 1.0 and stencil 0 are the defaults used by all four parameterless
			// clear methods.
			Clear(Color.Black, 1.0f, 0);
		}
		public void ClearColorBuffer() {
			ClearColorBuffer(Color.Black);
		}
		public void ClearDepthBuffer() {
			ClearDepthBuffer(1.0f);
		}
		public void ClearStencilBuffer() {
			ClearStencilBuffer(0);
		}
		#endregion

		#region Transform State, Viewport, Render Target Pushing/Popping
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public TransformPopper PushTransform() {
			// Saves the current transform without changing it. Changes made inside the using block
			// are then undone on dispose.
			_transformStack.Push(Transform);

			return _transformPopper;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public TransformPopper PushTransform(Matrix multiplyWith) {
			_transformStack.Push(Transform);
			// The new transform is the old one multiplied by multiplyWith, with the argument on
			// the right. Nested pushes therefore accumulate in the order they are made.
			Transform *= multiplyWith;

			return _transformPopper;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void PopTransform() {
			// Stack.Pop throws InvalidOperationException when nothing was pushed, so each pop
			// needs an earlier push.
			Transform = _transformStack.Pop();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ClipperPopper PushClipper() {
			_clipperStack.Push(Clipper);

			return _clipperPopper;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ClipperPopper PushClipper(IntRect intersectWith) {
			// The saved value may be null, and popping it later turns clipping off again.
			_clipperStack.Push(Clipper);

			// With an existing clip the new clip is the overlap of the two. With no overlap the
			// empty IntRect.Zero is used rather than null, because null would turn clipping off.
			// With no existing clip the argument is used as it is.
			if (Clipper != null)
				Clipper = Clipper.GetValueOrDefault().FindIntersection(intersectWith).GetValueOrDefault(IntRect.Zero);
			else
				Clipper = intersectWith;

			return _clipperPopper;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void PopClipper() {
			Clipper = _clipperStack.Pop();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public RenderTargetPopper PushRenderTarget() {
			_rtStack.Push(RenderTarget);

			return _rtPopper;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public RenderTargetPopper PushRenderTarget(RenderTarget replaceWith) {
			_rtStack.Push(RenderTarget);
			// replaceWith may be null, which selects the window until the pop.
			RenderTarget = replaceWith;

			return _rtPopper;
		}
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public void PopRenderTarget() {
			RenderTarget = _rtStack.Pop();
		}
		#endregion

		#region Constants

		public void SetConstants(ShaderConstantCollection constants) {
			if (constants == null)
				throw new ArgumentNullException("constants");

			// While suppressed, values go straight into the tables with no comparison and no
			// backend call. The caller is expected to run RefreshShaderConstants afterwards, which
			// sends them all at once.
			if (_suppressConstantRefreshing) {
				if (constants.BoolConstants.Count > 0) {
					foreach (var pair in constants.BoolConstants.FastEnumerable)
						_boolConstants[pair.Key] = pair.Value;
				}
				if (constants.IntConstants.Count > 0) {
					foreach (var pair in constants.IntConstants.FastEnumerable)
						_intConstants[pair.Key] = pair.Value;
				}
				if (constants.FloatConstants.Count > 0) {
					foreach (var pair in constants.FloatConstants.FastEnumerable)
						_floatConstants[pair.Key] = pair.Value;
				}
				if (constants.Float2Constants.Count > 0) {
					foreach (var pair in constants.Float2Constants.FastEnumerable)
						_float2Constants[pair.Key] = pair.Value;
				}
				if (constants.Float3Constants.Count > 0) {
					foreach (var pair in constants.Float3Constants.FastEnumerable)
						_float3Constants[pair.Key] = pair.Value;
				}
				if (constants.Float4Constants.Count > 0) {
					foreach (var pair in constants.Float4Constants.FastEnumerable)
						_float4Constants[pair.Key] = pair.Value;
				}
				if (constants.Float4x4Constants.Count > 0) {
					foreach (var pair in constants.Float4x4Constants.FastEnumerable)
						_float4x4Constants[pair.Key] = pair.Value;
				}
				if (constants.Sampler2DConstants.Count > 0) {
					foreach (var pair in constants.Sampler2DConstants.FastEnumerable)
						_sampler2DConstants[pair.Key] = pair.Value;
				}
			} else {
				// Normal path: each value goes through its typed setter. That setter skips
				// unchanged values and notifies the backend only for constants the current shader
				// declares.
				if (constants.BoolConstants.Count > 0) {
					foreach (var pair in constants.BoolConstants.FastEnumerable)
						SetBool            (pair.Key, pair.Value);
				}
				if (constants.IntConstants.Count > 0) {
					foreach (var pair in constants.IntConstants.FastEnumerable)
						SetInt             (pair.Key, pair.Value);
				}
				if (constants.FloatConstants.Count > 0) {
					foreach (var pair in constants.FloatConstants.FastEnumerable)
						SetFloat           (pair.Key, pair.Value);
				}
				if (constants.Float2Constants.Count > 0) {
					foreach (var pair in constants.Float2Constants.FastEnumerable)
						SetFloat2          (pair.Key, pair.Value);
				}
				if (constants.Float3Constants.Count > 0) {
					foreach (var pair in constants.Float3Constants.FastEnumerable)
						SetFloat3          (pair.Key, pair.Value);
				}
				if (constants.Float4Constants.Count > 0) {
					foreach (var pair in constants.Float4Constants.FastEnumerable)
						SetFloat4          (pair.Key, pair.Value);
				}
				if (constants.Float4x4Constants.Count > 0) {
					foreach (var pair in constants.Float4x4Constants.FastEnumerable) {
						// Copied to a local because a ref argument needs a variable, and the
						// pair's Value property cannot be passed by ref.
						Matrix val = pair.Value;
						SetFloat4x4        (pair.Key, ref val);
					}
				}
				if (constants.Sampler2DConstants.Count > 0) {
					foreach (var pair in constants.Sampler2DConstants.FastEnumerable)
						SetSampler2D       (pair.Key, pair.Value);
				}
			}
		}
		/// <summary>
		/// Unlike the ID-based setters, this one is given the owning shader inside the
		/// ShaderConstant. It notifies the backend only when that shader is the current one. The
		/// value is unboxed to the type's own CLR type, so for example a boxed int passed for a
		/// Float constant throws InvalidCastException.
		/// </summary>
		public void SetConstant(ShaderConstant constant, object value) {
			if (constant == null)
				throw new ArgumentNullException("constant");

			switch (constant.Type) {
				case ShaderConstantType.Bool: {
					bool val = (bool) value;
					// Unchanged values are skipped, which also avoids a redundant backend update.
					if (val != _boolConstants[constant.ID]) {
						_boolConstants[constant.ID] = val;

						if (!_suppressConstantRefreshing && (Shader == constant.Shader))
							OnCurrentBoolConstantChanged(constant, val);
					}
					break;
				}
				case ShaderConstantType.Int: {
					int val = (int) value;
					if (val != _intConstants[constant.ID]) {
						_intConstants[constant.ID] = val;

						if (!_suppressConstantRefreshing && (Shader == constant.Shader))
							OnCurrentIntConstantChanged(constant, val);
					}
					break;
				}
				case ShaderConstantType.Float: {
					float val = (float) value;
					if (val != _floatConstants[constant.ID]) {
						_floatConstants[constant.ID] = val;

						if (!_suppressConstantRefreshing && (Shader == constant.Shader))
							OnCurrentFloatConstantChanged(constant, val);
					}
					break;
				}
				case ShaderConstantType.Float2: {
					Vector2D val = (Vector2D) value;
					if (val != _float2Constants[constant.ID]) {
						_float2Constants[constant.ID] = val;

						if (!_suppressConstantRefreshing && (Shader == constant.Shader))
							OnCurrentFloat2ConstantChanged(constant, val);
					}
					break;
				}
				case ShaderConstantType.Float3: {
					Vector3D val = (Vector3D) value;
					if (val != _float3Constants[constant.ID]) {
						_float3Constants[constant.ID] = val;

						if (!_suppressConstantRefreshing && (Shader == constant.Shader))
							OnCurrentFloat3ConstantChanged (constant, val);
					}
					break;
				}
				case ShaderConstantType.Float4: {
					Vector4D val = (Vector4D) value;
					if (val != _float4Constants[constant.ID]) {
						_float4Constants[constant.ID] = val;

						if (!_suppressConstantRefreshing && (Shader == constant.Shader))
							OnCurrentFloat4ConstantChanged(constant, val);
					}
					break;
				}
				case ShaderConstantType.Float4x4: {
					// The matrix is unboxed into a local so that it can be passed by ref to the
					// hook.
					Matrix val = (Matrix) value;
					if (val != _float4x4Constants[constant.ID]) {
						_float4x4Constants[constant.ID] = val;

						if (!_suppressConstantRefreshing && (Shader == constant.Shader))
							OnCurrentFloat4x4ConstantChanged(constant, ref val);
					}
					break;
				}
				case ShaderConstantType.Sampler2D: {
					Texture val = (Texture) value;
					// Textures are compared by reference, not by content.
					if (!ReferenceEquals(val, _sampler2DConstants[constant.ID])) {
						_sampler2DConstants[constant.ID] = val;

						if (!_suppressConstantRefreshing && (Shader == constant.Shader))
							OnCurrentSampler2DConstantChanged(constant, val);
					}
					break;
				}
				default:
					// Reached only for a ShaderConstantType value that none of the cases above
					// handle.
					throw new InvalidOperationException(string.Format("Unknown ShaderConstantType '{0}'.", constant.Type));
			}
		}
		public void SetConstant(string constantName, ShaderConstantType constantType, object value) {
			// Resolves the name to its ID for the given type, then follows the typed ID path.
			SetConstant(ShaderConstantID.Lookup(constantName, constantType), constantType, value);
		}
		public void SetConstant(ShaderConstantID constantID, ShaderConstantType constantType, object value) {
			// Dispatches on the caller's declared type rather than on a ShaderConstant. The
			// notification is then decided by the current shader's TryGetConstant, as in the typed
			// setters.
			switch (constantType) {
				case ShaderConstantType.Bool: {
					SetBool(constantID, (bool) value);
					break;
				}
				case ShaderConstantType.Int: {
					SetInt(constantID, (int) value);
					break;
				}
				case ShaderConstantType.Float: {
					SetFloat(constantID, (float) value);
					break;
				}
				case ShaderConstantType.Float2: {
					SetFloat2(constantID, (Vector2D) value);
					break;
				}
				case ShaderConstantType.Float3: {
					SetFloat3(constantID, (Vector3D) value);
					break;
				}
				case ShaderConstantType.Float4: {
					SetFloat4(constantID, (Vector4D) value);
					break;
				}
				case ShaderConstantType.Float4x4: {
					Matrix val = (Matrix) value;
					SetFloat4x4(constantID, ref val);
					break;
				}
				case ShaderConstantType.Sampler2D: {
					SetSampler2D(constantID, (Texture) value);
					break;
				}
				default:
					throw new ArgumentException(string.Format("Unknown ShaderConstantType '{0}'.", constantType), "constantType");
			}
		}
		
		public object GetConstant(ShaderConstant constant) {
			if (constant == null)
				throw new ArgumentNullException("constant");

			// Uses the constant's own ID and type. The owning shader plays no part, so the value
			// comes from the shared table.
			return GetConstant(constant.ID, constant.Type);
		}
		public object GetConstant(string constantName, ShaderConstantType constantType) {
			return GetConstant(ShaderConstantID.Lookup(constantName, constantType), constantType);
		}
		public object GetConstant(ShaderConstantID constantID, ShaderConstantType constantType) {
			// The value is boxed. A type that was never set returns default for its kind, such as
			// false, 0 or null.
			switch (constantType) {
				case ShaderConstantType.Bool:
					return GetBool(constantID);
				case ShaderConstantType.Int:
					return GetInt(constantID);
				case ShaderConstantType.Float:
					return GetFloat(constantID);
				case ShaderConstantType.Float2:
					return GetFloat2(constantID);
				case ShaderConstantType.Float3:
					return GetFloat3(constantID);
				case ShaderConstantType.Float4:
					return GetFloat4(constantID);
				case ShaderConstantType.Float4x4:
					return GetFloat4x4(constantID);
				case ShaderConstantType.Sampler2D:
					return GetSampler2D(constantID);
				default:
					throw new ArgumentException(string.Format("Unknown ShaderConstantType '{0}'.", constantType), "constantType");
			}
		}
		
		public void SetBool(string constantName, bool value) {
			SetBool(ShaderConstantID.Lookup(constantName, ShaderConstantType.Bool), value);
		}
		public void SetBool(ShaderConstantID constantID, bool value) {
			// The value is stored even when the current shader lacks this constant. A shader that
			// later becomes current receives it through RefreshShaderConstants.
			if (value != _boolConstants[constantID]) {
				_boolConstants[constantID] = value;

				ShaderConstant constant;
				// When not suppressed, this expects a current Shader to call TryGetConstant on.
				// The backend is told only if that shader declares a Bool constant with this ID.
				if (!_suppressConstantRefreshing && Shader.TryGetConstant(constantID, ShaderConstantType.Bool, out constant))
					OnCurrentBoolConstantChanged(constant, value);
			}
		}
		public bool GetBool(string constantName) {
			return _boolConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Bool)];
		}
		public bool GetBool(ShaderConstantID constantID) {
			// IDs outside the table's current size read as false instead of throwing.
			return _boolConstants[constantID];
		}

		public void SetInt(string constantName, int value) {
			SetInt(ShaderConstantID.Lookup(constantName, ShaderConstantType.Int), value);
		}
		public void SetInt(ShaderConstantID constantID, int value) {
			// The same compare, store and notify pattern as SetBool, for int constants.
			if (value != _intConstants[constantID]) {
				_intConstants[constantID] = value;

				ShaderConstant constant;
				if (!_suppressConstantRefreshing && Shader.TryGetConstant(constantID, ShaderConstantType.Int, out constant))
					OnCurrentIntConstantChanged(constant, value);
			}
		}
		public int GetInt(string constantName) {
			return _intConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Int)];
		}
		public int GetInt(ShaderConstantID constantID) {
			return _intConstants[constantID];
		}

		public void SetFloat(string constantName, float value) {
			SetFloat(ShaderConstantID.Lookup(constantName, ShaderConstantType.Float), value);
		}
		public void SetFloat(ShaderConstantID constantID, float value) {
			// Compared with !=. A NaN value therefore always counts as changed and is always
			// stored and sent.
			if (value != _floatConstants[constantID]) {
				_floatConstants[constantID] = value;

				ShaderConstant constant;
				if (!_suppressConstantRefreshing && Shader.TryGetConstant(constantID, ShaderConstantType.Float, out constant))
					OnCurrentFloatConstantChanged(constant, value);
			}
		}
		public float GetFloat(string constantName) {
			return _floatConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Float)];
		}
		public float GetFloat(ShaderConstantID constantID) {
			return _floatConstants[constantID];
		}

		public void SetFloat2(string constantName, float x, float y) {
			// The component overloads only build the vector and forward to the vector overloads.
			SetFloat2(constantName, new Vector2D(x, y));
		}
		public void SetFloat2(ShaderConstantID constantID, float x, float y) {
			SetFloat2(constantID, new Vector2D(x, y));
		}
		public void SetFloat2(string constantName, Vector2D value) {
			SetFloat2(ShaderConstantID.Lookup(constantName, ShaderConstantType.Float2), value);
		}
		public void SetFloat2(ShaderConstantID constantID, Vector2D value) {
			// Vector comparison: the value is stored and sent only when the new vector differs
			// from the stored one.
			if (value != _float2Constants[constantID]) {
				_float2Constants[constantID] = value;

				ShaderConstant constant;
				if (!_suppressConstantRefreshing && Shader.TryGetConstant(constantID, ShaderConstantType.Float2, out constant))
					OnCurrentFloat2ConstantChanged(constant, value);
			}
		}
		public Vector2D GetFloat2(string constantName) {
			return _float2Constants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Float2)];
		}
		public Vector2D GetFloat2(ShaderConstantID constantID) {
			return _float2Constants[constantID];
		}

		public void SetFloat3(string constantName, float x, float y, float z) {
			SetFloat3(constantName, new Vector3D(x, y, z));
		}
		public void SetFloat3(ShaderConstantID constantID, float x, float y, float z) {
			SetFloat3(constantID, new Vector3D(x, y, z));
		}
		public void SetFloat3(string constantName, Vector3D value) {
			SetFloat3(ShaderConstantID.Lookup(constantName, ShaderConstantType.Float3), value);
		}
		public void SetFloat3(ShaderConstantID constantID, Vector3D value) {
			if (value != _float3Constants[constantID]) {
				_float3Constants[constantID] = value;

				ShaderConstant constant;
				if (!_suppressConstantRefreshing && Shader.TryGetConstant(constantID, ShaderConstantType.Float3, out constant))
					OnCurrentFloat3ConstantChanged(constant, value);
			}
		}
		public Vector3D GetFloat3(string constantName) {
			return _float3Constants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Float3)];
		}
		public Vector3D GetFloat3(ShaderConstantID constantID) {
			return _float3Constants[constantID];
		}

		public void SetFloat4(string constantName, float x, float y, float z, float w) {
			SetFloat4(constantName, new Vector4D(x, y, z, w));
		}
		public void SetFloat4(ShaderConstantID constantID, float x, float y, float z, float w) {
			SetFloat4(constantID, new Vector4D(x, y, z, w));
		}
		public void SetFloat4(string constantName, Vector4D value) {
			SetFloat4(ShaderConstantID.Lookup(constantName, ShaderConstantType.Float4), value);
		}
		public void SetFloat4(ShaderConstantID constantID, Vector4D value) {
			// Color is stored through this setter under its builtin ID, so the same change rule
			// applies to it.
			if (value != _float4Constants[constantID]) {
				_float4Constants[constantID] = value;

				ShaderConstant constant;
				if (!_suppressConstantRefreshing && Shader.TryGetConstant(constantID, ShaderConstantType.Float4, out constant))
					OnCurrentFloat4ConstantChanged(constant, value);
			}
		}
		public Vector4D GetFloat4(string constantName) {
			return _float4Constants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Float4)];
		}
		public Vector4D GetFloat4(ShaderConstantID constantID) {
			return _float4Constants[constantID];
		}

		/// <summary>
		/// The matrix is passed by ref so that it is not copied on each call. This method does not
		/// modify it.
		/// </summary>
		public void SetFloat4x4(string constantName, ref Matrix value) {
			SetFloat4x4(ShaderConstantID.Lookup(constantName, ShaderConstantType.Float4x4), ref value);
		}
		public void SetFloat4x4(ShaderConstantID constantID, ref Matrix value) {
			// The Transform setter also ends up here, so the transform is resent only when the
			// current shader declares the Transform constant.
			if (value != _float4x4Constants[constantID]) {
				_float4x4Constants[constantID] = value;

				ShaderConstant constant;
				if (!_suppressConstantRefreshing && Shader.TryGetConstant(constantID, ShaderConstantType.Float4x4, out constant))
					OnCurrentFloat4x4ConstantChanged(constant, ref value);
			}
		}
		/// <summary>
		/// The by-value overloads copy the matrix into the parameter and then pass that copy by
		/// ref.
		/// </summary>
		public void SetFloat4x4(string constantName, Matrix value) {
			SetFloat4x4(constantName, ref value);
		}
		public void SetFloat4x4(ShaderConstantID constantID, Matrix value) {
			SetFloat4x4(constantID, ref value);
		}
		public Matrix GetFloat4x4(string constantName) {
			return _float4x4Constants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Float4x4)];
		}
		public Matrix GetFloat4x4(ShaderConstantID constantID) {
			return _float4x4Constants[constantID];
		}

		public void SetSampler2D(string constantName, Texture value) {
			SetSampler2D(ShaderConstantID.Lookup(constantName, ShaderConstantType.Sampler2D), value);
		}
		public void SetSampler2D(ShaderConstantID constantID, Texture value) {
			// Compared by reference, as in the ShaderConstant-based setter. Assigning null counts
			// as a change when a texture was set.
			if (!ReferenceEquals(value, _sampler2DConstants[constantID])) {
				_sampler2DConstants[constantID] = value;

				ShaderConstant constant;
				if (!_suppressConstantRefreshing && Shader.TryGetConstant(constantID, ShaderConstantType.Sampler2D, out constant))
					OnCurrentSampler2DConstantChanged(constant, value);
			}
		}
		public Texture GetSampler2D(string constantName) {
			return _sampler2DConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Sampler2D)];
		}
		public Texture GetSampler2D(ShaderConstantID constantID) {
			return _sampler2DConstants[constantID];
		}
		#endregion

		#region Material
		/// <summary>
		/// Applies a material's shader, texture, color, constants and blend mode in one step. A
		/// null material restores the default state.
		/// </summary>
		public void SetToMaterial(IMaterial material) {
			if (material != null) {
				Shader shader = material.Shader;
				// Switching shaders is done as a batch. The shader setter skips its refresh while
				// suppressed, the material values only fill the tables, and one
				// RefreshShaderConstants call at the end sends every constant of the new shader.
				if (shader != Shader) {
					_suppressConstantRefreshing = true;

					Shader = material.Shader;

					Texture = material.Texture;
					Color = material.Color;

					if (material.ShaderConstants != null)
						SetConstants(material.ShaderConstants);

					// The flag is cleared before the refresh, so later individual changes notify
					// the backend normally again.
					_suppressConstantRefreshing = false;

					RefreshShaderConstants(Shader);
				} else {
					// The shader is unchanged, so each setter compares and notifies on its own.
					// Only values that really differ reach the backend.
					Texture = material.Texture;
					Color = material.Color;

					if (material.ShaderConstants != null)
						SetConstants(material.ShaderConstants);
				}

				// Applied in both branches. A shader switch does not affect the blend mode.
				TargetBlendMode = material.TargetBlendMode;
			} else {
				// Null goes through the setter and selects DefaultShader. White color and alpha
				// blending complete the default state.
				Shader = null;

				Texture = null;
				Color = Color.White;

				TargetBlendMode = TargetBlendMode.BlendAlpha;
			}
		}
		#endregion

		#region Projecting

		public virtual Vector3D WorldPointToScreenPoint(Vector3D v) {
			// The point is moved from world space into the -1 to 1 range by the current transform.
			Vector3D wsp = Transform.Transform(v, true);
			// Maps x from -1..1 to 0..width. For an 800 pixel width, x = 0 becomes (0 + 1) * 400 =
			// 400, the center.
			wsp.X = (wsp.X + 1f) * (CurrentRenderSize.X / 2f);
			// Y is flipped so that +1 maps to row 0 at the top. For a 600 pixel height, y = 1
			// gives (-1 + 1) * 300 = 0.
			wsp.Y = (-wsp.Y + 1f) * (CurrentRenderSize.Y / 2f);
			return wsp;
		}
		public virtual Vector3D ScreenPointToWorldPoint(Vector3D v) {
			// The inverse of the mapping above. For an 800 pixel width, x = 400 gives 400 / 400 -
			// 1 = 0.
			v.X = (v.X / (CurrentRenderSize.X / 2f)) - 1f;
			// Undoes the y flip. For a 600 pixel height, y = 0 gives -((0 / 300) - 1) = 1, the top
			// edge.
			v.Y = -((v.Y / (CurrentRenderSize.Y / 2f)) - 1f);

			Matrix m = Transform;
			// The transform is inverted again on every call, because its value may have changed
			// since the last call.
			m     = m.Invert();

			return m.Transform(v, true);
		}

		#endregion

		#region IGraphicsFactory Members
		Texture ITextureFactory.Create(string filename, TextureSampleMode sampleMode, TextureUVMode uvMode, int mipLevels, IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha) {
			// Explicit interface implementations. They are reachable only through an interface
			// reference and forward unchanged to the backend's CreateTexture overloads.
			return CreateTexture(filename, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha);
		}
		Texture ITextureFactory.Create(Bitmap bmp, TextureSampleMode sampleMode, TextureUVMode uvMode, int mipLevels, IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha) {
			return CreateTexture(bmp, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha);
		}
		Texture ITextureFactory.Create(Fast2DArray<IntColor> array, TextureSampleMode sampleMode, TextureUVMode uvMode, int mipLevels, IntColor colorKey, bool fixTransparentColors, bool preMultiplyByAlpha) {
			return CreateTexture(array, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha);
		}
		Texture ITextureFactory.Create(IntVector2D size, TextureSampleMode sampleMode, TextureUVMode uvMode, int mipLevels) {
			return CreateTexture(size, sampleMode, uvMode, mipLevels);
		}

		Shader IShaderFactory.Create(string filename, string vertexEntryPoint, string pixelEntryPoint) {
			// Forwards to the backend's CreateShader with the caller's entry points.
			return CreateShader(filename, vertexEntryPoint, pixelEntryPoint);
		}
		Shader IShaderFactory.Create(byte[] textBytes, string vertexEntryPoint, string pixelEntryPoint) {
			return CreateShader(textBytes, vertexEntryPoint, pixelEntryPoint);
		}
		#endregion

		#region IDisposable
		public void Dispose() {
			// Runs the backend's release logic with disposing set to true.
			Dispose(true);
		}
		#endregion

		#region Utility
		public Rect GetCurrentViewRect() {
			// Finds the world-space rectangle that is visible through the current clip, or through
			// the whole render area when there is no clip.
			Vector2D size = (Vector2D) CurrentRenderSize;
			Rect r = (Rect) (Clipper ?? new IntRect(IntVector2D.Zero, CurrentRenderSize));
			// Pixel coordinates are scaled into the -1 to 1 range. For an 800x600 area, k is
			// (2/800, 2/600), so the full area runs from location -1 with size 2 on both axes.
			Vector2D k = 2 / size;

			r.Location = k * r.Location - Vector2D.One;
			r.Size = k * r.Size;

			// The four corners are moved back through the inverse transform one by one, because a
			// rotated transform would not keep the rectangle's edges aligned.
			var inv = Transform.Invert();
			Vector2D p1 = inv.Transform(r.TopLeft, true);
			Vector2D p2 = inv.Transform(r.TopRight, true);
			Vector2D p3 = inv.Transform(r.BottomLeft, true);
			Vector2D p4 = inv.Transform(r.BottomRight, true);

			// Returns the axis-aligned box around all four moved corners.
			return Rect.BoundPoints(p1, p2, p3, p4);
		}
		#endregion

		#region IObjectTextSerializer
		private bool CanWrite(Type type) {
			if (type == null)
				throw new ArgumentNullException("type");

			// Writing accepts Texture, Shader and types derived from them, while CanRead below
			// matches the two types exactly.
			return typeof(Texture).IsAssignableFrom(type) || typeof(Shader).IsAssignableFrom(type);
		}
		bool IObjectTextSerializer.CanWrite(Type type) {
			return CanWrite(type);
		}
		bool IGenericSerializer.CanWrite(Type type) {
			return CanWrite(type);
		}
		void IGenericSerializer.Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker) {
			if (writer == null)
				throw new ArgumentNullException("writer");

			if (type == null)
				throw new ArgumentNullException("type");

			// A null texture is written as an empty File entry and nothing else.
			if (typeof(Texture).IsAssignableFrom(type)) {
				Texture tex      = (Texture) obj;

				// A texture whose create parameters convert to a null path is rejected. Only
				// textures with a path can be written as a reference.
				string  filePath = (tex != null) ? (string) (Path) tex.CreateParams.FilePath : "";
				if (filePath == null)
					throw new SerializeException("Cannot serialize the path of a Texture that was not originally created from a file.");

				if (filePath == "")
					writer.Write("File", "");
				else
					writer.Write("File", (Path) filePath);
				// The creation parameters are written only when a path exists, so a null or
				// pathless texture produces just the File entry.
				if (filePath != "") {
					writer.Write("SampleMode", tex != null ? tex.SampleMode : TextureSampleMode.Linear);
					writer.Write("UVMode", tex != null ? tex.UVMode : default(TextureUVMode));

					int mipLevels = (tex != null && tex.MipLevels != Texture.GetMipLevelsForSize(tex.ActualSize)) ? tex.MipLevels : 0;
					writer.Write("MipLevels", (tex != null) ? tex.MipLevels : mipLevels);

					// The color key is written as a Color, not as an IntColor.
					writer.Write("ColorKey", (tex != null) ? (Color) tex.CreateParams.ColorKey : Color.Zero);
					writer.Write("FixTransparentColors", tex?.CreateParams.FixTransparentColors ?? false);
					writer.Write("PreMultiplyByAlpha", tex?.CreateParams.PreMultiplyByAlpha ?? false);
				}
			} else if (typeof(Shader).IsAssignableFrom(type)) {
				Shader shader = (Shader) obj;

				// A null shader is written as an empty path, and a non-null shader whose path
				// converts to null is rejected.
				string filePath = (shader != null) ? (string) (Path) shader.FilePath : "";
				if (filePath == null)
					throw new SerializeException("Cannot serialize the path of a Shader that was not originally created from a file.");

				// The File entry is always written for a shader, even when it is empty.
				writer.Write("File", (Path) filePath);

				if (filePath != "") {
					writer.Write("VertexEntryPoint", shader.VertexEntryPoint);
					writer.Write("PixelEntryPoint", shader.PixelEntryPoint);
				}
			}
		}
		void IObjectTextSerializer.Write(ObjectTextSerializer s, INode node, object obj, Type type, ProgressTracker progressTracker) {
			if (s == null)
				throw new ArgumentNullException("s");

			if (node == null)
				throw new ArgumentNullException("node");

			if (type == null)
				throw new ArgumentNullException("type");

			// The object-text form is compact. A plain field holds just the path when every
			// texture setting is at its default. Otherwise a group is written with only the
			// non-default entries plus any entries the group already contains, so that existing
			// keys are kept up to date.
			if (typeof(Texture).IsAssignableFrom(type)) {
				Texture           tex             = (Texture) obj;
				string filePath  = (tex != null) ? (string) (Path) tex.CreateParams.FilePath : "";
				if (filePath == null)
					throw new SerializeException("Cannot serialize the path of a Texture that was not originally created from a file.");
				// Zero is written whenever the texture's MipLevels equals
				// Texture.GetMipLevelsForSize(ActualSize). Any other count is written as it is.
				int               mipLevels       = (tex != null && tex.MipLevels != Texture.GetMipLevelsForSize(tex.ActualSize)) ? tex.MipLevels : 0;

				if (node is Field) {
					// Null and all-default textures fit in a single field, so the node keeps its
					// short form.
					if (tex == null || ((Color) tex.CreateParams.ColorKey == Color.Zero && !tex.CreateParams.FixTransparentColors &&
						!tex.CreateParams.PreMultiplyByAlpha                    && tex.SampleMode == TextureSampleMode.Linear &&
						tex.UVMode == default(TextureUVMode)                    && mipLevels == 0)) {
						s.Write(node, (Path) filePath);
						return;
					}
				}

				var grp = node as Group;
				// A node that is not a group is passed to Group.Replace, and the result becomes
				// the group to write the entries into.
				if (grp == null)
					grp = Group.Replace(node);

				// An empty path is written only when the group already has a File entry.
				if (filePath != "" || grp.Contains("File"))
					s.Write(grp, "File", (Path) filePath);

				if (tex != null) {
					// Each entry is written when its value is not the default or when the group
					// already contains it, so an existing value is updated rather than left stale.
					if (tex.SampleMode != TextureSampleMode.Linear || grp.Contains("SampleMode"))
						s.Write(grp, "SampleMode", tex.SampleMode);
					if (tex.UVMode != default(TextureUVMode) || grp.Contains("UVMode"))
						s.Write(grp, "UVMode", tex.UVMode);
					if (mipLevels != 0 || grp.Contains("MipLevels"))
						s.Write(grp, "MipLevels", mipLevels);
					if ((Color) tex.CreateParams.ColorKey != Color.Zero || grp.Contains("ColorKey"))
						s.Write(grp, "ColorKey", tex.CreateParams.ColorKey);
					if (tex.CreateParams.FixTransparentColors || grp.Contains("FixTransparentColors"))
						s.Write(grp, "FixTransparentColors", tex.CreateParams.FixTransparentColors);
					if (tex.CreateParams.PreMultiplyByAlpha || grp.Contains("PreMultiplyByAlpha"))
						s.Write(grp, "PreMultiplyByAlpha", tex.CreateParams.PreMultiplyByAlpha);
				}
			} else if (typeof(Shader).IsAssignableFrom(type)) {
				Shader shader   = (Shader) obj;
				string filePath  = (shader != null) ? (string) (Path) shader.FilePath : "";
				if (filePath == null)
					throw new SerializeException("Cannot serialize the path of a Shader that was not originally created from a file.");

				// "vert" and "pix" are the default entry points used by InitDefaultShader. A
				// shader that uses both can be written as just its path.
				if (node is Field && (shader == null || (
					shader.VertexEntryPoint == "vert" && shader.PixelEntryPoint == "pix"))) {
					s.Write(node, (Path) filePath);
					return;
				}

				var grp = node as Group;
				if (grp == null)
					grp = Group.Replace(node);

				// As for textures, an empty path is written only when a File entry already exists.
				if (filePath != "" || grp.Contains("File"))
					s.Write(grp, "File", (Path) filePath);
				if (shader != null) {
					// Entry points are written only when they differ from the defaults or when the
					// group already has them.
					if (shader.VertexEntryPoint != "vert" || grp.Contains("VertexEntryPoint"))
						s.Write(grp, "VertexEntryPoint", shader.VertexEntryPoint);
					if (shader.PixelEntryPoint != "pix" || grp.Contains("PixelEntryPoint"))
						s.Write(grp, "PixelEntryPoint", shader.PixelEntryPoint);
				}
			}
		}
		#endregion

		#region IObjectTextDeserializer
		private bool CanRead(Type type) {
			if (type == null)
				throw new ArgumentNullException("type");

			// Only the exact types are readable, while writing also accepts derived types.
			return (type == typeof(Texture)) || (type == typeof(Shader));
		}
		bool IObjectTextDeserializer.CanRead(Type type) {
			return CanRead(type);
		}
		bool IGenericDeserializer.CanRead(Type type) {
			return CanRead(type);
		}
		object IGenericDeserializer.Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker) {
			if (reader == null)
				throw new ArgumentNullException("reader");

			if (type == null)
				throw new ArgumentNullException("type");

			// Reads back the names the generic Write uses. When the path is missing or empty the
			// other entries are not read at all.
			if (type == typeof(Texture)) {
				string filePath = reader.Read<string>("File");
				if (!string.IsNullOrEmpty(filePath)) {
					TextureSampleMode sampleMode     = reader.Read<TextureSampleMode>("SampleMode");
					TextureUVMode     uvMode         = reader.Read<TextureUVMode>    ("UVMode");
					int               mipLevels      = reader.Read<int>              ("MipLevels");
					IntColor          colorKey       = reader.Read<IntColor>         ("ColorKey");
					bool              fixTransparent = reader.Read<bool>             ("FixTransparentColors");
					bool              preMultiply    = reader.Read<bool>             ("PreMultiplyByAlpha");

					return CreateTexture(filePath, sampleMode, uvMode, mipLevels, colorKey, fixTransparent, preMultiply);
				} else
					return CreateTexture(filePath, TextureSampleMode.Linear, TextureUVMode.Clamp, 0, default(IntColor), false, false);
			} else if (type == typeof(Shader)) {
				string filePath = reader.Read<string>("File");
				if (!string.IsNullOrEmpty(filePath)) {
					string vertEntry = reader.Read<string>("VertexEntryPoint");
					string pixEntry  = reader.Read<string>("PixelEntryPoint");

					// Both entry points are read only when a path is present. Otherwise the shader
					// is created with "vert" and "pix".
					return CreateShader(filePath, vertEntry, pixEntry);
				} else
					return CreateShader(filePath, "vert", "pix");
			}

			// Reached for types other than the two that CanRead reports.
			return null;
		}
		object IObjectTextDeserializer.Read(ObjectTextSerializer s, INode node, Type type, ProgressTracker progressTracker) {
			if (s == null)
				throw new ArgumentNullException("s");

			if (node == null)
				throw new ArgumentNullException("node");

			if (type == null)
				throw new ArgumentNullException("type");

			if (type == typeof(Texture)) {
				// These are the values used for any entry the node does not contain.
				AbsolutePath filePath = null;
				TextureSampleMode sampleMode = TextureSampleMode.Linear;
				TextureUVMode uvMode = TextureUVMode.Clamp;
				int mipLevels = 0;
				IntColor colorKey = IntColor.Zero;
				bool fixTransparentColors = false;
				bool preMultiplyByAlpha = false;

				if (node is Field) {
					// The node is first read as a string to test for an empty path. Only a
					// non-empty path is converted to an AbsolutePath, and an empty one leaves
					// filePath null.
					string tmpFilePath = s.Read<string>(node);
					if (tmpFilePath != "")
						filePath = s.Read<AbsolutePath>(node);
				} else {
					// Any node that is not a Field is cast to Group. Another node kind throws
					// InvalidCastException.
					var grp = (Group)node;

					if (grp.Contains("File")) {
						string tmpFilePath = s.Read<string>(grp["File"]);
						if (tmpFilePath != "")
							filePath = s.Read<AbsolutePath>(grp["File"]);
					}
					if (grp.Contains("SampleMode"))
						sampleMode           = s.Read<TextureSampleMode>(grp["SampleMode"]);
					if (grp.Contains("UVMode"))
						uvMode               = s.Read<TextureUVMode>    (grp["UVMode"]);
					if (grp.Contains("MipLevels"))
						mipLevels            = s.Read<int>              (grp["MipLevels"]);
					if (grp.Contains("ColorKey"))
						colorKey             = s.Read<IntColor>         (grp["ColorKey"]);
					if (grp.Contains("FixTransparentColors"))
						fixTransparentColors = s.Read<bool>             (grp["FixTransparentColors"]);
					if (grp.Contains("PreMultiplyByAlpha"))
						preMultiplyByAlpha   = s.Read<bool>             (grp["PreMultiplyByAlpha"]);
				}
				// The path is converted through Path to a string before the texture is created,
				// and a null AbsolutePath from an empty entry is passed through the same
				// conversion.
				return CreateTexture((string) (Path) filePath, sampleMode, uvMode, mipLevels, colorKey, fixTransparentColors, preMultiplyByAlpha);
			} else if (type == typeof(Shader)) {
				AbsolutePath filePath = null;
				// Start as the defaults and are replaced only by entries that are present.
				string vertEntry = "vert";
				string pixEntry = "pix";

				if (node is Field) {
					string tmpFilePath = s.Read<string>(node);
					if (tmpFilePath != "")
						filePath = s.Read<AbsolutePath>(node);
				} else {
					var grp = (Group) node;

					if (grp.Contains("File")) {
						string tmpFilePath = s.Read<string>(grp["File"]);
						if (tmpFilePath != "")
							filePath = s.Read<AbsolutePath>(grp["File"]);
					}
					if (grp.Contains("VertexEntryPoint"))
						vertEntry = s.Read<string>(grp["VertexEntryPoint"]);
					if (grp.Contains("PixelEntryPoint"))
						pixEntry = s.Read<string>(grp["PixelEntryPoint"]);
				}
				// Creates the shader from the resolved path and whichever entry points were found.
				return CreateShader((string) (Path) filePath, vertEntry, pixEntry);
			}

			return null;
		}
		#endregion

		#region Internal Methods
		/// <summary>
		/// Sends every constant the shader declares, taking each value from the tables, to the
		/// backend. Constants never set are sent as default(T).
		/// </summary>
		protected void RefreshShaderConstants(Shader shader) {
			ShaderConstant constant;
			// The count is read once into i before the loop runs.
			for (int i = shader.Constants.Count, j = 0; j < i; ++j) {
				constant = shader.Constants[j];

				switch (constant.Type) {
					case ShaderConstantType.Bool:
						OnCurrentBoolConstantChanged    (constant, _boolConstants[constant.ID]);
						break;
					case ShaderConstantType.Int:
						OnCurrentIntConstantChanged     (constant, _intConstants[constant.ID]);
						break;
					case ShaderConstantType.Float:
						OnCurrentFloatConstantChanged   (constant, _floatConstants[constant.ID]);
						break;
					case ShaderConstantType.Float2:
						OnCurrentFloat2ConstantChanged  (constant, _float2Constants[constant.ID]);
						break;
					case ShaderConstantType.Float3:
						OnCurrentFloat3ConstantChanged  (constant, _float3Constants[constant.ID]);
						break;
					case ShaderConstantType.Float4:
						OnCurrentFloat4ConstantChanged  (constant, _float4Constants[constant.ID]);
						break;
					case ShaderConstantType.Float4x4: {
						// Copied to a local because the hook takes the matrix by ref.
						Matrix val = _float4x4Constants[constant.ID];
						OnCurrentFloat4x4ConstantChanged(constant, ref val);
						break;
					}
					case ShaderConstantType.Sampler2D:
						OnCurrentSampler2DConstantChanged(constant, _sampler2DConstants[constant.ID]);
						break;
					default:
						// Thrown for any constant type the switch does not handle, stopping the
						// refresh at that constant.
						throw new InvalidOperationException(string.Format("Unknown ShaderConstantType '{0}'.", constant.Type));
				}
			}
		}
		protected void InvokeFrameBeginning() {
			// Raised only when at least one handler is subscribed, with the manager as sender.
			if (FrameBeginning != null)
				FrameBeginning(this, EventArgs.Empty);
		}
		protected void InvokeFrameBegun() {
			if (FrameBegun != null)
				FrameBegun(this, EventArgs.Empty);
		}
		protected void InvokeFrameEnding() {
			if (FrameEnding != null)
				FrameEnding(this, EventArgs.Empty);
		}
		protected void InvokeFrameEnded() {
			if (FrameEnded != null)
				FrameEnded(this, EventArgs.Empty);
		}
		#endregion
		#endregion

		#region Fields

		private partial class ConstantList<T>
		{
			/// <summary>
			/// Maps an ID to an array slot through an unsigned cast. A read beyond the array
			/// returns default(T) and does not grow the array.
			/// </summary>
			public T this[ShaderConstantID id] {
				[MethodImpl(MethodImplOptions.AggressiveInlining)]
				get {
					uint uid = (uint) id;
					if (uid < _array.Length)
						return _array[uid];

					return default(T);
				}
				[MethodImpl(MethodImplOptions.AggressiveInlining)]
				set {
					uint uid = (uint) id;
					// A write beyond the array first grows it to fit the slot.
					if (uid >= _array.Length)
						EnlargeToFit(uid + 1);

					_array[uid] = value;
				}
			}

			private void EnlargeToFit(uint neededSize) {
				// Doubles the needed size to leave room. For example, writing ID 150 with 100
				// slots asks for 151 and allocates 302, and the old values are copied over.
				neededSize *= 2;
				
				T[] tmp = new T[(int) neededSize];
				_array.CopyTo(tmp, 0);
				_array = tmp;
			}

			public ConstantList() {
				// Starts with 100 slots, so IDs 0 to 99 need no growth.
				_array = new T[100];
			}
		}
		#endregion
	}
}
