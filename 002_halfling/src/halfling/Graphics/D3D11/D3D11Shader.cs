/*
 * Compiles one HLSL source, from a file or from in-memory text, into a Direct3D 11 vertex and
 * pixel shader pair for the device's feature level, and exposes their parameters as named
 * constants. Reflection on each compiled stage builds dynamic constant buffers backed by aligned
 * CPU memory, plus texture constants that each pair a Texture2D with a sampler named after it.
 * Setting a constant writes into that CPU memory and marks its buffer dirty. UpdateDirtyBuffers
 * then uploads the dirty buffers, and BindToContext sets both stages and their buffer arrays on a
 * context. Input layouts are built from the kept vertex bytecode and cached per vertex-stream
 * combination, and disposal releases the shaders, buffers, aligned memory and layouts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Halfling.Geometry;
using Halfling.IO;
using Halfling.Logging;
using Halfling.Performance;
using SharpDX;
using SharpDX.D3DCompiler;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using BindFlags = SharpDX.Direct3D11.BindFlags;
using Buffer = SharpDX.Direct3D11.Buffer;
using Device = SharpDX.Direct3D11.Device;
using Path = Halfling.IO.Path;
using PixelShader = SharpDX.Direct3D11.PixelShader;
using Resource = SharpDX.Direct3D11.Resource;
using VertexShader = SharpDX.Direct3D11.VertexShader;

namespace Halfling.Graphics.D3D11
{
    /// <summary>
    /// Constant buffers are shared across stages by name: a cbuffer that both stages declare gets
    /// one Buffer and one CBufferState, and its variables become constants only once.
    /// </summary>
    internal class D3D11Shader : Shader
    {
        /// <summary>
        /// Owning graphics manager; its device is used for all compilation-time resource creation
        /// and it is returned from GetGraphicsManager.
        /// </summary>
        private readonly D3D11GraphicsManager _gfx;
        private VertexShader _vertShader;
        /// <summary>
        /// Per-stage constant buffer arrays, ordered as reflection lists the stage's cbuffers and
        /// bound from slot 0 by BindToContext; entries may point at buffers shared with the other
        /// stage.
        /// </summary>
        private Buffer[] _vertBufs;
        /// <summary>
        /// Kept after compilation because InputLayout creation must validate element layouts
        /// against the vertex shader's input signature.
        /// </summary>
        private readonly byte[] _vertBytecode;
        private PixelShader _pixShader;
        private Buffer[] _pixBufs;
        /// <summary>
        /// Every distinct constant buffer in the shader, with its CPU-side shadow copy; searched by
        /// name so a cbuffer seen in the vertex stage is reused by the pixel stage.
        /// </summary>
        private readonly List<CBufferState> _bufferStates = new List<CBufferState>();
        private readonly List<ShaderConstant> _constants = new List<ShaderConstant>();

        public override IReadOnlyList<ShaderConstant> Constants { get; }

        /// <summary>
        /// Lookup for GetConstant and friends; the key includes the type, so the same name with two
        /// different constant types would occupy two entries.
        /// </summary>
        private readonly Dictionary<(ShaderConstantID, ShaderConstantType), ShaderConstant>
            _constantsByIdAndType =
                new Dictionary<(ShaderConstantID, ShaderConstantType), ShaderConstant>();

        /// <summary>
        /// Texture constants only, kept apart so the per-frame texture loops need no type checks.
        /// </summary>
        private readonly List<D3D11TextureConstant> _textureConstants = new List<D3D11TextureConstant>();

        /// <summary>
        /// One layout per vertex stream combination, created on first request and disposed with the
        /// shader.
        /// </summary>
        private readonly Dictionary<MultiPrimitiveInfo, InputLayout> _inputLayouts =
            new Dictionary<MultiPrimitiveInfo, InputLayout>();

        /// <summary>
        /// Applied to both stages in both constructors.
        /// </summary>
        private const ShaderFlags FLAGS = ShaderFlags.OptimizationLevel3;
        private bool _disposed;

        /// <summary>
        /// Compiles the vertex entry point first and then the pixel one from the same file, so a
        /// vertex failure throws before any pixel work; both reflections stay alive until their
        /// signatures have been compared.
        /// </summary>
        internal D3D11Shader(D3D11GraphicsManager gfx, AbsolutePath filepath, string vertexEntryPoint, string pixelEntryPoint) :
            base(new CreationParameters(filepath, vertexEntryPoint, pixelEntryPoint))
        {
            if (gfx == null)
            {
                throw new ArgumentNullException(nameof(gfx));
            }

            if (filepath == null)
            {
                throw new ArgumentNullException(nameof(filepath));
            }

            if (vertexEntryPoint == null)
            {
                throw new ArgumentNullException(nameof(vertexEntryPoint));
            }

            if (pixelEntryPoint == null)
            {
                throw new ArgumentNullException(nameof(pixelEntryPoint));
            }

            _gfx = gfx;

            // Read-only view over _constants, so constants added later in this constructor are
            // visible through it.
            Constants = _constants.AsReadOnly();

            var dev = gfx._dev;

            // For example Level_10_1 yields "4_1", so the profiles become "vs_4_1" and "ps_4_1".
            var profileSuffix = GetProfileSuffix(dev.FeatureLevel);

            // Local #include paths that are not rooted are resolved against the shader file's own
            // directory.
            var shaderFolder = new AbsolutePath(filepath.Directory);

            ShaderReflection vertSr;
            // The handler is disposed after each compile; one handler per stage keeps the entry
            // point in its error messages correct.
            using (var includeHandler = new IncludeHandler(this, vertexEntryPoint, shaderFolder))
            {
                var vertRes = ShaderBytecode.CompileFromFile(filepath,
                    vertexEntryPoint,
                    $"vs_{profileSuffix}",
                    FLAGS,
                    EffectFlags.None,
                    GetShaderMacros("VS_", gfx._dev.FeatureLevel),
                    includeHandler);

                // Any of the three failure signals is fatal, and the compiler message goes into
                // the exception.
                if (vertRes.HasErrors || vertRes.ResultCode.Failure || vertRes.Bytecode == null)
                {
                    throw new ShaderCompileException(filepath, vertexEntryPoint, vertRes.Message);
                }

                // A successful compile can still return warnings; they are logged rather than
                // discarded.
                if (!string.IsNullOrEmpty(vertRes.Message))
                {
                    Logger.Log($"Output compiling shader '{filepath}' ({vertexEntryPoint}):\n" + vertRes.Message);
                }

                _vertShader = new VertexShader(gfx._dev, vertRes.Bytecode.Data);
                vertSr = new ShaderReflection(vertRes.Bytecode.Data);
                // Must follow _vertShader creation order only loosely, but must precede the pixel
                // stage so shared cbuffers are first created from the vertex stage's reflection.
                ProcessShaderConstants(dev, vertSr, ref _vertBufs, SubShaderType.Vertex);
                _vertBytecode = vertRes.Bytecode.Data;
            }

            ShaderReflection pixSr;
            using (var includeHandler = new IncludeHandler(this, pixelEntryPoint, shaderFolder))
            {
                var pixRes = ShaderBytecode.CompileFromFile(filepath,
                    pixelEntryPoint,
                    $"ps_{profileSuffix}",
                    FLAGS,
                    EffectFlags.None,
                    GetShaderMacros("PS_", gfx._dev.FeatureLevel),
                    includeHandler);

                if (pixRes.HasErrors || pixRes.ResultCode.Failure || pixRes.Bytecode == null)
                {
                    throw new ShaderCompileException(filepath, pixelEntryPoint, pixRes.Message);
                }

                if (!string.IsNullOrEmpty(pixRes.Message))
                {
                    Logger.Log($"Output compiling shader '{filepath}' ({pixelEntryPoint}):\n" + pixRes.Message);
                }

                _pixShader = new PixelShader(gfx._dev, pixRes.Bytecode.Data);
                pixSr = new ShaderReflection(pixRes.Bytecode.Data);
                ProcessShaderConstants(dev, pixSr, ref _pixBufs, SubShaderType.Pixel);
            }

            // Runs after both stages are processed, so an incompatible pair throws only after
            // buffers and constants were created.
            VerifyShaderCompatibility(vertSr, pixSr);

            vertSr.Dispose();
            pixSr.Dispose();
        }

        /// <summary>
        /// Same pipeline as the file constructor but compiles from raw source bytes with no include
        /// handler, so #include directives have nothing to resolve against; compiler warnings are
        /// not logged here.
        /// </summary>
        internal D3D11Shader(D3D11GraphicsManager gfx, byte[] textBytes, string vertexEntryPoint, string pixelEntryPoint) :
            base(new CreationParameters(null, vertexEntryPoint, pixelEntryPoint))
        {
            if (gfx == null)
            {
                throw new ArgumentNullException(nameof(gfx));
            }

            if (textBytes == null)
            {
                throw new ArgumentNullException(nameof(textBytes));
            }

            if (vertexEntryPoint == null)
            {
                throw new ArgumentNullException(nameof(vertexEntryPoint));
            }

            if (pixelEntryPoint == null)
            {
                throw new ArgumentNullException(nameof(pixelEntryPoint));
            }

            _gfx = gfx;

            Constants = _constants.AsReadOnly();

            var dev = gfx._dev;

            var profileSuffix = GetProfileSuffix(dev.FeatureLevel);

            // The "VS_" and "PS_" prefixes let shared source test which stage is being compiled
            // through the generated macros.
            var vertRes = ShaderBytecode.Compile(textBytes,
                vertexEntryPoint,
                $"vs_{profileSuffix}",
                FLAGS, EffectFlags.None,
                GetShaderMacros("VS_", gfx._dev.FeatureLevel));

            if (vertRes.HasErrors || vertRes.ResultCode.Failure || vertRes.Bytecode == null)
            {
                throw new ShaderCompileException(vertexEntryPoint, vertRes.Message);
            }

            _vertShader = new VertexShader(gfx._dev, vertRes.Bytecode.Data);
            var vertSr = new ShaderReflection(vertRes.Bytecode.Data);
            ProcessShaderConstants(dev, vertSr, ref _vertBufs, SubShaderType.Vertex);
            _vertBytecode = vertRes.Bytecode.Data;

            var pixRes = ShaderBytecode.Compile(textBytes, pixelEntryPoint, $"ps_{profileSuffix}",
                FLAGS,
                EffectFlags.None, GetShaderMacros("PS_", gfx._dev.FeatureLevel));

            if (pixRes.HasErrors || pixRes.ResultCode.Failure || pixRes.Bytecode == null)
            {
                throw new ShaderCompileException(pixelEntryPoint, pixRes.Message);
            }

            _pixShader = new PixelShader(gfx._dev, pixRes.Bytecode.Data);
            var pixSr = new ShaderReflection(pixRes.Bytecode.Data);
            ProcessShaderConstants(dev, pixSr, ref _pixBufs, SubShaderType.Pixel);

            // Reflections are disposed only after verification because it reads their parameter
            // descriptions.
            VerifyShaderCompatibility(vertSr, pixSr);

            vertSr.Dispose();
            pixSr.Dispose();
        }

        /// <summary>
        /// Finalizer path passes false, which only marks the object disposed and leaves managed D3D
        /// objects alone.
        /// </summary>
        ~D3D11Shader()
        {
            Dispose(false);
        }

        /// <summary>
        /// Calls the base Dispose first, then releases shaders, constant buffers with their aligned
        /// memory, and cached input layouts once; repeat calls are ignored through _disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);

            if (!_disposed)
            {
                if (disposing)
                {
                    // Suppressing finalization here means an explicitly disposed shader never
                    // re-enters Dispose from the finalizer.
                    GC.SuppressFinalize(this);

                    _vertShader?.Dispose();
                    _vertShader = null;
                    _vertBufs = null;

                    _pixShader?.Dispose();
                    _pixShader = null;
                    _pixBufs = null;

                    // Each state's Buffer is disposed before the state frees its aligned shadow
                    // memory; the per-stage arrays only referenced these buffers, so clearing them
                    // above is enough.
                    for (var i = 0; i < _bufferStates.Count; i++)
                    {
                        var state = _bufferStates[i];
                        if (state != null)
                        {
                            state.Buffer.Dispose();
                            state.Dispose();
                        }
                    }

                    _bufferStates.Clear();

                    foreach (var il in _inputLayouts.Values)
                    {
                        il.Dispose();
                    }

                    _inputLayouts.Clear();
                }

                _disposed = true;
            }
        }

        /// <summary>
        /// Dictionary indexer semantics: a missing id/type pair throws KeyNotFoundException; use
        /// TryGetConstant when absence is expected.
        /// </summary>
        public override ShaderConstant GetConstant(ShaderConstantID id, ShaderConstantType type)
        {
            return _constantsByIdAndType[(id, type)];
        }

        public override bool TryGetConstant(ShaderConstantID id, ShaderConstantType type, out ShaderConstant sc)
        {
            return _constantsByIdAndType.TryGetValue((id, type), out sc);
        }

        public override bool DefinesConstant(ShaderConstantID id, ShaderConstantType type)
        {
            return _constantsByIdAndType.ContainsKey((id, type));
        }

        /// <summary>
        /// Binds buffer arrays starting at slot 0 for each stage; dirty data is uploaded separately
        /// by UpdateDirtyBuffers.
        /// </summary>
        internal void BindToContext(DeviceContext dc)
        {
            dc.VertexShader.Set(_vertShader);
            dc.VertexShader.SetConstantBuffers(0, _vertBufs);

            dc.PixelShader.Set(_pixShader);
            dc.PixelShader.SetConstantBuffers(0, _pixBufs);
        }

        /// <summary>
        /// Uploads every buffer state whose IsDirty flag is set; call after constant Update calls
        /// and before drawing so the GPU sees the new values.
        /// </summary>
        internal void UpdateDirtyBuffers(DeviceContext dc)
        {
            var count = _bufferStates.Count;
            for (var i = 0; i < count; i++)
            {
                _bufferStates[i].UpdateDirtyState(dc);
            }
        }

        /// <summary>
        /// Builds a layout by concatenating each primitive type's input elements, assigning
        /// primitive i's elements to vertex buffer slot i, and caches the result under the given
        /// info.
        /// </summary>
        internal InputLayout GetInputLayout(Device dev, MultiPrimitiveInfo mpi)
        {
            if (!_inputLayouts.TryGetValue(mpi, out var il))
            {
                var inputElements = new List<InputElement>();
                for (var i = 0; i < mpi.PrimitiveTypeCount; ++i)
                {
                    var primInfo = mpi[i];

                    // A null entry ends the list, so later entries are ignored; with entries A, B,
                    // null, C only A and B contribute, in slots 0 and 1.
                    if (primInfo == null)
                    {
                        break;
                    }

                    for (var j = 0; j < primInfo.InputElements.Length; ++j)
                    {
                        var inputElem = primInfo.InputElements[j];
                        // The slot index equals the primitive's position in the info, matching
                        // which vertex buffer the draw binds for it.
                        inputElem.Slot = i;
                        inputElements.Add(inputElem);
                    }
                }

                // InputLayout creation checks the elements against _vertBytecode's input
                // signature.
                il = new InputLayout(dev, _vertBytecode, inputElements.ToArray());
                _inputLayouts.Add(mpi, il);
            }

            return il;
        }

        /// <summary>
        /// Releases each texture constant's bind-count hold and forgets its cached texture and
        /// sampler, so the next UpdateTexture rebinds even the same texture.
        /// </summary>
        internal void MarkTexturesUnbound()
        {
            var count = _textureConstants.Count;
            for (var i = 0; i < count; ++i)
            {
                _textureConstants[i].MarkUnbound();
            }
        }

        /// <summary>
        /// Forwards to each currently bound texture so it can push its own pending data; constants
        /// with nothing bound do nothing.
        /// </summary>
        internal void UpdateDirtyTextureData()
        {
            var count = _textureConstants.Count;
            for (var i = 0; i < count; ++i)
            {
                _textureConstants[i].UpdateBoundDirtyData();
            }
        }

        /// <summary>
        /// Re-sends a sampler only where the bound texture's sampler object has changed since last
        /// set.
        /// </summary>
        internal void UpdateSamplerStates(DeviceContext dc)
        {
            var count = _textureConstants.Count;
            for (var i = 0; i < count; ++i)
            {
                _textureConstants[i].UpdateSamplerState(dc);
            }
        }

        /// <summary>
        /// Maps a feature level to the shader model suffix; 9_1 and 9_2 share one profile, as do
        /// 11_0 and 11_1, and any other level throws.
        /// </summary>
        private static string GetProfileSuffix(FeatureLevel featureLvl)
        {
            switch (featureLvl)
            {
                case FeatureLevel.Level_9_1:
                case FeatureLevel.Level_9_2:
                    return "4_0_level_9_1";
                case FeatureLevel.Level_9_3:
                    return "4_0_level_9_3";
                case FeatureLevel.Level_10_0:
                    return "4_0";
                case FeatureLevel.Level_10_1:
                    return "4_1";
                case FeatureLevel.Level_11_0:
                case FeatureLevel.Level_11_1:
                    return "5_0";
                default:
                    throw new ArgumentOutOfRangeException(nameof(featureLvl), featureLvl, null);
            }
        }

        /// <summary>
        /// Defines an exact-profile macro plus cumulative GTE_ and LTE_ macros so HLSL can branch
        /// on capability with #ifdef. For Level_10_0 and prefix "VS_" the result is VS_4_0,
        /// GTE_VS_4_0_level_9_1, GTE_VS_4_0_level_9_3, GTE_VS_4_0, LTE_VS_4_0, LTE_VS_4_1 and
        /// LTE_VS_5_0.
        /// </summary>
        private static ShaderMacro[] GetShaderMacros(string prefix, FeatureLevel featureLvl)
        {
            var macros = new List<ShaderMacro>();

            // The exact macro mirrors GetProfileSuffix; a level outside these branches gets no
            // exact macro.
            if (featureLvl == FeatureLevel.Level_9_1 || featureLvl == FeatureLevel.Level_9_2)
            {
                macros.Add(new ShaderMacro(prefix + "4_0_level_9_1", null));
            }
            else if (featureLvl == FeatureLevel.Level_9_3)
            {
                macros.Add(new ShaderMacro(prefix + "4_0_level_9_3", null));
            }
            else if (featureLvl == FeatureLevel.Level_10_0)
            {
                macros.Add(new ShaderMacro(prefix + "4_0", null));
            }
            else if (featureLvl == FeatureLevel.Level_10_1)
            {
                macros.Add(new ShaderMacro(prefix + "4_1", null));
            }
            else if (featureLvl == FeatureLevel.Level_11_0 || featureLvl == FeatureLevel.Level_11_1)
            {
                macros.Add(new ShaderMacro(prefix + "5_0", null));
            }

            // The GTE_ and LTE_ checks rely on FeatureLevel values increasing with capability.
            if (featureLvl >= FeatureLevel.Level_9_1)
            {
                macros.Add(new ShaderMacro($"GTE_{prefix}4_0_level_9_1", null));
            }

            if (featureLvl >= FeatureLevel.Level_9_3)
            {
                macros.Add(new ShaderMacro($"GTE_{prefix}4_0_level_9_3", null));
            }

            if (featureLvl >= FeatureLevel.Level_10_0)
            {
                macros.Add(new ShaderMacro($"GTE_{prefix}4_0", null));
            }

            if (featureLvl >= FeatureLevel.Level_10_1)
            {
                macros.Add(new ShaderMacro($"GTE_{prefix}4_1", null));
            }

            if (featureLvl >= FeatureLevel.Level_11_0)
            {
                macros.Add(new ShaderMacro($"GTE_{prefix}5_0", null));
            }

            // Uses Level_9_2 as the bound because 9_1 and 9_2 share the lowest profile.
            if (featureLvl <= FeatureLevel.Level_9_2)
            {
                macros.Add(new ShaderMacro($"LTE_{prefix}4_0_level_9_1", null));
            }

            if (featureLvl <= FeatureLevel.Level_9_3)
            {
                macros.Add(new ShaderMacro($"LTE_{prefix}4_0_level_9_3", null));
            }

            if (featureLvl <= FeatureLevel.Level_10_0)
            {
                macros.Add(new ShaderMacro($"LTE_{prefix}4_0", null));
            }

            if (featureLvl <= FeatureLevel.Level_10_1)
            {
                macros.Add(new ShaderMacro($"LTE_{prefix}4_1", null));
            }

            if (featureLvl <= FeatureLevel.Level_11_1)
            {
                macros.Add(new ShaderMacro($"LTE_{prefix}5_0", null));
            }

            return macros.ToArray();
        }

        /// <summary>
        /// Requires the vertex outputs to match the pixel inputs one for one, in order, by
        /// semantic, index, register, system value, component type and stream.
        /// </summary>
        private void VerifyShaderCompatibility(ShaderReflection vertSr, ShaderReflection pixSr)
        {
            var vertDesc = vertSr.Description;
            var pixDesc = pixSr.Description;

            // A count mismatch fails outright; for example a vertex stage emitting SV_POSITION and
            // TEXCOORD0 paired with a pixel stage reading only TEXCOORD0 gives 2 against 1 and
            // throws.
            if (vertDesc.OutputParameters != pixDesc.InputParameters)
            {
                throw new ShaderCompileException(CreateParams.FilePath,
                    $"{CreateParams.VertexEntryPoint}/{CreateParams.PixelEntryPoint}",
                    "Vertex shader output is not compatible with pixel shader input.");
            }

            // Parameters are compared by index, so the same semantics in a different order also
            // fail.
            for (var i = 0; i < vertDesc.OutputParameters; i++)
            {
                var vertParam = vertSr.GetOutputParameterDescription(i);
                var pixParam = pixSr.GetInputParameterDescription(i);

                if (vertParam.SemanticName != pixParam.SemanticName ||
                    vertParam.SemanticIndex != pixParam.SemanticIndex ||
                    vertParam.Register != pixParam.Register ||
                    vertParam.SystemValueType != pixParam.SystemValueType ||
                    vertParam.ComponentType != pixParam.ComponentType ||
                    vertParam.Stream != pixParam.Stream)
                {
                    throw new ShaderCompileException(CreateParams.FilePath,
                        $"{CreateParams.VertexEntryPoint}/{CreateParams.PixelEntryPoint}",
                        "Vertex shader output is not compatible with pixel shader input.");
                }
            }
        }

        /// <summary>
        /// Fills one stage's buffer array from its reflected cbuffers, creating buffers and
        /// constants for names not seen before, then registers Texture2D resources as texture
        /// constants and records this stage's texture and sampler slots on them.
        /// </summary>
        private void ProcessShaderConstants(Device dev, ShaderReflection sr, ref Buffer[] shaderSpecificBufs, SubShaderType subShaderType)
        {
            var shaderDesc = sr.Description;

            var numConstantBuffers = shaderDesc.ConstantBuffers;
            // Sized by the stage's cbuffer count and filled in reflection order; a stage with no
            // cbuffers gets an empty array.
            shaderSpecificBufs = new Buffer[numConstantBuffers];
            for (var i = 0; i < numConstantBuffers; ++i)
            {
                using (var cbuffer = sr.GetConstantBuffer(i))
                {
                    var cbDesc = cbuffer.Description;

                    // Lookup is by cbuffer name only; a buffer reused from the other stage keeps
                    // the size it was created with.
                    var bufState = GetExistingCBufferState(cbDesc.Name);
                    // Only a newly created buffer has its variables turned into constants, which
                    // keeps shared variables from being registered twice.
                    if (bufState == null)
                    {
                        // This constant buffer hasn't been seen before in this shader.
                        // Create a new buffer for it.

                        var newBuf = new Buffer(dev,
                            cbDesc.Size,
                            ResourceUsage.Dynamic,
                            BindFlags.ConstantBuffer,
                            CpuAccessFlags.Write,
                            ResourceOptionFlags.None,
                            0);

                        // Dynamic usage with CPU write access allows the whole-buffer WriteDiscard
                        // upload done in CBufferState.UpdateDirtyState.
                        bufState = new CBufferState(cbDesc.Name, newBuf);
                        _bufferStates.Add(bufState);

                        var numShaderVars = cbDesc.VariableCount;
                        for (var j = 0; j < numShaderVars; ++j)
                        {
                            using (var shaderVariable = cbuffer.GetVariable(j))
                            {
                                // Variables with no supported type still occupy space in the
                                // buffer but get no constant, so they cannot be set.
                                var constType = GetConstantType(shaderVariable);
                                if (constType != null)
                                {
                                    var svDesc = shaderVariable.Description;
                                    var constant = new D3D11BufferConstant(this, svDesc.Name, constType.Value, bufState, svDesc.StartOffset);
                                    _constants.Add(constant);

                                    // Dictionary.Add throws if another cbuffer already produced a
                                    // constant with the same name and type.
                                    var id = ShaderConstantID.Allocate(svDesc.Name, constType.Value);
                                    _constantsByIdAndType.Add((id, constType.Value), constant);
                                }
                            }
                        }
                    }

                    // Reused and new buffers alike go into this stage's array at the cbuffer's
                    // reflection index.
                    shaderSpecificBufs[i] = bufState.Buffer;
                }
            }

            // Second pass covers bound resources; only 2D textures become constants, and samplers
            // are consumed only through their paired texture.
            var numBoundResources = shaderDesc.BoundResources;
            for (var i = 0; i < numBoundResources; ++i)
            {
                var boundResDesc = sr.GetResourceBindingDescription(i);

                if (boundResDesc.Type != ShaderInputType.Texture || boundResDesc.Dimension != ShaderResourceViewDimension.Texture2D)
                {
                    continue;
                }

                // Texture constants are keyed by name with the Texture type, so a texture used by
                // both stages maps to one constant that Configure then fills for each stage.
                var textureConstantID = ShaderConstantID.Allocate(boundResDesc.Name, ShaderConstantType.Texture);
                var textureConstantKey = (textureConstantID, ShaderConstantType.Texture);

                // The first stage to see a texture creates its constant; the second finds it here
                // and only adds its own slots.
                if (!_constantsByIdAndType.TryGetValue(textureConstantKey, out var c))
                {
                    c = new D3D11TextureConstant(this, boundResDesc.Name, ShaderConstantType.Texture);
                    _constants.Add(c);
                    _constantsByIdAndType.Add(textureConstantKey, c);
                    _textureConstants.Add((D3D11TextureConstant) c);
                }

                // Each Texture2D needs a sampler named after it with the suffix "_SS"; a texture
                // "diffuse" requires a sampler "diffuse_SS" in the same stage.
                int samplerSlot;
                try
                {
                    // Lookup by name reports a missing resource as a SharpDXException with
                    // InvalidArg, which the filter below turns into a clearer compile error.
                    var ssDesc = sr.GetResourceBindingDescription($"{boundResDesc.Name}_SS");

                    if (ssDesc.Type != ShaderInputType.Sampler)
                    {
                        throw new ShaderCompileException(CreateParams.FilePath, $"Expected the shader resource called '{boundResDesc.Name}_SS' to be a SampleState.");
                    }

                    // The exception thrown above for a non-sampler resource is not a
                    // SharpDXException, so it passes the catch filter unchanged.
                    samplerSlot = ssDesc.BindPoint;
                }
                catch (SharpDXException e) when (e.ResultCode == Result.InvalidArg)
                {
                    throw new ShaderCompileException(CreateParams.FilePath, $"Expected to find a SamplerState called '{boundResDesc.Name}_SS' that corresponds to Texture2D '{boundResDesc.Name}'.");
                }

                ((D3D11TextureConstant) c).Configure(subShaderType, boundResDesc.BindPoint, samplerSlot);
            }
        }

        /// <summary>
        /// Gets the Halfling constant type that a constant-buffer variable maps to, or null if the variable has a type
        /// that cannot be set through the graphics manager (arrays, structs, integer vectors, non-4x4 matrices).
        /// Every float4, colors such as _color included, is a <see cref="ShaderConstantType.Vector4D"/> (Float4), the type
        /// the graphics manager keeps and refreshes four-float constants under.
        /// </summary>
        internal static ShaderConstantType? GetConstantType(ShaderReflectionVariable shaderVariable)
        {
            // Arrays (ElementCount above zero) and structs (MemberCount above zero) are rejected
            // before the class is examined.
            var typeDesc = shaderVariable.GetVariableType().Description;
            if (typeDesc.ElementCount > 0 || typeDesc.MemberCount > 0)
            {
                return null;
            }

            switch (typeDesc.Class)
            {
                case ShaderVariableClass.Scalar:
                    switch (typeDesc.Type)
                    {
                        case ShaderVariableType.Bool:
                            return ShaderConstantType.Bool;
                        case ShaderVariableType.Int:
                        case ShaderVariableType.UInt:
                            return ShaderConstantType.Int;
                        case ShaderVariableType.Float:
                            return ShaderConstantType.Float;
                        default:
                            return null;
                    }

                case ShaderVariableClass.Vector:
                    // Only single-row float vectors qualify; a float1 is treated as a plain Float
                    // so it is set like a scalar.
                    if (typeDesc.Type != ShaderVariableType.Float || typeDesc.RowCount != 1)
                    {
                        return null;
                    }
                    switch (typeDesc.ColumnCount)
                    {
                        case 1:
                            return ShaderConstantType.Float;
                        case 2:
                            return ShaderConstantType.Vector2D;
                        case 3:
                            return ShaderConstantType.Vector3D;
                        case 4:
                            return ShaderConstantType.Vector4D;
                        default:
                            return null;
                    }

                // Row-major and column-major 4x4 float matrices both map to Matrix; the written
                // Matrix bytes go into the buffer unchanged in either case.
                case ShaderVariableClass.MatrixRows:
                case ShaderVariableClass.MatrixColumns:
                    if (typeDesc.Type == ShaderVariableType.Float && typeDesc.RowCount == 4 && typeDesc.ColumnCount == 4)
                    {
                        return ShaderConstantType.Matrix;
                    }
                    return null;

                default:
                    return null;
            }
        }

        /// <summary>
        /// Linear search by name; the list holds one entry per distinct cbuffer, so a null result
        /// means the name has not been seen.
        /// </summary>
        private CBufferState GetExistingCBufferState(string name)
        {
            for (var i = 0; i < _bufferStates.Count; ++i)
            {
                var state = _bufferStates[i];
                if (state.Name == name)
                {
                    return state;
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the manager passed to the constructor.
        /// </summary>
        protected override GraphicsManager GetGraphicsManager()
        {
            return _gfx;
        }

        /// <summary>
        /// Pairs a GPU constant buffer with a CPU-side copy of the same size; constants write into
        /// the copy and set IsDirty, and UpdateDirtyState copies the whole block to the GPU.
        /// </summary>
        public class CBufferState : IDisposable
        {
            public string Name { get; }

            public Buffer Buffer { get; }

            /// <summary>
            /// 16-byte aligned start of the shadow copy; offsets from reflection are added to this
            /// pointer.
            /// </summary>
            private IntPtr _data;

            public IntPtr Data => _data;

            public bool IsDirty { get; set; }

            private readonly int _bytes;

            /// <summary>
            /// Pointer to pass back for freeing, kept apart from _data because the aligned start
            /// may differ from the allocation.
            /// </summary>
            private IntPtr _deallocPtr;

            /// <summary>
            /// Shadow size is taken from the buffer description, so it always equals the GPU
            /// buffer's byte size.
            /// </summary>
            public CBufferState(string name, Buffer buffer)
            {
                Name = name;
                Buffer = buffer;
                _bytes = buffer.Description.SizeInBytes;
                MemoryTools.AllocAligned(_bytes, 16, out _data, out _deallocPtr);
            }

            /// <summary>
            /// Frees only the shadow memory; the Buffer is disposed separately by the shader's
            /// Dispose.
            /// </summary>
            public void Dispose()
            {
                MemoryTools.DeallocAligned(_deallocPtr);
                _data = IntPtr.Zero;
                _deallocPtr = IntPtr.Zero;
            }

            /// <summary>
            /// Uploads only when dirty; WriteDiscard replaces the whole buffer, which is why every
            /// byte of the shadow copy is written, not just the changed constants.
            /// </summary>
            public unsafe void UpdateDirtyState(DeviceContext dc)
            {
                if (IsDirty)
                {
                    // The pointer from MapSubresource is valid only until UnmapSubresource, so the
                    // copy happens between the two.
                    Unsafe.CopyBlock((void*) dc.MapSubresource(Buffer,
                                    0,
                                    MapMode.WriteDiscard,
                                    MapFlags.None)
                                .DataPointer,
                        (void*) _data,
                        (uint) _bytes);
                    dc.UnmapSubresource(Buffer, 0);
                    IsDirty = false;
                }
            }
        }

        /// <summary>
        /// Writes a constant's value straight into its buffer's shadow memory at the byte offset
        /// reflection reported, then flags the buffer dirty.
        /// </summary>
        public class D3D11BufferConstant : ShaderConstant
        {
            private readonly CBufferState _bufState;
            private readonly int _bufOffset;

            public D3D11BufferConstant(D3D11Shader shader, string name, ShaderConstantType type, CBufferState bufState,
                int bufOffset) :
                base(shader, name, type)
            {
                _bufState = bufState;
                _bufOffset = bufOffset;
            }

            /// <summary>
            /// No type check occurs here: the overload chosen decides how many bytes are written at
            /// the offset, so it must match the constant's reflected type.
            /// </summary>
            public unsafe void Update(RawBool value)
            {
                *((RawBool*)(_bufState.Data + _bufOffset)) = value;
                _bufState.IsDirty = true;
            }

            public unsafe void Update(int value)
            {
                *((int*) (_bufState.Data + _bufOffset)) = value;
                _bufState.IsDirty = true;
            }

            public unsafe void Update(float value)
            {
                *((float*) (_bufState.Data + _bufOffset)) = value;
                _bufState.IsDirty = true;
            }

            public unsafe void Update(Vector2D value)
            {
                *((Vector2D*) (_bufState.Data + _bufOffset)) = value;
                _bufState.IsDirty = true;
            }

            public unsafe void Update(Vector3D value)
            {
                *((Vector3D*) (_bufState.Data + _bufOffset)) = value;
                _bufState.IsDirty = true;
            }

            public unsafe void Update(Vector4D value)
            {
                *((Vector4D*) (_bufState.Data + _bufOffset)) = value;
                _bufState.IsDirty = true;
            }

            public unsafe void Update(Color value)
            {
                *((Color*) (_bufState.Data + _bufOffset)) = value;
                _bufState.IsDirty = true;
            }

            /// <summary>
            /// Takes a pointer to avoid copying the matrix argument by value; the pointed-to 64
            /// bytes are copied into the buffer.
            /// </summary>
            public unsafe void Update(Matrix* value)
            {
                *((Matrix*) (_bufState.Data + _bufOffset)) = *value;
                _bufState.IsDirty = true;
            }
        }

        /// <summary>
        /// Identifies which stage a texture constant's slots belong to.
        /// </summary>
        public enum SubShaderType
        {
            Vertex,
            Pixel
        }

        /// <summary>
        /// Tracks one Texture2D/sampler pair and the slots it occupies in each stage, rebinding
        /// only when the texture or its sampler object changes.
        /// </summary>
        public class D3D11TextureConstant : ShaderConstant
        {
            private bool _hasVert;
            private int _vertTexSlot;
            private int _vertSamplerSlot;

            private bool _hasPix;
            private int _pixTexSlot;
            private int _pixSamplerSlot;

            private ID3D11Texture _boundTexture;

            private SharpDX.Direct3D11.SamplerState _boundSampler;

            public D3D11TextureConstant(D3D11Shader shader, string name, ShaderConstantType type) : base(shader, name,
                type)
            {
            }

            /// <summary>
            /// Called once per stage that declares the texture; each call overwrites only that
            /// stage's flag and slots.
            /// </summary>
            public void Configure(SubShaderType subShaderType, int texSlot, int samplerSlot)
            {
                switch (subShaderType)
                {
                    case SubShaderType.Vertex:
                        _hasVert = true;
                        _vertTexSlot = texSlot;
                        _vertSamplerSlot = samplerSlot;
                        break;
                    case SubShaderType.Pixel:
                        _hasPix = true;
                        _pixTexSlot = texSlot;
                        _pixSamplerSlot = samplerSlot;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(subShaderType), subShaderType, null);
                }
            }

            /// <summary>
            /// Swapping textures moves the bind-count hold from the old texture to the new one,
            /// sets the view in each stage that uses it, then refreshes the sampler.
            /// </summary>
            public void UpdateTexture(DeviceContext dc, ID3D11Texture tex)
            {
                // Reference equality: passing the already-bound texture does nothing, including no
                // sampler refresh.
                if (_boundTexture != tex)
                {
                    _boundTexture?.DecrementBindCount();
                    _boundTexture = tex;
                    // Incremented after the old texture is released, so each texture's count
                    // reflects how many constants currently hold it.
                    tex.IncrementBindCount();

                    if (_hasVert)
                    {
                        dc.VertexShader.SetShaderResource(_vertTexSlot, tex.ResourceView);
                    }

                    if (_hasPix)
                    {
                        dc.PixelShader.SetShaderResource(_pixTexSlot, tex.ResourceView);
                    }

                    // Runs after _boundTexture is assigned because it reads the sampler from the
                    // bound texture.
                    UpdateSamplerState(dc);
                }
            }

            /// <summary>
            /// Reads the sampler from the currently bound texture and sets it in each stage's
            /// sampler slot only when it differs from the last one sent.
            /// </summary>
            public void UpdateSamplerState(DeviceContext dc)
            {
                var texSamplerState = _boundTexture.GetSamplerState();
                if (_boundSampler != texSamplerState)
                {
                    _boundSampler = texSamplerState;

                    if (_hasVert)
                    {
                        dc.VertexShader.SetSampler(_vertSamplerSlot, texSamplerState);
                    }

                    if (_hasPix)
                    {
                        dc.PixelShader.SetSampler(_pixSamplerSlot, texSamplerState);
                    }
                }
            }

            /// <summary>
            /// Clearing _boundSampler too makes the next bind re-send the sampler even if the
            /// texture reports the same one.
            /// </summary>
            public void MarkUnbound()
            {
                if (_boundTexture != null)
                {
                    _boundTexture.DecrementBindCount();
                    _boundTexture = null;
                    _boundSampler = null;
                }
            }

            /// <summary>
            /// Does nothing when no texture is bound.
            /// </summary>
            public void UpdateBoundDirtyData()
            {
                _boundTexture?.UpdateDirtyData();
            }
        }

        /// <summary>
        /// Resolves #include directives for the file-based constructor: quoted includes open
        /// relative to the shader folder unless rooted, and angle-bracket includes fail the
        /// compile.
        /// </summary>
        private class IncludeHandler : Include
        {
            private readonly D3D11Shader _shader;
            private readonly string _entryPoint;
            private readonly AbsolutePath _basePath;

            /// <summary>
            /// Part of SharpDX's callback interface; disposed with the handler.
            /// </summary>
            public IDisposable Shadow { get; set; }

            public IncludeHandler(D3D11Shader shader, string entryPoint, AbsolutePath basePath)
            {
                _shader = shader;
                _entryPoint = entryPoint;
                _basePath = basePath;
            }

            /// <summary>
            /// The compiler reads the returned stream and hands it back to Close.
            /// </summary>
            public Stream Open(IncludeType type, string fileName, Stream parentStream)
            {
                switch (type)
                {
                    case IncludeType.Local:
                        // Rooted paths open as given; others are joined to the shader's directory
                        // with the / operator.
                        var p = new Path(fileName);
                        return p.IsRooted
                            ? new FileStream(p, FileMode.Open, FileAccess.Read)
                            : new FileStream(_basePath / p, FileMode.Open, FileAccess.Read);
                    case IncludeType.System:
                        throw new ShaderCompileException(_shader.CreateParams.FilePath, _entryPoint, "Cannot #include files in the system folder.");
                    default:
                        throw new ArgumentOutOfRangeException(nameof(type), type, null);
                }
            }

            /// <summary>
            /// Closes each stream opened by Open once the compiler is done with it.
            /// </summary>
            public void Close(Stream stream)
            {
                stream.Close();
            }

            /// <summary>
            /// Disposes only the Shadow; any streams are already closed through Close.
            /// </summary>
            public void Dispose()
            {
                Shadow?.Dispose();
            }
        }
    }
}
