/*
 * An abstract renderer core that tracks frame, render and shader-constant state and leaves device
 * work to subclasses. A frame starts with BeginDraw, which sets a flag and calls OnBeginDraw. It
 * ends when the returned object is disposed, which clears the flag and calls OnEndDraw.
 * Transforms, clip rectangles and render targets each have a stack and a popper that holds this
 * manager. Shader constants are kept per value type in ConstantLists. Subclasses implement
 * drawing, resource creation and the hooks that report changed state and constants.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Halfling.Geometry;
using Halfling.Windows;
using DrawingBitmap = System.Drawing.Bitmap;

namespace Halfling.Graphics
{
	public abstract partial class GraphicsManager
	{
		#region Fields

		/// <summary>
		/// The clipper stack holds nullable rectangles, so a null clipper can be saved and restored
		/// like any other.
		/// </summary>
		private readonly Stack<Matrix> _transformStack;
		private readonly Stack<IntRect?> _clipperStack;
		private readonly Stack<RenderTarget> _rtStack;
		/// <summary>
		/// There is one list per constant type; the float2 to float4 lists hold Vector2D to
		/// Vector4D, and float4x4 holds Matrix.
		/// </summary>
		private readonly ConstantList<bool> _boolConstants;
		private readonly ConstantList<int> _intConstants;
		private readonly ConstantList<float> _floatConstants;
		private readonly ConstantList<Vector2D> _float2Constants;
		private readonly ConstantList<Vector3D> _float3Constants;
		private readonly ConstantList<Vector4D> _float4Constants;
		private readonly ConstantList<Matrix> _float4x4Constants;
		private readonly ConstantList<Texture> _sampler2DConstants;
		/// <summary>
		/// Each manager has exactly one popper of each kind, fixed for its lifetime, and each
		/// popper points back at it.
		/// </summary>
		private readonly TransformPopper _transformPopper;
		private readonly ClipperPopper _clipperPopper;
		private readonly RenderTargetPopper _rtPopper;
		private Shader p_shader;
		private Shader _nonNullShader;
		private IntRect? p_viewport;
		private IntRect? p_clipper;
		private RenderTarget p_renderTarget;
		private TargetBlendMode p_targetBlendMode;
		private DepthBufferMode p_depthBufferMode;
		private StencilBufferMode p_stencilBufferMode;
		private bool _suppressConstantRefreshing;
		/// <summary>
		/// This flag is true only between BeginDraw and EndDraw; it makes a nested BeginDraw throw
		/// and an extra end do nothing.
		/// </summary>
		private bool _drawing;

		#endregion

		#region Properties

		/// <summary>Gets the window this manager renders to.</summary>
		public Window Window { get; private set; }

		/// <summary>Gets the shader used when <see cref="Shader"/> is null.</summary>
		public Shader DefaultShader { get; private set; }

		/// <summary>Gets whether the manager can render a frame now.</summary>
		public abstract bool CanRender { get; }

		/// <summary>Gets the factory of the textures of this manager.</summary>
		public abstract TextureFactory Textures { get; }

		/// <summary>Gets the factory of the shaders of this manager.</summary>
		public abstract ShaderFactory Shaders { get; }

		/// <summary>Gets what the device can do.</summary>
		public abstract GraphicsCapabilities Capabilities { get; }

		/// <summary>Gets the projection that maps pixels of the current viewport (origin top-left, y down) to clip space.</summary>
		public Matrix PixelOrthographicProjection
		{
			// The getter recomputes the projection on every read; nothing here caches it.
			get { return Matrix.ProjectionOrthographic(this, 1f); }
		}

		#endregion

		#region Frame

		/// <summary>
		/// Begins drawing a frame; disposing the returned object ends it.
		/// </summary>
		public IDisposable BeginDraw()
		{
			// A nested call throws before it changes anything, so the running frame keeps its flag
			// and no second OnBeginDraw runs.
			if (_drawing)
				throw new InvalidOperationException("A frame is already being drawn.");

			// The flag is set before the hook runs, so during OnBeginDraw the manager already
			// counts as drawing.
			_drawing = true;
			OnBeginDraw();
			// Each frame gets a new ender, typically disposed by a using block around that frame's
			// drawing.
			return new DrawEnder(this);
		}

		/// <summary>Called when a frame begins.</summary>
		protected virtual void OnBeginDraw()
		{
		}

		/// <summary>Called when a frame ends.</summary>
		protected virtual void OnEndDraw()
		{
		}

		private void EndDraw()
		{
			// Ending when no frame is open returns at once and skips OnEndDraw.
			if (!_drawing)
				return;

			// The flag is cleared before the hook, so a throwing OnEndDraw still lets the next
			// BeginDraw succeed.
			_drawing = false;
			OnEndDraw();
		}

		/// <summary>
		/// An ender holds only the manager and carries no frame identity. Disposing it again does
		/// nothing while no frame is open, but doing so during a later frame ends that frame.
		/// </summary>
		private sealed class DrawEnder : IDisposable
		{
			private readonly GraphicsManager _gfx;

			public DrawEnder(GraphicsManager gfx)
			{
				_gfx = gfx;
			}

			public void Dispose()
			{
				_gfx.EndDraw();
			}
		}

		#endregion

		#region Constants

		/// <summary>Sets a two-component shader constant.</summary>
		public void SetVector2D(ShaderConstantID constantID, Vector2D value)
		{
			// This is SetFloat2 under the Vector2D name, matching the split between Float and
			// Vector names used by the hooks below.
			SetFloat2(constantID, value);
		}

		#endregion

		#region Abstract Drawing

		public abstract void Draw<T>(ref T primitive) where T : struct, ICustomPrimitive;

		/// <summary>
		/// The struct is copied once into this parameter, and a reference to that copy is handed to
		/// the by-reference abstract overload.
		/// </summary>
		public void Draw<T>(T primitive) where T : struct, ICustomPrimitive
		{
			Draw(ref primitive);
		}

		public abstract void Draw<T>(GraphicsArray<T> array, int start, int count) where T : struct, ICustomPrimitive;

		/// <summary>
		/// These overloads draw two to eight arrays together, and every array shares the same start
		/// and count.
		/// </summary>
		public abstract void DrawInterleaved<T1, T2>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, int start, int count)
			where T1 : struct, ICustomPrimitive where T2 : struct, ICustomPrimitive;

		public abstract void DrawInterleaved<T1, T2, T3>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3,
			int start, int count)
			where T1 : struct, ICustomPrimitive where T2 : struct, ICustomPrimitive where T3 : struct, ICustomPrimitive;

		public abstract void DrawInterleaved<T1, T2, T3, T4>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3,
			GraphicsArray<T4> array4, int start, int count)
			where T1 : struct, ICustomPrimitive where T2 : struct, ICustomPrimitive where T3 : struct, ICustomPrimitive
			where T4 : struct, ICustomPrimitive;

		public abstract void DrawInterleaved<T1, T2, T3, T4, T5>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3,
			GraphicsArray<T4> array4, GraphicsArray<T5> array5, int start, int count)
			where T1 : struct, ICustomPrimitive where T2 : struct, ICustomPrimitive where T3 : struct, ICustomPrimitive
			where T4 : struct, ICustomPrimitive where T5 : struct, ICustomPrimitive;

		public abstract void DrawInterleaved<T1, T2, T3, T4, T5, T6>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3,
			GraphicsArray<T4> array4, GraphicsArray<T5> array5, GraphicsArray<T6> array6, int start, int count)
			where T1 : struct, ICustomPrimitive where T2 : struct, ICustomPrimitive where T3 : struct, ICustomPrimitive
			where T4 : struct, ICustomPrimitive where T5 : struct, ICustomPrimitive where T6 : struct, ICustomPrimitive;

		public abstract void DrawInterleaved<T1, T2, T3, T4, T5, T6, T7>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3,
			GraphicsArray<T4> array4, GraphicsArray<T5> array5, GraphicsArray<T6> array6, GraphicsArray<T7> array7, int start, int count)
			where T1 : struct, ICustomPrimitive where T2 : struct, ICustomPrimitive where T3 : struct, ICustomPrimitive
			where T4 : struct, ICustomPrimitive where T5 : struct, ICustomPrimitive where T6 : struct, ICustomPrimitive
			where T7 : struct, ICustomPrimitive;

		public abstract void DrawInterleaved<T1, T2, T3, T4, T5, T6, T7, T8>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3,
			GraphicsArray<T4> array4, GraphicsArray<T5> array5, GraphicsArray<T6> array6, GraphicsArray<T7> array7, GraphicsArray<T8> array8,
			int start, int count)
			where T1 : struct, ICustomPrimitive where T2 : struct, ICustomPrimitive where T3 : struct, ICustomPrimitive
			where T4 : struct, ICustomPrimitive where T5 : struct, ICustomPrimitive where T6 : struct, ICustomPrimitive
			where T7 : struct, ICustomPrimitive where T8 : struct, ICustomPrimitive;

		/// <summary>Clears the current render target; null leaves that buffer as it is.</summary>
		public abstract void Clear(Color? color, float? depth, byte? stencil);

		#endregion

		#region Abstract Resources

		public abstract RenderTarget CreateRenderTarget(IntVector2D size);

		public abstract GraphicsArray<T> CreateGraphicsArray<T>(int size, PerformanceMode perfMode) where T : struct, ICustomPrimitive;

		public abstract GraphicsArray<T> CreateGraphicsArray<T>(T[] initData, PerformanceMode perfMode) where T : struct, ICustomPrimitive;

		/// <summary>
		/// The method is virtual with an empty body, so for subclasses that do not override it the
		/// call does nothing.
		/// </summary>
		public virtual void OptimizeCustomPrimitive<T>() where T : struct, ICustomPrimitive { }

		public abstract Task<DrawingBitmap> GetScreenShot();

		/// <summary>
		/// Both copy flags default to true, so color and depth-stencil are copied unless a caller
		/// opts out.
		/// </summary>
		public abstract void CopyBackBufferTo(RenderTarget target, IntRect sourceRect, IntVector2D destLoc, bool copyRgba = true,
			bool copyDepthStencil = true);

		/// <summary>Gets text about the manager for the debug display.</summary>
		public abstract string GetDebugText();

		#endregion

		#region Abstract State Notifications

		protected abstract void OnStateChanged(RenderStateProperty changedProperty);

		protected abstract void OnCurrentBoolConstantChanged(ShaderConstant curConstant, bool value);

		protected abstract void OnCurrentIntConstantChanged(ShaderConstant curConstant, int value);

		protected abstract void OnCurrentFloatConstantChanged(ShaderConstant curConstant, float value);

		protected abstract void OnCurrentVector2DConstantChanged(ShaderConstant curConstant, Vector2D value);

		protected abstract void OnCurrentVector3DConstantChanged(ShaderConstant curConstant, Vector3D value);

		protected abstract void OnCurrentVector4DConstantChanged(ShaderConstant curConstant, Vector4D value);

		protected abstract void OnCurrentColorConstantChanged(ShaderConstant curConstant, Color value);

		/// <summary>
		/// The matrix arrives by pointer without being copied, so overrides need an unsafe context
		/// to read it.
		/// </summary>
		protected abstract unsafe void OnCurrentMatrixConstantChanged(ShaderConstant curConstant, Matrix* value);

		protected abstract void OnCurrentTextureConstantChanged(ShaderConstant curConstant, Texture value);

		// The constant table of this class names two-, three- and four-float constants by their float count.
		private void OnCurrentFloat2ConstantChanged(ShaderConstant curConstant, Vector2D value)
		{
			// These private adapters pass each FloatN value straight to the matching VectorND
			// hook; the types already agree, so nothing is converted.
			OnCurrentVector2DConstantChanged(curConstant, value);
		}

		private void OnCurrentFloat3ConstantChanged(ShaderConstant curConstant, Vector3D value)
		{
			OnCurrentVector3DConstantChanged(curConstant, value);
		}

		private void OnCurrentFloat4ConstantChanged(ShaderConstant curConstant, Vector4D value)
		{
			OnCurrentVector4DConstantChanged(curConstant, value);
		}

		#endregion

		partial class ConstantList<T>
		{
			private T[] _array;
		}

		public partial class TransformPopper
		{
			/// <summary>
			/// Each popper keeps the manager it belongs to, and that reference is set once.
			/// </summary>
			private readonly GraphicsManager _gfx;
		}

		public partial class ClipperPopper
		{
			private readonly GraphicsManager _gfx;
		}

		public partial class RenderTargetPopper
		{
			private readonly GraphicsManager _gfx;
		}
	}
}
