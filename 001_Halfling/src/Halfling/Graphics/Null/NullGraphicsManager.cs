/*
 * A graphics manager that keeps the base render state but draws nothing. Every draw call validates
 * its range and bumps a counter, and OnEndDraw counts frames. Textures, shaders, render targets
 * and arrays come from the Null types, which keep their data in memory. Shader-constant and state
 * notifications are ignored. GetDebugText reports the two counters.
 */
using System;
using System.Drawing;
using System.Text;
using System.Threading.Tasks;
using Halfling.Geometry;
using Halfling.Windows;

namespace Halfling.Graphics.Null
{
	/// <summary>
	/// A graphics manager that keeps the render state but draws nothing. The graphics manager of
	/// <see cref="Platforms.HeadlessPlatform"/>.
	/// </summary>
	public class NullGraphicsManager : GraphicsManager
	{
		#region Fields

		private readonly NullTextureFactory _textures;
		private readonly NullShaderFactory _shaders;
		private readonly GraphicsCapabilities _capabilities;
		private int _frameCount;
		/// <summary>
		/// Grows with every Draw or DrawInterleaved call and is never reset here.
		/// </summary>
		private int _drawCallCount;

		#endregion

		#region Properties

		/// <summary>
		/// Rendering is possible for as long as the window is open.
		/// </summary>
		public override bool CanRender => !Window.IsClosed;

		public override TextureFactory Textures => _textures;

		public override ShaderFactory Shaders => _shaders;

		public override GraphicsCapabilities Capabilities => _capabilities;

		/// <summary>Gets the number of frames drawn.</summary>
		public int FrameCount => _frameCount;

		/// <summary>Gets the number of draw calls made.</summary>
		public int DrawCallCount => _drawCallCount;

		#endregion

		#region Constructor

		public NullGraphicsManager(Window window)
			: base(window)
		{
			// This check runs after base(window) has already received the value.
			if (window == null) throw new ArgumentNullException(nameof(window));

			// The factories are assigned before InitDefaultShader, so Textures and Shaders are
			// non-null when it runs.
			_textures = new NullTextureFactory(this);
			_shaders = new NullShaderFactory(this);
			_capabilities = new GraphicsCapabilities(new IntVector2D(16384, 16384));
			InitDefaultShader();
		}

		#endregion

		#region Drawing

		protected override void OnEndDraw()
		{
			_frameCount++;
		}

		/// <summary>
		/// Counted without checking anything.
		/// </summary>
		public override void Draw<T>(ref T primitive)
		{
			_drawCallCount++;
		}

		public override void Draw<T>(GraphicsArray<T> array, int start, int count)
		{
			// For example, start 8 and count 4 on an array of Size 10 throws, because 12 > 10.
			CheckRange(array, start, count);
			_drawCallCount++;
		}

		public override void DrawInterleaved<T1, T2>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, int start, int count)
		{
			// Both arrays are checked against the same start and count.
			CheckRange(array1, start, count);
			CheckRange(array2, start, count);
			_drawCallCount++;
		}

		public override void DrawInterleaved<T1, T2, T3>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3,
			int start, int count)
		{
			CheckRange(array1, start, count);
			_drawCallCount++;
		}

		public override void DrawInterleaved<T1, T2, T3, T4>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3,
			GraphicsArray<T4> array4, int start, int count)
		{
			CheckRange(array1, start, count);
			_drawCallCount++;
		}

		public override void DrawInterleaved<T1, T2, T3, T4, T5>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3,
			GraphicsArray<T4> array4, GraphicsArray<T5> array5, int start, int count)
		{
			CheckRange(array1, start, count);
			_drawCallCount++;
		}

		public override void DrawInterleaved<T1, T2, T3, T4, T5, T6>(GraphicsArray<T1> array1, GraphicsArray<T2> array2,
			GraphicsArray<T3> array3, GraphicsArray<T4> array4, GraphicsArray<T5> array5, GraphicsArray<T6> array6, int start, int count)
		{
			CheckRange(array1, start, count);
			_drawCallCount++;
		}

		public override void DrawInterleaved<T1, T2, T3, T4, T5, T6, T7>(GraphicsArray<T1> array1, GraphicsArray<T2> array2,
			GraphicsArray<T3> array3, GraphicsArray<T4> array4, GraphicsArray<T5> array5, GraphicsArray<T6> array6,
			GraphicsArray<T7> array7, int start, int count)
		{
			CheckRange(array1, start, count);
			_drawCallCount++;
		}

		public override void DrawInterleaved<T1, T2, T3, T4, T5, T6, T7, T8>(GraphicsArray<T1> array1, GraphicsArray<T2> array2,
			GraphicsArray<T3> array3, GraphicsArray<T4> array4, GraphicsArray<T5> array5, GraphicsArray<T6> array6,
			GraphicsArray<T7> array7, GraphicsArray<T8> array8, int start, int count)
		{
			CheckRange(array1, start, count);
			_drawCallCount++;
		}

		/// <summary>
		/// Nothing is cleared, because no pixels are kept for the back buffer.
		/// </summary>
		public override void Clear(Color? color, float? depth, byte? stencil)
		{
		}

		private static void CheckRange<T>(GraphicsArray<T> array, int start, int count) where T : struct, ICustomPrimitive
		{
			if (array == null)
				throw new ArgumentNullException(nameof(array));
			// An empty range at the end passes: start equal to Size with count 0.
			if (start < 0 || count < 0 || start + count > array.Size)
				throw new ArgumentOutOfRangeException(nameof(count), "The range is outside the array.");
		}

		#endregion

		#region Resources

		public override RenderTarget CreateRenderTarget(IntVector2D size)
		{
			return new NullRenderTarget(this, size);
		}

		public override GraphicsArray<T> CreateGraphicsArray<T>(int size, PerformanceMode perfMode)
		{
			// A negative size fails in the runtime's array allocation.
			return new NullGraphicsArray<T>(new T[size], perfMode);
		}

		public override GraphicsArray<T> CreateGraphicsArray<T>(T[] initData, PerformanceMode perfMode)
		{
			if (initData == null) throw new ArgumentNullException(nameof(initData));
			// The input is cloned, so later edits to the caller's initData do not reach the array.
			return new NullGraphicsArray<T>((T[])initData.Clone(), perfMode);
		}

		public override Task<Bitmap> GetScreenShot()
		{
			IntVector2D size = Window.Size;
			// Each dimension is raised to at least 1, because Bitmap rejects zero sizes. The
			// result is a blank bitmap in an already completed task.
			return Task.FromResult(new Bitmap(Math.Max(1, size.X), Math.Max(1, size.Y)));
		}

		public override void CopyBackBufferTo(RenderTarget target, IntRect sourceRect, IntVector2D destLoc, bool copyRgba = true,
			bool copyDepthStencil = true)
		{
			// Only the target is validated; nothing is copied.
			if (target == null) throw new ArgumentNullException(nameof(target));
		}

		public override string GetDebugText()
		{
			var sb = new StringBuilder();
			sb.Append($"{GetType().Name}\n");
			sb.Append($"  frames: {_frameCount}\n");
			sb.Append($"  draw calls: {_drawCallCount}\n");
			return sb.ToString();
		}

		#endregion

		#region State Notifications

		/// <summary>
		/// The base class still tracks the render state; this manager just has nothing to push it
		/// to.
		/// </summary>
		protected override void OnStateChanged(RenderStateProperty changedProperty)
		{
		}

		protected override void OnCurrentBoolConstantChanged(ShaderConstant curConstant, bool value)
		{
		}

		protected override void OnCurrentIntConstantChanged(ShaderConstant curConstant, int value)
		{
		}

		protected override void OnCurrentFloatConstantChanged(ShaderConstant curConstant, float value)
		{
		}

		protected override void OnCurrentVector2DConstantChanged(ShaderConstant curConstant, Vector2D value)
		{
		}

		protected override void OnCurrentVector3DConstantChanged(ShaderConstant curConstant, Vector3D value)
		{
		}

		protected override void OnCurrentVector4DConstantChanged(ShaderConstant curConstant, Vector4D value)
		{
		}

		protected override void OnCurrentColorConstantChanged(ShaderConstant curConstant, Color value)
		{
		}

		protected override unsafe void OnCurrentMatrixConstantChanged(ShaderConstant curConstant, Matrix* value)
		{
		}

		protected override void OnCurrentTextureConstantChanged(ShaderConstant curConstant, Texture value)
		{
		}

		#endregion
	}
}
