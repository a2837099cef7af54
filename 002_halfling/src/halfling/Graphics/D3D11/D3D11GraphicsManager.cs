/*
 * Implements the engine's graphics manager on Direct3D 11 through SharpDX, turning render-state
 * changes and draw calls into immediate-context commands. Primitives passed one at a time to
 * Draw(ref T) are copied into one mapped dynamic vertex buffer. They are issued as a single
 * DrawIndexed only when FlushBufferedDynamicPrimitives runs, which every state change, constant
 * change, clear, array draw, back-buffer copy and frame end calls first. Some state is only
 * recorded in the _dirty flags and applied by UpdateDirtyStates just before the next draw; blend,
 * depth-stencil, sampler and rasterizer states and index buffers are built once and reused. The
 * window's frame and swap-chain events drive the final flush of each frame, the release of
 * screenshot waiters and the rebuilding of the back-buffer views at a new size.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using Halfling.Async;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Performance;
using Halfling.Properties;
using Halfling.Windows.D3D11;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using SharpDX.Mathematics.Interop;

using DrawingBitmap = System.Drawing.Bitmap;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using MapFlags = SharpDX.Direct3D11.MapFlags;

namespace Halfling.Graphics.D3D11
{
    internal class D3D11GraphicsManager : GraphicsManager
    {
        #region Static members

        /// <summary>
        /// Maps the device's feature level to the largest square texture it supports, which fills
        /// Capabilities; for example a Level_10_1 device reports 8192 by 8192. A feature level not
        /// listed here throws ArgumentOutOfRangeException, so construction fails on such a device.
        /// </summary>
        private static IntVector2D GetMaxTextureSize(Device dev)
        {
            switch (dev.FeatureLevel)
            {
                case FeatureLevel.Level_9_1:
                case FeatureLevel.Level_9_2:
                    return new IntVector2D(2048, 2048);
                case FeatureLevel.Level_9_3:
                    return new IntVector2D(4096, 4096);
                case FeatureLevel.Level_10_0:
                case FeatureLevel.Level_10_1:
                    return new IntVector2D(8192, 8192);
                case FeatureLevel.Level_11_0:
                case FeatureLevel.Level_11_1:
                case FeatureLevel.Level_12_0:
                case FeatureLevel.Level_12_1:
                    return new IntVector2D(16384, 16384);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        #endregion

        /// <summary>
        /// Bits recording which pipeline state must be re-applied before the next draw;
        /// UpdateDirtyStates tests each named bit and then resets the whole value to zero. All sets
        /// every bit, including bits no member names, so any test against it succeeds.
        /// </summary>
        [Flags]
        internal enum DirtyFlags : uint
        {
            ConstantBuffers         = 0x01,
            PrimitiveType           = 0x02,
            TextureData             = 0x04,
            TextureSamplerStates    = 0x08,
            DepthStencilState       = 0x10,

            All                     = 0xffffffff
        }

        /// <summary>
        /// Number of 16-bit entries in each cached index buffer. GetIndexBuffer sizes every buffer
        /// from it and fills IndexBufferPrimitives times TotalIndexCount entries, so that product
        /// has to stay within this count.
        /// </summary>
        internal const int INDEX_BUFFER_COUNT = 65535;

        private readonly D3D11Window _window;

        /// <summary>
        /// _dev creates every resource; _dc, the immediate context, receives all state and draw
        /// commands and is set to null on disposal.
        /// </summary>
        internal readonly Device _dev;
        internal DeviceContext _dc;

        /// <summary>
        /// Views onto the window's back buffer and its matching depth-stencil texture. They are the
        /// default targets when no RenderTarget is set, are released in OnSwapChainResizing and are
        /// rebuilt at the new size in OnSwapChainResized.
        /// </summary>
        private RenderTargetView _rtView;
        private Texture2D _depthStencil;
        private DepthStencilView _dsView;

        /// <summary>
        /// One-pixel white texture bound in place of a null texture constant, so a shader sampling
        /// an unset texture reads white.
        /// </summary>
        private readonly Texture _whiteTex;
        /// <summary>
        /// Blend states cached by the TargetBlendMode's uint conversion, so each distinct key
        /// builds its D3D object once.
        /// </summary>
        private readonly Dictionary<uint, BlendState> _blendStates = new Dictionary<uint, BlendState>();
        /// <summary>
        /// Depth-stencil states cached under a key that combines the stencil and depth modes;
        /// UpdateDepthStencilState builds the key.
        /// </summary>
        private readonly Dictionary<ulong, DepthStencilState> _depthStencilStates =
            new Dictionary<ulong, DepthStencilState>();
        /// <summary>
        /// Shader used by Clear to draw a quad when a direct clear would reach outside the viewport
        /// or clipper.
        /// </summary>
        private readonly Shader _clearShader;

        /// <summary>
        /// Two otherwise default rasterizer states that differ only in scissor testing;
        /// SetScissorRect switches between them instead of building new ones.
        /// </summary>
        private readonly RasterizerState _scissorDisabledRasterizerState;
        private readonly RasterizerState _scissorEnabledRasterizerState;

        /// <summary>
        /// Sampler states for every pair of sample mode and UV mode, indexed by the two enum values
        /// cast to int.
        /// </summary>
        internal readonly Fast2DArray<SamplerState> _samplerStates;

        /// <summary>
        /// Shader currently bound to the context; dirty constant buffers, texture data and sampler
        /// states are pushed through it.
        /// </summary>
        private D3D11Shader _curShader;
        /// <summary>
        /// Starts as All so the first draw applies every kind of deferred state.
        /// </summary>
        internal DirtyFlags _dirty = DirtyFlags.All;

        /// <summary>
        /// Capacity in bytes of the dynamic vertex buffer that batches single primitives; any
        /// single primitive's TotalLength has to fit within it.
        /// </summary>
        private const int DYNAMIC_BUFFER_BYTES = 110592;
        /// <summary>
        /// Immutable index buffers keyed by primitive layout, created on first use by
        /// GetIndexBuffer and shared by batched and array draws.
        /// </summary>
        private readonly Dictionary<PrimitiveInfo, Buffer> _indexBuffers = new Dictionary<PrimitiveInfo, Buffer>();
        /// <summary>
        /// Dynamic vertex buffer kept mapped between flushes; the constructor and every flush map
        /// it again so Draw(ref T) can write through _dynamicVBufferMapBasePtr.
        /// </summary>
        private readonly Buffer _dynamicVBuffer;
        private IntPtr _dynamicVBufferMapBasePtr;
        /// <summary>
        /// Bytes at the start of the current mapping that have already been drawn; new primitives
        /// go after them so that data the GPU may still read is not overwritten before the next
        /// WriteDiscard map.
        /// </summary>
        private int _dynamicBytesRendered;
        /// <summary>
        /// Bytes written after _dynamicBytesRendered that have not been drawn yet. Rendered plus
        /// queued stays within DYNAMIC_BUFFER_BYTES because Draw(ref T) flushes with discard first
        /// when the next primitive would not fit.
        /// </summary>
        private int _dynamicBytesQueued;
        /// <summary>
        /// Primitive-type combination whose input layout, topology and index buffer are bound. It
        /// starts null, so the first draw of any type marks PrimitiveType dirty; all queued
        /// primitives share it because a type change flushes the queue before switching.
        /// </summary>
        private MultiPrimitiveInfo _curMpi;

        /// <summary>
        /// D3D objects this manager created and releases in Dispose: sampler, rasterizer, blend and
        /// depth-stencil states and the dynamic vertex buffer.
        /// </summary>
        private readonly List<IDisposable> _toDispose = new List<IDisposable>();
        /// <summary>
        /// Used as a thread-safe set of weak references to objects tied to this device; the values
        /// are always null and Dispose releases each target that is still alive.
        /// </summary>
        private readonly ConcurrentDictionary<WeakReference<IDisposable>, object> _ownedDisposables =
            new ConcurrentDictionary<WeakReference<IDisposable>, object>();
        /// <summary>
        /// Resumed at each frame end, so GetScreenShot waits until that frame's queued primitives
        /// have been flushed.
        /// </summary>
        private readonly AwaitResumer _endFrameResumer = new AwaitResumer();

        private bool _disposed;

        /// <summary>
        /// Reports false while the window is minimized.
        /// </summary>
        public override bool CanRender
        {
            get { return !_window.IsMinimized; }
        }
        public override TextureFactory Textures { get; }
        public override ShaderFactory Shaders { get; }
        public override GraphicsCapabilities Capabilities { get; }

        public D3D11GraphicsManager(D3D11Window win)
            : base(win)
        {
            if (win == null)
            {
                throw new ArgumentNullException(nameof(win));
            }
            _window = win;
            _dev = win.Device;
            _dc = _dev.ImmediateContext;
            Textures = new D3D11TextureFactory(this);
            Shaders = new D3D11ShaderFactory(this);
            Capabilities = new GraphicsCapabilities(GetMaxTextureSize(_dev));

            // Creates and binds the back-buffer render-target and depth-stencil views before the
            // resize handlers are hooked, since OnSwapChainResizing disposes them and expects them
            // to exist.
            OnSwapChainResized();
            // Hooks the window's frame and swap-chain events; Dispose unhooks the same four
            // handlers.
            win.FrameBeginning += OnFrameBeginning;
            win.FrameEnded += OnFrameEnded;
            win.SwapChainResizing += OnSwapChainResizing;
            win.SwapChainResized += OnSwapChainResized;

            // Builds the 1x1 white image used for null texture constants; it is created immutable
            // because it never changes.
            var tex = new Fast2DArray<IntColor>(1, 1);
            tex[0, 0] = IntColor.White;
            _whiteTex = Textures.Create(
                tex,
                TextureSampleMode.Linear,
                TextureUVMode.Clamp,
                0,
                default(IntColor),
                false,
                false,
                PerformanceMode.Immutable);

            _clearShader = Shaders.Create(Resources.ClearShader, "vert", "pix");

            // Creates one sampler state per combination up front. Indexing by each enum value cast
            // to int relies on both enums holding values 0 to Length-1; for example two sample
            // modes and two UV modes fill a 2x2 grid of four states.
            var sampleModes = (TextureSampleMode[])Enum.GetValues(typeof (TextureSampleMode));
            var uvModes = (TextureUVMode[])Enum.GetValues(typeof (TextureUVMode));

            _samplerStates = new Fast2DArray<SamplerState>(sampleModes.Length, uvModes.Length);
            foreach (var sampleMode in sampleModes)
            {
                foreach (var uvMode in uvModes)
                {
                    SamplerStateDescription desc;
                    GetSamplerStateDescription(sampleMode, uvMode, out desc);
                    var newSamplerState = new SamplerState(_dev, desc);
                    _samplerStates[(int)sampleMode, (int)uvMode] = newSamplerState;
                    _toDispose.Add(newSamplerState);
                }
            }

            // One description is reused for both rasterizer states, differing only in
            // IsScissorEnabled, and each state keeps the settings it was created with.
            var rasterizerStateDesc = RasterizerStateDescription.Default();
            rasterizerStateDesc.IsScissorEnabled = false;
            _scissorDisabledRasterizerState = new RasterizerState(_dev, rasterizerStateDesc);
            _toDispose.Add(_scissorDisabledRasterizerState);
            rasterizerStateDesc.IsScissorEnabled = true;
            _scissorEnabledRasterizerState = new RasterizerState(_dev, rasterizerStateDesc);
            _toDispose.Add(_scissorEnabledRasterizerState);

            // Applies the initial clipper; the flush this triggers returns at once because nothing
            // is queued, which matters as the dynamic buffer is created only below.
            OnStateChanged(RenderStateProperty.Clipper);

            // A dynamic buffer with CPU write access, which is what allows the WriteDiscard and
            // WriteNoOverwrite maps used throughout.
            var dynVBufferDesc = new BufferDescription
            {
                BindFlags = BindFlags.VertexBuffer,
                CpuAccessFlags = CpuAccessFlags.Write,
                OptionFlags = ResourceOptionFlags.None,
                SizeInBytes = DYNAMIC_BUFFER_BYTES,
                Usage = ResourceUsage.Dynamic
            };
            _dynamicVBuffer = new Buffer(_dev, dynVBufferDesc);
            _toDispose.Add(_dynamicVBuffer);
            // Maps the empty buffer with WriteDiscard so the first Draw(ref T) has a write
            // pointer; the buffer stays mapped until a flush or Dispose unmaps it.
            _dynamicVBufferMapBasePtr = _dc.MapSubresource(
                _dynamicVBuffer,
                0,
                MapMode.WriteDiscard,
                MapFlags.None).DataPointer;
            _dynamicBytesRendered = 0;
            _dynamicBytesQueued = 0;

            // Applies the remaining initial state; SetViewport also resets the scissor rectangle
            // before SetScissorRect applies it again.
            InitDefaultShader();
            SetViewport(Viewport);
            SetScissorRect(Clipper);
            SetBlendState(TargetBlendMode);
        }

        /// <summary>
        /// The finalizer path only marks the manager disposed and releases no D3D objects.
        /// </summary>
        ~D3D11GraphicsManager()
        {
            Dispose(false);
        }

        /// <summary>
        /// Runs its releases once; later calls, and the finalizer after a suppressed finalization,
        /// do nothing.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    GC.SuppressFinalize(this);

                    // Disposes every texture and shader made through the factories except the
                    // white texture and the default shader, which are disposed right after the
                    // loops.
                    foreach (Texture texture in Textures)
                    {
                        if (texture != _whiteTex)
                        {
                            texture.Dispose();
                        }
                    }

                    foreach (Shader shader in Shaders)
                    {
                        if (shader != DefaultShader)
                        {
                            shader.Dispose();
                        }
                    }

                    _whiteTex.Dispose();
                    DefaultShader.Dispose();

                    // Dispose any objects that were bound to this Graphics Manager and thus keep references to unmanaged D3D11 objects or rely on Device's methods:
                    foreach (var g in _ownedDisposables)
                    {
                        // Weak references whose targets were already collected are skipped; only
                        // live objects are disposed.
                        var res = g.Key;
                        IDisposable value;
                        if (res.TryGetTarget(out value))
                        {
                            value.Dispose();
                        }
                    }

                    // Unmap dynamic vertex buffer.
                    _dc.UnmapSubresource(_dynamicVBuffer, 0);
                    // Clears the write pointer and counters so nothing refers to the unmapped
                    // memory.
                    _dynamicVBufferMapBasePtr = IntPtr.Zero;
                    _dynamicBytesQueued = 0;
                    _dynamicBytesRendered = 0;

                    // Dispose of all other objects.
                    for (int i = 0; i < _toDispose.Count; ++i)
                    {
                        // Releases the states and the dynamic buffer collected during construction
                        // and in the blend and depth-stencil caches.
                        _toDispose[i].Dispose();
                    }
                    _toDispose.Clear();

                    // Back-buffer views and the depth-stencil texture are kept out of _toDispose
                    // because resizing replaces them, so they are released here on their own.
                    _rtView.Dispose();
                    _rtView = null;
                    _depthStencil.Dispose();
                    _depthStencil = null;
                    _dsView.Dispose();
                    _dsView = null;
                    // The context is released after the objects above that issue commands on it.
                    _dc.Dispose();
                    _dc = null;

                    // Unhooks the handlers so the window no longer calls into this disposed
                    // manager.
                    _window.FrameBeginning -= OnFrameBeginning;
                    _window.FrameEnded -= OnFrameEnded;
                    _window.SwapChainResizing -= OnSwapChainResizing;
                    _window.SwapChainResized -= OnSwapChainResized;
                }
                _disposed = true;
            }
        }

        /// <summary>
        /// Queues one primitive in the mapped dynamic buffer instead of drawing it at once; a run
        /// of calls with no state change in between ends up as one DrawIndexed when the queue is
        /// flushed.
        /// </summary>
        public override unsafe void Draw<T>(ref T primitive)
        {
            // TotalLength is the primitive's byte size; the type's MultiPrimitiveInfo is compared
            // with _curMpi to detect a change of primitive type.
            var primInfo = PrimitiveInfos<T>.Info;
            MultiPrimitiveInfo newMpi = MultiPrimitiveInfo.Instances<T>.Instance;
            if (newMpi != _curMpi)
            {
                _dirty |= DirtyFlags.PrimitiveType;
            }

            // Overflow case, worked: with 100000 bytes rendered, 8000 queued and a 4000-byte
            // primitive, 112000 exceeds the capacity, so the queued bytes are drawn and the buffer
            // is remapped with WriteDiscard from offset zero before anything is written.
            if (_dynamicBytesRendered + _dynamicBytesQueued + primInfo.TotalLength > DYNAMIC_BUFFER_BYTES)
            {
                FlushBufferedDynamicPrimitives(discard: true);
                // State is updated only after the flush, so the queued primitives are drawn with
                // the state they were queued under.
                if (_dirty != 0)
                {
                    UpdateDirtyStates(newMpi);
                }
            }
            else if (_dirty != 0)
            {
                // With pending state changes the queue is drawn first without discarding, then the
                // new state is applied to the context.
                FlushBufferedDynamicPrimitives(discard: false);
                UpdateDirtyStates(newMpi);
            }

            // Writes the struct's bytes right after everything already rendered or queued in the
            // current mapping.
            var ptr = (byte*)_dynamicVBufferMapBasePtr + _dynamicBytesRendered + _dynamicBytesQueued;
            Unsafe.Copy(ptr, ref primitive);
            _dynamicBytesQueued += primInfo.TotalLength;
        }

        /// <summary>
        /// Draws count primitives from a GraphicsArray starting at primitive index start, reading
        /// the array's own vertex buffer through the shared cached index buffer for the type.
        /// </summary>
        public override void Draw<T>(GraphicsArray<T> array, int start, int count)
        {
            // Returns early because the do-while below would otherwise issue one draw.
            if (count == 0)
            {
                return;
            }

            var primInfo = PrimitiveInfos<T>.Info;
            MultiPrimitiveInfo newMpi = MultiPrimitiveInfo.Instances<T>.Instance;
            if (newMpi != _curMpi)
            {
                _dirty |= DirtyFlags.PrimitiveType;
            }

            // Queued dynamic primitives are drawn first so the order of draw calls is kept.
            FlushBufferedDynamicPrimitives(discard: false);
            if (_dirty != 0)
            {
                UpdateDirtyStates(newMpi);
            }

            // Casting through object lets the generic parameter convert to the concrete D3D11
            // array; any other GraphicsArray implementation throws InvalidCastException here.
            var a0 = (D3D11BaseGraphicsArray<T>) (object) array;
            a0.UpdateDirtyData();
            _dc.InputAssembler.SetVertexBuffers(
                0,
                new VertexBufferBinding(a0._vertices, primInfo.VertexLength, 0));

            // Splits the draw into pieces of at most IndexBufferPrimitives, since the index buffer
            // covers only that many primitives. For example count 2500 with 1000 per buffer issues
            // draws of 1000, 1000 and 500; each starts at index 0 with baseVertexLocation
            // start*TotalVertexCount, so the same indices address the next block of vertices.
            do
            {
                int thisCount = Mathx.Min(count, primInfo.IndexBufferPrimitives);
                _dc.DrawIndexed(primInfo.TotalIndexCount * thisCount, 0, start * primInfo.TotalVertexCount);

                start += thisCount;
                count -= thisCount;
            }
            while (count > 0);

            // Unbinds the array's buffer so it does not stay bound to slot 0 after the call.
            _dc.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(null, 0, 0));
        }

        /// <summary>
        /// Draws from two arrays read side by side, array1 in input slot 0 and array2 in slot 1,
        /// each with its own stride. The pair's MultiPrimitiveInfo selects the input layout, while
        /// topology, index buffer and piece size come from T1 alone, so both arrays need the same
        /// number of vertices per primitive.
        /// </summary>
        public override void DrawInterleaved<T1, T2>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, int start, int count)
        {
            if (count == 0)
            {
                return;
            }
            
            var primInfo1 = PrimitiveInfos<T1>.Info;
            var primInfo2 = PrimitiveInfos<T2>.Info;
            // The key covers the whole type pair, so switching between this pair and T1 drawn
            // alone counts as a primitive type change.
            MultiPrimitiveInfo newMpi = MultiPrimitiveInfo.Instances<T1, T2>.Instance;
            if (newMpi != _curMpi)
            {
                _dirty |= DirtyFlags.PrimitiveType;
            }

            FlushBufferedDynamicPrimitives(discard: false);
            if (_dirty != 0)
            {
                UpdateDirtyStates(newMpi);
            }

            var a1 = (D3D11BaseGraphicsArray<T1>)(object)array1;
            var a2 = (D3D11BaseGraphicsArray<T2>)(object)array2;
            // Every array is prepared before any slot is bound.
            a1.UpdateDirtyData();
            a2.UpdateDirtyData();
            _dc.InputAssembler.SetVertexBuffers(
                0,
                new VertexBufferBinding(a1._vertices, primInfo1.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                1,
                new VertexBufferBinding(a2._vertices, primInfo2.VertexLength, 0));

            // Base vertex applies to every bound slot at once, so primitive index start addresses
            // the same primitive in both arrays.
            do
            {
                int thisCount = Mathx.Min(count, primInfo1.IndexBufferPrimitives);
                _dc.DrawIndexed(primInfo1.TotalIndexCount * thisCount, 0, start * primInfo1.TotalVertexCount);

                start += thisCount;
                count -= thisCount;
            }
            while (count > 0);

            // Both slots are cleared afterward so neither array stays bound.
            _dc.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(1, new VertexBufferBinding(null, 0, 0));
        }

        /// <summary>
        /// Three-array form of DrawInterleaved: arrays go to slots 0 to 2 in argument order, with
        /// the same flush, state update, split and unbind steps as the two-array form.
        /// </summary>
        public override void DrawInterleaved<T1, T2, T3>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3, int start, int count)
        {
            if (count == 0)
            {
                return;
            }

            var primInfo1 = PrimitiveInfos<T1>.Info;
            var primInfo2 = PrimitiveInfos<T2>.Info;
            var primInfo3 = PrimitiveInfos<T3>.Info;
            // A combination of three types is its own key, distinct from any pair of them.
            MultiPrimitiveInfo newMpi = MultiPrimitiveInfo.Instances<T1, T2, T3>.Instance;
            if (newMpi != _curMpi)
            {
                _dirty |= DirtyFlags.PrimitiveType;
            }

            FlushBufferedDynamicPrimitives(discard: false);
            if (_dirty != 0)
            {
                UpdateDirtyStates(newMpi);
            }

            var a1 = (D3D11BaseGraphicsArray<T1>)(object)array1;
            var a2 = (D3D11BaseGraphicsArray<T2>)(object)array2;
            var a3 = (D3D11BaseGraphicsArray<T3>)(object)array3;
            a1.UpdateDirtyData();
            a2.UpdateDirtyData();
            a3.UpdateDirtyData();
            _dc.InputAssembler.SetVertexBuffers(
                0,
                new VertexBufferBinding(a1._vertices, primInfo1.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                1,
                new VertexBufferBinding(a2._vertices, primInfo2.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                2,
                new VertexBufferBinding(a3._vertices, primInfo3.VertexLength, 0));

            do
            {
                // Piece size comes from the first array's type; the other two arrays are read with
                // the same base vertex.
                int thisCount = Mathx.Min(count, primInfo1.IndexBufferPrimitives);
                _dc.DrawIndexed(primInfo1.TotalIndexCount * thisCount, 0, start * primInfo1.TotalVertexCount);

                start += thisCount;
                count -= thisCount;
            }
            while (count > 0);

            // All three slots are cleared so none of the arrays stays bound.
            _dc.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(1, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(2, new VertexBufferBinding(null, 0, 0));
        }

        /// <summary>
        /// Four-array form of DrawInterleaved, binding the arrays to slots 0 to 3 in argument
        /// order; count and start refer to primitives, not vertices.
        /// </summary>
        public override void DrawInterleaved<T1, T2, T3, T4>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3, GraphicsArray<T4> array4, int start, int count)
        {
            if (count == 0)
            {
                return;
            }

            var primInfo1 = PrimitiveInfos<T1>.Info;
            var primInfo2 = PrimitiveInfos<T2>.Info;
            var primInfo3 = PrimitiveInfos<T3>.Info;
            var primInfo4 = PrimitiveInfos<T4>.Info;
            MultiPrimitiveInfo newMpi = MultiPrimitiveInfo.Instances<T1, T2, T3, T4>.Instance;
            if (newMpi != _curMpi)
            {
                _dirty |= DirtyFlags.PrimitiveType;
            }

            FlushBufferedDynamicPrimitives(discard: false);
            if (_dirty != 0)
            {
                UpdateDirtyStates(newMpi);
            }

            var a1 = (D3D11BaseGraphicsArray<T1>)(object)array1;
            var a2 = (D3D11BaseGraphicsArray<T2>)(object)array2;
            var a3 = (D3D11BaseGraphicsArray<T3>)(object)array3;
            var a4 = (D3D11BaseGraphicsArray<T4>)(object)array4;
            a1.UpdateDirtyData();
            a2.UpdateDirtyData();
            a3.UpdateDirtyData();
            a4.UpdateDirtyData();
            _dc.InputAssembler.SetVertexBuffers(
                0,
                new VertexBufferBinding(a1._vertices, primInfo1.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                1,
                new VertexBufferBinding(a2._vertices, primInfo2.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                2,
                new VertexBufferBinding(a3._vertices, primInfo3.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                3,
                new VertexBufferBinding(a4._vertices, primInfo4.VertexLength, 0));

            do
            {
                // With count 1 and start 7, one piece is drawn at base vertex 7*TotalVertexCount
                // of the first type.
                int thisCount = Mathx.Min(count, primInfo1.IndexBufferPrimitives);
                _dc.DrawIndexed(primInfo1.TotalIndexCount * thisCount, 0, start * primInfo1.TotalVertexCount);

                start += thisCount;
                count -= thisCount;
            }
            while (count > 0);

            // Each of the four slots is cleared after the draws.
            _dc.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(1, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(2, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(3, new VertexBufferBinding(null, 0, 0));
        }

        /// <summary>
        /// Five-array form of DrawInterleaved, binding slots 0 to 4 in argument order; only the
        /// first array's primitive layout decides the index buffer and the split.
        /// </summary>
        public override void DrawInterleaved<T1, T2, T3, T4, T5>(GraphicsArray<T1> array1, GraphicsArray<T2> array2, GraphicsArray<T3> array3, GraphicsArray<T4> array4, GraphicsArray<T5> array5, int start, int count)
        {
            if (count == 0)
            {
                return;
            }

            var primInfo1 = PrimitiveInfos<T1>.Info;
            var primInfo2 = PrimitiveInfos<T2>.Info;
            var primInfo3 = PrimitiveInfos<T3>.Info;
            var primInfo4 = PrimitiveInfos<T4>.Info;
            var primInfo5 = PrimitiveInfos<T5>.Info;
            MultiPrimitiveInfo newMpi = MultiPrimitiveInfo.Instances<T1, T2, T3, T4, T5>.Instance;
            if (newMpi != _curMpi)
            {
                _dirty |= DirtyFlags.PrimitiveType;
            }

            FlushBufferedDynamicPrimitives(discard: false);
            if (_dirty != 0)
            {
                UpdateDirtyStates(newMpi);
            }

            var a1 = (D3D11BaseGraphicsArray<T1>)(object)array1;
            var a2 = (D3D11BaseGraphicsArray<T2>)(object)array2;
            var a3 = (D3D11BaseGraphicsArray<T3>)(object)array3;
            var a4 = (D3D11BaseGraphicsArray<T4>)(object)array4;
            var a5 = (D3D11BaseGraphicsArray<T5>)(object)array5;
            a1.UpdateDirtyData();
            a2.UpdateDirtyData();
            a3.UpdateDirtyData();
            a4.UpdateDirtyData();
            a5.UpdateDirtyData();
            _dc.InputAssembler.SetVertexBuffers(
                0,
                new VertexBufferBinding(a1._vertices, primInfo1.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                1,
                new VertexBufferBinding(a2._vertices, primInfo2.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                2,
                new VertexBufferBinding(a3._vertices, primInfo3.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                3,
                new VertexBufferBinding(a4._vertices, primInfo4.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                4,
                new VertexBufferBinding(a5._vertices, primInfo5.VertexLength, 0));

            do
            {
                // The loop issues ceil(count / IndexBufferPrimitives) draws; for example 3000
                // primitives at 1000 per piece give three.
                int thisCount = Mathx.Min(count, primInfo1.IndexBufferPrimitives);
                _dc.DrawIndexed(primInfo1.TotalIndexCount * thisCount, 0, start * primInfo1.TotalVertexCount);

                start += thisCount;
                count -= thisCount;
            }
            while (count > 0);

            // Slots 0 to 4 are cleared after the draws.
            _dc.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(1, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(2, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(3, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(4, new VertexBufferBinding(null, 0, 0));
        }
        
        /// <summary>
        /// Six-array form of DrawInterleaved, binding slots 0 to 5 in argument order, each with the
        /// stride of its own element type.
        /// </summary>
        public override void DrawInterleaved<T1, T2, T3, T4, T5, T6>(
            GraphicsArray<T1> array1, 
            GraphicsArray<T2> array2, 
            GraphicsArray<T3> array3, 
            GraphicsArray<T4> array4, 
            GraphicsArray<T5> array5, 
            GraphicsArray<T6> array6, 
            int start, 
            int count)
        {
            if (count == 0)
            {
                return;
            }

            var primInfo1 = PrimitiveInfos<T1>.Info;
            var primInfo2 = PrimitiveInfos<T2>.Info;
            var primInfo3 = PrimitiveInfos<T3>.Info;
            var primInfo4 = PrimitiveInfos<T4>.Info;
            var primInfo5 = PrimitiveInfos<T5>.Info;
            var primInfo6 = PrimitiveInfos<T6>.Info;
            MultiPrimitiveInfo newMpi = MultiPrimitiveInfo.Instances<T1, T2, T3, T4, T5, T6>.Instance;
            if (newMpi != _curMpi)
            {
                _dirty |= DirtyFlags.PrimitiveType;
            }

            // Even with no pending state change, queued single primitives are drawn before these
            // arrays.
            FlushBufferedDynamicPrimitives(discard: false);
            if (_dirty != 0)
            {
                UpdateDirtyStates(newMpi);
            }

            var a1 = (D3D11BaseGraphicsArray<T1>)(object)array1;
            var a2 = (D3D11BaseGraphicsArray<T2>)(object)array2;
            var a3 = (D3D11BaseGraphicsArray<T3>)(object)array3;
            var a4 = (D3D11BaseGraphicsArray<T4>)(object)array4;
            var a5 = (D3D11BaseGraphicsArray<T5>)(object)array5;
            var a6 = (D3D11BaseGraphicsArray<T6>)(object)array6;
            a1.UpdateDirtyData();
            a2.UpdateDirtyData();
            a3.UpdateDirtyData();
            a4.UpdateDirtyData();
            a5.UpdateDirtyData();
            a6.UpdateDirtyData();
            _dc.InputAssembler.SetVertexBuffers(
                0,
                new VertexBufferBinding(a1._vertices, primInfo1.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                1,
                new VertexBufferBinding(a2._vertices, primInfo2.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                2,
                new VertexBufferBinding(a3._vertices, primInfo3.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                3,
                new VertexBufferBinding(a4._vertices, primInfo4.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                4,
                new VertexBufferBinding(a5._vertices, primInfo5.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                5,
                new VertexBufferBinding(a6._vertices, primInfo6.VertexLength, 0));

            do
            {
                // Each piece asks for TotalIndexCount times thisCount indices from the start of
                // the shared index buffer.
                int thisCount = Mathx.Min(count, primInfo1.IndexBufferPrimitives);
                _dc.DrawIndexed(primInfo1.TotalIndexCount * thisCount, 0, start * primInfo1.TotalVertexCount);

                start += thisCount;
                count -= thisCount;
            }
            while (count > 0);

            // Slots 0 to 5 are cleared after the draws.
            _dc.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(1, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(2, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(3, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(4, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(5, new VertexBufferBinding(null, 0, 0));
        }

        /// <summary>
        /// Seven-array form of DrawInterleaved, binding slots 0 to 6 in argument order and
        /// splitting by the first type's IndexBufferPrimitives.
        /// </summary>
        public override void DrawInterleaved<T1, T2, T3, T4, T5, T6, T7>(
            GraphicsArray<T1> array1, 
            GraphicsArray<T2> array2, 
            GraphicsArray<T3> array3, 
            GraphicsArray<T4> array4, 
            GraphicsArray<T5> array5, 
            GraphicsArray<T6> array6, 
            GraphicsArray<T7> array7, 
            int start, 
            int count)
        {
            if (count == 0)
            {
                return;
            }

            var primInfo1 = PrimitiveInfos<T1>.Info;
            var primInfo2 = PrimitiveInfos<T2>.Info;
            var primInfo3 = PrimitiveInfos<T3>.Info;
            var primInfo4 = PrimitiveInfos<T4>.Info;
            var primInfo5 = PrimitiveInfos<T5>.Info;
            var primInfo6 = PrimitiveInfos<T6>.Info;
            var primInfo7 = PrimitiveInfos<T7>.Info;
            MultiPrimitiveInfo newMpi = MultiPrimitiveInfo.Instances<T1, T2, T3, T4, T5, T6, T7>.Instance;
            if (newMpi != _curMpi)
            {
                _dirty |= DirtyFlags.PrimitiveType;
            }

            // Flush and state update come before any array is bound, so the queued dynamic
            // primitives never read from these slots.
            FlushBufferedDynamicPrimitives(discard: false);
            if (_dirty != 0)
            {
                UpdateDirtyStates(newMpi);
            }

            var a1 = (D3D11BaseGraphicsArray<T1>)(object)array1;
            var a2 = (D3D11BaseGraphicsArray<T2>)(object)array2;
            var a3 = (D3D11BaseGraphicsArray<T3>)(object)array3;
            var a4 = (D3D11BaseGraphicsArray<T4>)(object)array4;
            var a5 = (D3D11BaseGraphicsArray<T5>)(object)array5;
            var a6 = (D3D11BaseGraphicsArray<T6>)(object)array6;
            var a7 = (D3D11BaseGraphicsArray<T7>)(object)array7;
            a1.UpdateDirtyData();
            a2.UpdateDirtyData();
            a3.UpdateDirtyData();
            a4.UpdateDirtyData();
            a5.UpdateDirtyData();
            a6.UpdateDirtyData();
            a7.UpdateDirtyData();
            _dc.InputAssembler.SetVertexBuffers(
                0,
                new VertexBufferBinding(a1._vertices, primInfo1.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                1,
                new VertexBufferBinding(a2._vertices, primInfo2.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                2,
                new VertexBufferBinding(a3._vertices, primInfo3.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                3,
                new VertexBufferBinding(a4._vertices, primInfo4.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                4,
                new VertexBufferBinding(a5._vertices, primInfo5.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                5,
                new VertexBufferBinding(a6._vertices, primInfo6.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                6,
                new VertexBufferBinding(a7._vertices, primInfo7.VertexLength, 0));

            do
            {
                // Pieces advance start for all seven arrays together through the shared base
                // vertex.
                int thisCount = Mathx.Min(count, primInfo1.IndexBufferPrimitives);
                _dc.DrawIndexed(primInfo1.TotalIndexCount * thisCount, 0, start * primInfo1.TotalVertexCount);

                start += thisCount;
                count -= thisCount;
            }
            while (count > 0);

            // Slots 0 to 6 are cleared after the draws.
            _dc.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(1, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(2, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(3, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(4, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(5, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(6, new VertexBufferBinding(null, 0, 0));
        }

        /// <summary>
        /// Eight-array form of DrawInterleaved, binding slots 0 to 7 in argument order; all other
        /// steps match the smaller forms.
        /// </summary>
        public override void DrawInterleaved<T1, T2, T3, T4, T5, T6, T7, T8>(
            GraphicsArray<T1> array1,
            GraphicsArray<T2> array2,
            GraphicsArray<T3> array3,
            GraphicsArray<T4> array4,
            GraphicsArray<T5> array5,
            GraphicsArray<T6> array6,
            GraphicsArray<T7> array7,
            GraphicsArray<T8> array8,
            int start,
            int count)
        {
            if (count == 0)
            {
                return;
            }

            var primInfo1 = PrimitiveInfos<T1>.Info;
            var primInfo2 = PrimitiveInfos<T2>.Info;
            var primInfo3 = PrimitiveInfos<T3>.Info;
            var primInfo4 = PrimitiveInfos<T4>.Info;
            var primInfo5 = PrimitiveInfos<T5>.Info;
            var primInfo6 = PrimitiveInfos<T6>.Info;
            var primInfo7 = PrimitiveInfos<T7>.Info;
            var primInfo8 = PrimitiveInfos<T8>.Info;
            // The eight-type MultiPrimitiveInfo supplies the input layout that describes all eight
            // slots.
            MultiPrimitiveInfo newMpi = MultiPrimitiveInfo.Instances<T1, T2, T3, T4, T5, T6, T7, T8>.Instance;
            if (newMpi != _curMpi)
            {
                _dirty |= DirtyFlags.PrimitiveType;
            }

            FlushBufferedDynamicPrimitives(discard: false);
            if (_dirty != 0)
            {
                UpdateDirtyStates(newMpi);
            }

            var a1 = (D3D11BaseGraphicsArray<T1>)(object)array1;
            var a2 = (D3D11BaseGraphicsArray<T2>)(object)array2;
            var a3 = (D3D11BaseGraphicsArray<T3>)(object)array3;
            var a4 = (D3D11BaseGraphicsArray<T4>)(object)array4;
            var a5 = (D3D11BaseGraphicsArray<T5>)(object)array5;
            var a6 = (D3D11BaseGraphicsArray<T6>)(object)array6;
            var a7 = (D3D11BaseGraphicsArray<T7>)(object)array7;
            var a8 = (D3D11BaseGraphicsArray<T8>)(object)array8;
            a1.UpdateDirtyData();
            a2.UpdateDirtyData();
            a3.UpdateDirtyData();
            a4.UpdateDirtyData();
            a5.UpdateDirtyData();
            a6.UpdateDirtyData();
            a7.UpdateDirtyData();
            a8.UpdateDirtyData();
            _dc.InputAssembler.SetVertexBuffers(
                0,
                new VertexBufferBinding(a1._vertices, primInfo1.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                1,
                new VertexBufferBinding(a2._vertices, primInfo2.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                2,
                new VertexBufferBinding(a3._vertices, primInfo3.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                3,
                new VertexBufferBinding(a4._vertices, primInfo4.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                4,
                new VertexBufferBinding(a5._vertices, primInfo5.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                5,
                new VertexBufferBinding(a6._vertices, primInfo6.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                6,
                new VertexBufferBinding(a7._vertices, primInfo7.VertexLength, 0));
            _dc.InputAssembler.SetVertexBuffers(
                7,
                new VertexBufferBinding(a8._vertices, primInfo8.VertexLength, 0));

            do
            {
                // As in the other forms, start * TotalVertexCount of the first type is the base
                // vertex for every slot.
                int thisCount = Mathx.Min(count, primInfo1.IndexBufferPrimitives);
                _dc.DrawIndexed(primInfo1.TotalIndexCount * thisCount, 0, start * primInfo1.TotalVertexCount);

                start += thisCount;
                count -= thisCount;
            }
            while (count > 0);

            // Slots 0 to 7 are cleared after the draws.
            _dc.InputAssembler.SetVertexBuffers(0, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(1, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(2, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(3, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(4, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(5, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(6, new VertexBufferBinding(null, 0, 0));
            _dc.InputAssembler.SetVertexBuffers(7, new VertexBufferBinding(null, 0, 0));
        }

        /// <summary>
        /// Clears color, depth and stencil of the current target; a null argument leaves that part
        /// untouched.
        /// </summary>
        public override void Clear(Color? color, float? depth, byte? stencil)
        {
            // Flushes first so primitives queued before the clear are drawn before it.
            FlushBufferedDynamicPrimitives(discard: false);

            RenderTargetView rtView;
            DepthStencilView dsView;
            // A null RenderTarget means the window's back-buffer and depth-stencil views.
            D3D11RenderTarget rt = (D3D11RenderTarget)RenderTarget;
            if (rt == null)
            {
                rtView = _rtView;
                dsView = _dsView;
            }
            else
            {
                rtView = rt.RenderTargetView;
                dsView = rt.DepthStencilView;
            }

            var renderRect = new IntRect(IntVector2D.Zero, CurrentRenderSize);
            // Direct clears fill the whole view and ignore viewport and scissor, so when either
            // restricts drawing the clear is done by drawing a quad instead. For example a 200x200
            // viewport in an 800x600 target takes the quad path, and only the viewport area is
            // cleared.
            if ((Viewport.HasValue && !Viewport.Value.Contains(renderRect)) ||
                (Clipper.HasValue && !Clipper.Value.Contains(renderRect)))
            {
                // Saves the states the quad path overrides; they are restored after the draw.
                var oldShader = Shader;
                var oldTransform = Transform;
                var oldTBM = TargetBlendMode;
                var oldDBM = DepthBufferMode;
                var oldSBM = StencilBufferMode;

                Shader = _clearShader;
                Transform = Matrix.YFlip;
                // With no color, color writes are disabled so only depth and stencil change.
                TargetBlendMode = color != null
                    ? TargetBlendMode.ReplaceNoBlend
                    : TargetBlendMode.DisableWriting;
                // Depth testing is off so the quad reaches every pixel; depth is written only when
                // a depth value is given.
                DepthBufferMode = new DepthBufferMode(testingEnabled: false, writingEnabled: depth != null);
                // The stencil test always passes and Replace writes the reference; with stencil
                // null the write mask is 0x00, so the stencil buffer keeps its contents.
                StencilBufferMode = new StencilBufferMode(
                    testMask: 0x00,
                    writeMask: (byte)(stencil == null ? 0x00 : 0xff),
                    reference: stencil ?? 0x00,
                    comparison: StencilComparison.Always,
                    modification: StencilModification.Replace);

                // The quad spans -1 to 1 on both axes with the clear color or Color.Zero, and SetZ
                // gives it the depth to clear to, or 0.
                Quad quad = new Quad(new Rect(-1, -1, 2, 2), color ?? Color.Zero);
                quad.SetZ(depth ?? 0);
                Draw(ref quad);

                Shader = oldShader;
                Transform = oldTransform;
                TargetBlendMode = oldTBM;
                DepthBufferMode = oldDBM;
                StencilBufferMode = oldSBM;
            }
            else
            {
                // Only the parts that were given are cleared; depth and stencil flags are combined
                // so a single call handles both.
                if (color != null)
                {
                    _dc.ClearRenderTargetView(rtView, color.Value.ToRawColor4());
                }

                if (depth != null || stencil != null)
                {
                    DepthStencilClearFlags flags = 0;
                    if (depth != null)
                    {
                        flags |= DepthStencilClearFlags.Depth;
                    }
                    if (stencil != null)
                    {
                        flags |= DepthStencilClearFlags.Stencil;
                    }
                    _dc.ClearDepthStencilView(dsView, flags, depth ?? 0, stencil ?? 0);
                }
            }
        }

        /// <summary>
        /// Render targets are created against this manager and its device.
        /// </summary>
        public override RenderTarget CreateRenderTarget(IntVector2D size)
        {
            return new D3D11RenderTarget(this, size);
        }

        /// <summary>
        /// Creates an empty array; Immutable is refused because an immutable D3D buffer must
        /// receive its contents at creation.
        /// </summary>
        public override GraphicsArray<T> CreateGraphicsArray<T>(int size, PerformanceMode perfMode)
        {
            switch (perfMode)
            {
                case PerformanceMode.Immutable:
                    throw new ArgumentException(
                        "Cannot specify PerformanceMode.Immutable without also providing initial data.",
                        nameof(perfMode));
                case PerformanceMode.Static:
                    return new D3D11StaticGraphicsArray<T>(this, size, null, PerformanceMode.Static);
                case PerformanceMode.Dynamic:
                    return new D3D11DynamicGraphicsArray<T>(this, size, null);
                case PerformanceMode.DynamicDiscard:
                    return new D3D11DynamicDiscardGraphicsArray<T>(this, size, null);
                default:
                    // Values outside the enum throw InvalidEnumArgumentException.
                    throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode, typeof(PerformanceMode));
            }
        }

        /// <summary>
        /// Creates an array filled from initData; a null initData gives an array of length 0, which
        /// Immutable refuses.
        /// </summary>
        public override GraphicsArray<T> CreateGraphicsArray<T>(T[] initData, PerformanceMode perfMode)
        {
            // Undefined enum values are rejected before the Immutable check.
            if (!Enum.IsDefined(typeof(PerformanceMode), perfMode))
            {
                throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode, typeof(PerformanceMode));
            }
            if (perfMode == PerformanceMode.Immutable && initData == null)
            {
                throw new ArgumentException(
                    "Cannot specify PerformanceMode.Immutable without also providing initial data.",
                    nameof(perfMode));
            }

            switch (perfMode)
            {
                // Immutable and Static both build the static array class, passing
                // PerformanceMode.Static.
                case PerformanceMode.Immutable:
                case PerformanceMode.Static:
                    return new D3D11StaticGraphicsArray<T>(
                        this,
                        initData?.Length ?? 0,
                        initData,
                        PerformanceMode.Static);
                case PerformanceMode.Dynamic:
                    return new D3D11DynamicGraphicsArray<T>(this, initData?.Length ?? 0, initData);
                case PerformanceMode.DynamicDiscard:
                    return new D3D11DynamicDiscardGraphicsArray<T>(this, initData?.Length ?? 0, initData);
                default:
                    throw new InvalidEnumArgumentException(nameof(perfMode), (int)perfMode, typeof(PerformanceMode));
            }
        }

        /// <summary>
        /// Returns a bitmap copy of the back buffer taken after the current frame ends. Awaiting
        /// the resumer first means OnFrameEnded has already flushed that frame's queued primitives.
        /// </summary>
        public override async Task<DrawingBitmap> GetScreenShot()
        {
            await _endFrameResumer.UntilResumed();
            // Width and height come from the back buffer because CopyResource needs source and
            // destination of the same size.
            var bkDesc = _window.BackBuffer.Description;

            // Single-sampled staging texture with one mip level that the CPU can map for reading.
            var tex2dDesc = new Texture2DDescription
            {
                ArraySize = 1,
                BindFlags = BindFlags.None,
                CpuAccessFlags = CpuAccessFlags.Read,
                Format = SharpDX.DXGI.Format.B8G8R8A8_UNorm,
                Width = bkDesc.Width,
                Height = bkDesc.Height,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                SampleDescription = new SampleDescription(1, 0),
                Usage = ResourceUsage.Staging
            };

            using (var stagingTex = new Texture2D(_dev, tex2dDesc))
            {
                _dc.CopyResource(_window.BackBuffer, stagingTex);
                var data = _dc.MapSubresource(stagingTex, 0, MapMode.Read, MapFlags.None);

                // Format32bppArgb stores each pixel in memory as blue, green, red, alpha, the same
                // byte order as B8G8R8A8_UNorm, so rows copy across unchanged.
                var result = new DrawingBitmap(bkDesc.Width, bkDesc.Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                using (BitmapLock lck = result.Lock(System.Drawing.Imaging.ImageLockMode.WriteOnly))
                {
                    unsafe
                    {
                        // Copies row by row because the mapped RowPitch may be wider than a row of
                        // pixels; for example with 4-byte pixels a 1000-pixel row copies 4000
                        // bytes even if the pitch is 4096.
                        for (int i = 0; i < bkDesc.Height; ++i)
                        {
                            Unsafe.CopyBlock(
                                (void*)lck.GetPointer(0, i),
                                (byte*)data.DataPointer + i * data.RowPitch,
                                (uint)(bkDesc.Width * sizeof(IntColor)));
                        }
                    }
                }

                // Unmaps before the using block disposes the staging texture.
                _dc.UnmapSubresource(stagingTex, 0);
                return result;
            }
        }

        /// <summary>
        /// Copies a region of the window's back buffer and depth-stencil texture into a render
        /// target, whatever target is currently bound.
        /// </summary>
        public override void CopyBackBufferTo(RenderTarget target, IntRect sourceRect, IntVector2D destLoc, bool copyRgba = true, bool copyDepthStencil = true)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            var dest = (D3D11RenderTarget)target;
            // Flushes so queued primitives have reached the back buffer before it is copied.
            FlushBufferedDynamicPrimitives(discard: false);
            if (copyRgba)
            {
                _dc.CopySubresourceRegion(
                    _window.BackBuffer,
                    0,
                    sourceRect.ToResourceRegion(),
                    dest.RgbaTexture,
                    0,
                    destLoc.X,
                    destLoc.Y);
            }
            // The depth-stencil copy reads the window's own depth-stencil texture, not that of any
            // bound render target.
            if (copyDepthStencil)
            {
                _dc.CopySubresourceRegion(
                    _depthStencil,
                    0,
                    sourceRect.ToResourceRegion(),
                    dest.DepthStencilTexture,
                    0,
                    destLoc.X,
                    destLoc.Y);
            }
        }

        /// <summary>
        /// Debug text holds only the concrete type name followed by a newline.
        /// </summary>
        public override string GetDebugText()
        {
            var result = new StringBuilder("");
            result.Append($"{GetType().Name}\n");
            return result.ToString();
        }

        /// <summary>
        /// No work is done at frame start.
        /// </summary>
        private void OnFrameBeginning()
        {
        }

        /// <summary>
        /// Draws what is still queued, then releases anything awaiting GetScreenShot.
        /// </summary>
        private void OnFrameEnded()
        {
            FlushBufferedDynamicPrimitives(false);
            _endFrameResumer.Resume();
        }

        /// <summary>
        /// Drops the views onto the old back buffer before the swap chain resizes it; they are
        /// unbound from the context only when the window itself is the current target, since a
        /// custom target is bound otherwise.
        /// </summary>
        private void OnSwapChainResizing()
        {
            if (RenderTarget == null)
            {
                _dc.OutputMerger.SetRenderTargets(null, (RenderTargetView)null);
            }

            _rtView.Dispose();
            _rtView = null;
            _dsView.Dispose();
            _dsView = null;
            _depthStencil.Dispose();
            _depthStencil = null;
        }

        /// <summary>
        /// Rebuilds the back-buffer view and a depth-stencil texture matching the new size and the
        /// window's antialiasing sample count.
        /// </summary>
        private void OnSwapChainResized()
        {
            var desc = _window.BackBuffer.Description;
            var renderWidth = desc.Width;
            var renderHeight = desc.Height;

            _rtView = new RenderTargetView(_dev, _window.BackBuffer);

            // D24_UNorm_S8_UInt gives 24 depth bits and 8 stencil bits; the sample count and
            // quality must match the back buffer for the two to be bound together, and quality is
            // the highest level the device reports for that count with B8G8R8A8_UNorm.
            var newDSDesc = new Texture2DDescription
            {
                ArraySize = 1,
                BindFlags = BindFlags.DepthStencil,
                CpuAccessFlags = CpuAccessFlags.None,
                Format = SharpDX.DXGI.Format.D24_UNorm_S8_UInt,
                Width = renderWidth,
                Height = renderHeight,
                MipLevels = 1,
                OptionFlags = ResourceOptionFlags.None,
                SampleDescription = new SampleDescription
                {
                    Count = (int)_window.AntialiasMode,
                    Quality = _dev.CheckMultisampleQualityLevels(Format.B8G8R8A8_UNorm, (int)_window.AntialiasMode) - 1
                },
                Usage = ResourceUsage.Default
            };
            _depthStencil = new Texture2D(_dev, newDSDesc);
            _dsView = new DepthStencilView(_dev, _depthStencil);
            // Binds the new views only when no custom render target is active, then reapplies the
            // viewport, which depends on the render size.
            if (RenderTarget == null)
            {
                _dc.OutputMerger.SetRenderTargets(_dsView, _rtView);
            }
            SetViewport(Viewport);
        }

        /// <summary>
        /// Draws the primitives queued in the dynamic buffer and maps it again for more writes.
        /// With discard true it remaps with WriteDiscard even when nothing is queued, which
        /// Draw(ref T) uses when the next primitive would not fit.
        /// </summary>
        internal void FlushBufferedDynamicPrimitives(bool discard)
        {
            if (_dynamicBytesQueued == 0 && !discard)
            {
                return;
            }

            // The buffer has to be unmapped before the GPU draws from it; the old pointer is
            // invalid from here on.
            _dc.UnmapSubresource(_dynamicVBuffer, 0);
            _dynamicVBufferMapBasePtr = IntPtr.Zero;

            if (_dynamicBytesQueued > 0)
            {
                // Binding at offset _dynamicBytesRendered makes the first queued vertex index 0,
                // so the shared index buffer starting at 0 works with a base vertex of 0.
                var vbBinding = new VertexBufferBinding(
                    _dynamicVBuffer,
                    _curMpi.Prim0.VertexLength,
                    _dynamicBytesRendered);
                _dc.InputAssembler.SetVertexBuffers(0, vbBinding);

                // Worked example: 4800 queued bytes of a 48-byte primitive with 6 indices give 100
                // primitives and 600 indices.
                int renderedPrims = _dynamicBytesQueued / _curMpi.Prim0.TotalLength;
                int numIndices = renderedPrims * _curMpi.Prim0.TotalIndexCount;

                _dc.DrawIndexed(numIndices, startIndexLocation: 0, baseVertexLocation: 0);

                _dynamicBytesRendered += _dynamicBytesQueued;
                _dynamicBytesQueued = 0;
            }

            // Remaps with WriteDiscard and restarts at offset zero when asked to, or when one more
            // primitive of the current type would not fit; otherwise WriteNoOverwrite keeps the
            // drawn bytes, which the GPU may still be reading, and later writes go after them.
            if (discard || 
                _dynamicBytesRendered + _dynamicBytesQueued + _curMpi.Prim0.TotalLength > DYNAMIC_BUFFER_BYTES)
            {
                _dynamicVBufferMapBasePtr = _dc.MapSubresource(
                    _dynamicVBuffer,
                    0,
                    MapMode.WriteDiscard,
                    MapFlags.None).DataPointer;
                _dynamicBytesRendered = 0;
            }
            else
            {
                _dynamicVBufferMapBasePtr = _dc.MapSubresource(
                    _dynamicVBuffer,
                    0,
                    MapMode.WriteNoOverwrite,
                    MapFlags.None).DataPointer;
            }
        }

        /// <summary>
        /// Applies each flagged state to the context, then clears every flag. The primitive-type
        /// step fetches the input layout from _curShader, so SetShader has to have run before the
        /// first draw.
        /// </summary>
        private void UpdateDirtyStates(MultiPrimitiveInfo mpi)
        {
            if ((_dirty & DirtyFlags.ConstantBuffers) != 0)
            {
                _curShader.UpdateDirtyBuffers(_dc);
            }
            if ((_dirty & DirtyFlags.PrimitiveType) != 0)
            {
                SetPrimitiveType(mpi);
            }
            if ((_dirty & DirtyFlags.TextureData) != 0)
            {
                _curShader.UpdateDirtyTextureData();
            }
            if ((_dirty & DirtyFlags.TextureSamplerStates) != 0)
            {
                _curShader.UpdateSamplerStates(_dc);
            }
            if ((_dirty & DirtyFlags.DepthStencilState) != 0)
            {
                UpdateDepthStencilState();
            }

            _dirty = 0;
        }

        /// <summary>
        /// Binds the input layout the shader builds for the whole combination, plus the topology
        /// and 16-bit index buffer of its first primitive type, and records the combination as
        /// current.
        /// </summary>
        private void SetPrimitiveType(MultiPrimitiveInfo primInfo)
        {
            _dc.InputAssembler.InputLayout = _curShader.GetInputLayout(_dev, primInfo);
            _dc.InputAssembler.PrimitiveTopology = primInfo.Prim0.UnderlyingTopology;
            _dc.InputAssembler.SetIndexBuffer(GetIndexBuffer(primInfo.Prim0), Format.R16_UInt, 0);
            _curMpi = primInfo;
        }

        /// <summary>
        /// Returns the cached index buffer for a primitive layout, building it on first request.
        /// The buffer repeats the layout's index pattern once per primitive, offset to that
        /// primitive's vertices.
        /// </summary>
        private Buffer GetIndexBuffer(PrimitiveInfo primInfo)
        {
            Buffer result;
            if (!_indexBuffers.TryGetValue(primInfo, out result))
            {
                var desc = new BufferDescription
                {
                    BindFlags = BindFlags.IndexBuffer,
                    CpuAccessFlags = CpuAccessFlags.None,
                    OptionFlags = ResourceOptionFlags.None,
                    SizeInBytes = sizeof (ushort) * INDEX_BUFFER_COUNT,
                    StructureByteStride = 0,
                    Usage = ResourceUsage.Immutable
                };
                IntPtr ptr, freeMemPtr;
                // Index data is built in 16-byte-aligned native memory and freed once the
                // immutable buffer has been created from it, since creation copies the initial
                // data.
                MemoryTools.AllocAligned(desc.SizeInBytes, 16, out ptr, out freeMemPtr);
                unsafe
                {
                    ushort* array = (ushort*) ptr;
                    // Worked example: for a pattern of 6 indices over 4 vertices, primitive i = 2
                    // writes the pattern plus 8 into entries 12 to 17.
                    for (int i = 0; i < primInfo.IndexBufferPrimitives; ++i)
                    {
                        int baseOffset = i * primInfo.TotalVertexCount;
                        for (int j = 0; j < primInfo.TotalIndexCount; ++j)
                        {
                            array[i * primInfo.TotalIndexCount + j] =
                                (ushort)(primInfo.IndexPattern[j] + baseOffset);
                        }
                    }
                }

                result = new Buffer(_dev, ptr, desc);
                MemoryTools.DeallocAligned(freeMemPtr);

                _indexBuffers.Add(primInfo, result);
            }
            return result;
        }

        private void SetBlendState(TargetBlendMode tbm)
        {
            // Modes are cached by their uint conversion, so a repeated mode reuses the state built
            // the first time.
            uint tbmKey = (uint)tbm;
            BlendState blendState;
            if (!_blendStates.TryGetValue(tbmKey, out blendState))
            {
                var desc = BlendStateDescription.Default();

                desc.RenderTarget[0].RenderTargetWriteMask = (ColorWriteMaskFlags)tbm.ChannelWriteMask;
                // Blending is turned off when no channel is written, or when both color and alpha
                // use source factor One and destination factor Zero with Add, Subtract or
                // ReverseSubtract; the factors and operators are still filled in below.
                desc.RenderTarget[0].IsBlendEnabled =
                    tbm.ChannelWriteMask != ChannelMask.None &&
                    !(tbm.SourceRgbFactor == BlendFactor.One &&
                    tbm.DestRgbFactor == BlendFactor.Zero &&
                    (tbm.RgbOperator == BlendOperator.Add || tbm.RgbOperator == BlendOperator.Subtract || tbm.RgbOperator == BlendOperator.ReverseSubtract) &&
                    tbm.SourceAlphaFactor == BlendFactor.One &&
                    tbm.DestAlphaFactor == BlendFactor.Zero &&
                    (tbm.AlphaOperator == BlendOperator.Add || tbm.AlphaOperator == BlendOperator.Subtract || tbm.AlphaOperator == BlendOperator.ReverseSubtract));
                desc.RenderTarget[0].SourceBlend = tbm.SourceRgbFactor.ToD3DBlendOption();
                desc.RenderTarget[0].DestinationBlend = tbm.DestRgbFactor.ToD3DBlendOption();
                desc.RenderTarget[0].BlendOperation = tbm.RgbOperator.ToD3DBlendOperation();
                desc.RenderTarget[0].SourceAlphaBlend = tbm.SourceAlphaFactor.ToD3DBlendOption();
                desc.RenderTarget[0].DestinationAlphaBlend = tbm.DestAlphaFactor.ToD3DBlendOption();
                desc.RenderTarget[0].AlphaBlendOperation = tbm.AlphaOperator.ToD3DBlendOperation();

                blendState = new BlendState(_dev, desc);
                _blendStates.Add(tbmKey, blendState);
                _toDispose.Add(blendState);
            }

            // A null blend factor and sample mask -1 enable every sample.
            _dc.OutputMerger.SetBlendState(blendState, null, -1);
        }

        private void UpdateDepthStencilState()
        {
            // Packs the stencil mode above the depth mode's low byte; for example stencil
            // 0x01020304 and depth 0x03 give key 0x0102030403.
            ulong key = (ulong)((uint)StencilBufferMode) << 8 | (byte)DepthBufferMode;
            DepthStencilState depthStencilState;
            if (!_depthStencilStates.TryGetValue(key, out depthStencilState))
            {
                var dbm = DepthBufferMode;
                var sbm = StencilBufferMode;

                // Stencil is enabled if it tests anything or can change anything; the read mask is
                // zeroed when the comparison is Always and the write mask when nothing is
                // modified.
                var testingStencil = sbm.Comparison != StencilComparison.Always;
                var usesStencil = sbm.Modification != StencilModification.Keep && sbm.WriteMask != 0;

                DepthStencilStateDescription desc = default(DepthStencilStateDescription);
                desc.IsDepthEnabled = dbm.TestingEnabled;
                desc.DepthWriteMask = dbm.WritingEnabled ? DepthWriteMask.All : DepthWriteMask.Zero;
                // Depth comparison is fixed at LessEqual, so a fragment at equal depth passes.
                desc.DepthComparison = Comparison.LessEqual;
                desc.IsStencilEnabled = testingStencil || usesStencil;
                desc.StencilReadMask = testingStencil ? sbm.TestMask : (byte)0;
                desc.StencilWriteMask = usesStencil ? sbm.WriteMask : (byte)0;
                desc.FrontFace.Comparison = sbm.Comparison.ToD3DComparison();
                desc.FrontFace.PassOperation = sbm.Modification.ToD3DStencilOperation();
                // The stencil value changes only when both tests pass; failing either keeps it,
                // and front and back faces share one setup.
                desc.FrontFace.FailOperation = StencilOperation.Keep;
                desc.FrontFace.DepthFailOperation = StencilOperation.Keep;
                desc.BackFace.Comparison = sbm.Comparison.ToD3DComparison();
                desc.BackFace.PassOperation = sbm.Modification.ToD3DStencilOperation();
                desc.BackFace.FailOperation = StencilOperation.Keep;
                desc.BackFace.DepthFailOperation = StencilOperation.Keep;
                depthStencilState = new DepthStencilState(_dev, desc);
                _depthStencilStates.Add(key, depthStencilState);
                _toDispose.Add(depthStencilState);
            }
            // The stencil reference is passed with every bind because D3D takes it here rather
            // than from the state object.
            _dc.OutputMerger.SetDepthStencilState(depthStencilState, StencilBufferMode.Reference);
        }

        /// <summary>
        /// Binds a new shader after telling the old one its textures are no longer bound;
        /// PrimitiveType is marked dirty because the input layout depends on the shader.
        /// </summary>
        private void SetShader(D3D11Shader shader)
        {
            _curShader?.MarkTexturesUnbound();
            _curShader = shader;
            _curShader.BindToContext(_dc);
            _dirty |= DirtyFlags.PrimitiveType;
        }

        /// <summary>
        /// Clamps the viewport to the current render size: no overlap becomes IntRect.Zero and null
        /// means the full target, with depth range 0 to 1. For example a viewport at (700, 500) of
        /// 200x200 on an 800x600 target is cut to 100x100.
        /// </summary>
        private void SetViewport(IntRect? viewport)
        {
            var renderRect = new IntRect(IntVector2D.Zero, CurrentRenderSize);
            if (viewport != null)
            {
                viewport = viewport.Value.FindIntersection(renderRect) ?? IntRect.Zero;
            }
            if (viewport == null)
            {
                _dc.Rasterizer.SetViewport(
                    0, 
                    0, 
                    renderRect.Width, 
                    renderRect.Height, 
                    0,
                    1);
            }
            else
            {
                var v = viewport.Value;
                _dc.Rasterizer.SetViewport(
                    v.X,
                    v.Y,
                    v.Width,
                    v.Height,
                    0,
                    1);
            }

            // The Viewport state change also changes the clipping rect, so we gotta reset that here too.
            SetScissorRect(Clipper);
        }

        /// <summary>
        /// Applies the clipper, clamped to the current viewport size; a clipper with no overlap
        /// becomes IntRect.Zero and still enables scissoring.
        /// </summary>
        private void SetScissorRect(IntRect? rect)
        {
            var renderRect = new IntRect(IntVector2D.Zero, CurrentViewportSize);
            if (rect != null)
            {
                rect = rect.Value.FindIntersection(renderRect) ?? IntRect.Zero;
            }
            // A clipper that is null or covers the whole viewport needs no scissor test, so the
            // state without it is used.
            if (rect == null || rect == renderRect)
            {
                _dc.Rasterizer.State = _scissorDisabledRasterizerState;
            }
            else
            {
                var r = rect.Value;
                // The clipper is relative to the viewport while D3D scissor rectangles use target
                // coordinates, so it is shifted by the viewport's location; a clipper at (10, 10)
                // inside a viewport at (100, 50) moves to (110, 60).
                if (Viewport != null)
                {
                    r.Location += Viewport.Value.Location;
                }
                _dc.Rasterizer.State = _scissorEnabledRasterizerState;
                _dc.Rasterizer.SetScissorRectangle(
                    r.Left,
                    r.Top,
                    r.Right,
                    r.Bottom);
            }
        }

        /// <summary>
        /// Binds the given render target, or the back-buffer views for null, then reapplies
        /// viewport and scissor because both are clamped against the new render size.
        /// </summary>
        private void SetRenderTarget(D3D11RenderTarget renderTarget)
        {
            if (renderTarget != null)
            {
                _dc.OutputMerger.SetRenderTargets(renderTarget.DepthStencilView, renderTarget.RenderTargetView);
            }
            else
            {
                _dc.OutputMerger.SetRenderTargets(_dsView, _rtView);
            }
            SetViewport(Viewport);
            SetScissorRect(Clipper);
        }

        /// <summary>
        /// Reacts to a base-class render-state change after flushing the queue, so queued
        /// primitives use the old state. An unknown property throws ArgumentOutOfRangeException.
        /// </summary>
        protected override void OnStateChanged(RenderStateProperty changedProperty)
        {
            FlushBufferedDynamicPrimitives(false);

            switch (changedProperty)
            {
                case RenderStateProperty.Shader:
                    // A null Shader falls back to DefaultShader.
                    SetShader((D3D11Shader)Shader ?? (D3D11Shader)DefaultShader);
                    break;
                case RenderStateProperty.Viewport:
                    SetViewport(Viewport);
                    break;
                case RenderStateProperty.Clipper:
                    SetScissorRect(Clipper);
                    break;
                case RenderStateProperty.RenderTarget:
                    SetRenderTarget((D3D11RenderTarget)RenderTarget);
                    break;
                case RenderStateProperty.BlendMode:
                    SetBlendState(TargetBlendMode);
                    break;
                // Depth and stencil changes are only marked dirty, so several changes before a
                // draw build or look up a single state.
                case RenderStateProperty.DepthBuffer:
                case RenderStateProperty.StencilBuffer:
                    _dirty |= DirtyFlags.DepthStencilState;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(changedProperty), changedProperty, null);
            }
        }

        /// <summary>
        /// Flushes before changing the value so queued primitives keep the old one, updates the
        /// constant in the shader's buffer and marks constant buffers for upload before the next
        /// draw.
        /// </summary>
        protected override void OnCurrentBoolConstantChanged(ShaderConstant curConstant, bool value)
        {
            FlushBufferedDynamicPrimitives(false);
            ((D3D11Shader.D3D11BufferConstant)curConstant).Update((RawBool)value);
            _dirty |= DirtyFlags.ConstantBuffers;
        }

        /// <summary>
        /// Integer form of the constant update: flush, write the value, mark ConstantBuffers dirty.
        /// </summary>
        protected override void OnCurrentIntConstantChanged(ShaderConstant curConstant, int value)
        {
            FlushBufferedDynamicPrimitives(false);
            ((D3D11Shader.D3D11BufferConstant)curConstant).Update(value);
            _dirty |= DirtyFlags.ConstantBuffers;
        }

        /// <summary>
        /// Float form of the constant update, with the same flush-then-mark order.
        /// </summary>
        protected override void OnCurrentFloatConstantChanged(ShaderConstant curConstant, float value)
        {
            FlushBufferedDynamicPrimitives(false);
            ((D3D11Shader.D3D11BufferConstant)curConstant).Update(value);
            _dirty |= DirtyFlags.ConstantBuffers;
        }

        /// <summary>
        /// Two-component vector form of the constant update.
        /// </summary>
        protected override void OnCurrentVector2DConstantChanged(ShaderConstant curConstant, Vector2D value)
        {
            FlushBufferedDynamicPrimitives(false);
            ((D3D11Shader.D3D11BufferConstant)curConstant).Update(value);
            _dirty |= DirtyFlags.ConstantBuffers;
        }

        /// <summary>
        /// Three-component vector form of the constant update.
        /// </summary>
        protected override void OnCurrentVector3DConstantChanged(ShaderConstant curConstant, Vector3D value)
        {
            FlushBufferedDynamicPrimitives(false);
            ((D3D11Shader.D3D11BufferConstant)curConstant).Update(value);
            _dirty |= DirtyFlags.ConstantBuffers;
        }

        /// <summary>
        /// Four-component vector form of the constant update.
        /// </summary>
        protected override void OnCurrentVector4DConstantChanged(ShaderConstant curConstant, Vector4D value)
        {
            FlushBufferedDynamicPrimitives(false);
            ((D3D11Shader.D3D11BufferConstant)curConstant).Update(value);
            _dirty |= DirtyFlags.ConstantBuffers;
        }

        /// <summary>
        /// Color form of the constant update.
        /// </summary>
        protected override void OnCurrentColorConstantChanged(ShaderConstant curConstant, Color value)
        {
            FlushBufferedDynamicPrimitives(false);
            ((D3D11Shader.D3D11BufferConstant)curConstant).Update(value);
            _dirty |= DirtyFlags.ConstantBuffers;
        }

        /// <summary>
        /// Matrix form; the value is passed by pointer and written into the constant buffer like
        /// the other forms.
        /// </summary>
        protected override unsafe void OnCurrentMatrixConstantChanged(ShaderConstant curConstant, Matrix* value)
        {
            FlushBufferedDynamicPrimitives(false);
            ((D3D11Shader.D3D11BufferConstant)curConstant).Update(value);
            _dirty |= DirtyFlags.ConstantBuffers;
        }

        /// <summary>
        /// Binds a texture to a shader's texture slot at once instead of through the dirty flags;
        /// null binds the white texture. The texture's pending data is updated before it is bound.
        /// </summary>
        protected override void OnCurrentTextureConstantChanged(ShaderConstant curConstant, Texture value)
        {
            FlushBufferedDynamicPrimitives(false);
            var d3dTex = (ID3D11Texture)(value ?? _whiteTex);
            d3dTex.UpdateDirtyData();
            var texConstant = (D3D11Shader.D3D11TextureConstant)curConstant;
            texConstant.UpdateTexture(_dc, d3dTex);
        }

        /// <summary>
        /// Fills a sampler description from the two modes; Point sampling still filters mips
        /// linearly, and Clamp or Wrap applies to all three axes. Values outside either enum throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void GetSamplerStateDescription(
            TextureSampleMode sampleMode,
            TextureUVMode uvMode,
            out SamplerStateDescription desc)
        {
            desc = SamplerStateDescription.Default();

            switch (sampleMode)
            {
                case TextureSampleMode.Point:
                    desc.Filter = Filter.MinMagPointMipLinear;
                    break;
                case TextureSampleMode.Linear:
                    desc.Filter = Filter.MinMagMipLinear;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(sampleMode), sampleMode, null);
            }
            switch (uvMode)
            {
                case TextureUVMode.Clamp:
                    desc.AddressU = TextureAddressMode.Clamp;
                    desc.AddressV = TextureAddressMode.Clamp;
                    desc.AddressW = TextureAddressMode.Clamp;
                    break;
                case TextureUVMode.Wrap:
                    desc.AddressU = TextureAddressMode.Wrap;
                    desc.AddressV = TextureAddressMode.Wrap;
                    desc.AddressW = TextureAddressMode.Wrap;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(uvMode), uvMode, null);
            }
        }

        /// <summary>
        /// Registers an object for disposal with the manager; registering the same weak reference
        /// twice throws.
        /// </summary>
        internal void AddOwnedDisposable(WeakReference<IDisposable> wr)
        {
            if (!_ownedDisposables.TryAdd(wr, null))
            {
                throw new Exception("Internal error.");
            }
        }

        /// <summary>
        /// Unregisters an object; removing a weak reference that was never added, or was already
        /// removed, throws.
        /// </summary>
        internal void RemoveOwnedDisposable(WeakReference<IDisposable> wr)
        {
            object temp;
            if (!_ownedDisposables.TryRemove(wr, out temp))
            {
                throw new Exception("Internal error.");
            }
        }
    }
}
