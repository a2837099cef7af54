/*
 * Keeps the platform-independent render state of a graphics manager: the bound shader, viewport,
 * clipper, render target, blend and depth/stencil modes, and a typed store of shader constant
 * values keyed by ShaderConstantID. State setters compare against the stored value and, only when
 * it differs, raise OnStateChanged or one of the OnCurrent…ConstantChanged hooks, which do the
 * platform work. Push methods save the current transform, clipper, viewport or render target on a
 * stack and return a shared popper whose Dispose pops it back, so a using block undoes the change.
 * Constant values are stored even when the bound shader does not declare them. On a shader change,
 * RefreshShaderConstants sends every constant the new shader declares. SetToMaterial sets
 * _suppressConstantRefreshing so a material's values are stored first and sent in one refresh.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Halfling.Geometry;
using Halfling.Windows;
using Debug = Halfling.UI.Debug;

namespace Halfling.Graphics
{
    public abstract unsafe partial class GraphicsManager : IDisposable
    {
        #region Constant-Pass graphics state handling

        private partial class ConstantList<T>
        {
            /// <summary>
            /// Reads and writes one constant slot, using the ID's numeric value as the array index;
            /// the list grows on write but never on read.
            /// </summary>
            public T this[ShaderConstantID id]
            {
                // Inlined because every constant get and set in the manager goes through this
                // indexer.
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                get
                {
                    // Converting to uint lets one unsigned compare below reject any index past the
                    // end of the array.
                    uint index = (uint)id;
                    if (index < _array.Length)
                    {
                        // The slot holds whatever was last written for this ID, or the type's
                        // default if it was never written.
                        return _array[index];
                    }
                    // An ID that has never been written past the array's end reads as default(T),
                    // such as false, 0 or a null texture, instead of throwing;
                    // RefreshShaderConstants relies on this for constants nobody has set.
                    return default;
                }
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                set
                {
                    uint index = (uint)id;

                    // Writes past the end grow the array before storing, so callers never have to
                    // pre-size it for their IDs.
                    if (index >= _array.Length)
                    {
                        // The new size must include the index itself, hence index + 1; with 100
                        // slots, writing ID 100 calls EnlargeToFit(101).
                        EnlargeToFit(index + 1u);
                    }

                    _array[index] = value;
                }
            }

            /// <summary>
            /// Replaces the backing array with a larger one and copies every existing value to the
            /// same index.
            /// </summary>
            private void EnlargeToFit(uint neededSize)
            {
                // Doubles the required size so a run of rising IDs does not reallocate on each
                // write; EnlargeToFit(101) allocates 202 slots.
                neededSize *= 2u;

                var newArray = new T[neededSize];
                // Existing values keep their indices; the new slots hold default(T) until written.
                _array.CopyTo(newArray, 0);
                _array = newArray;
            }

            /// <summary>
            /// Starts with 100 slots, so IDs 0 to 99 never trigger growth.
            /// </summary>
            public ConstantList()
            {
                // All nine constant lists in the manager begin with this same capacity.
                _array = new T[100];
            }
        }

        #endregion Constant-Pass graphics state handling

        #region Stack Poppers

        // Lease-based pusher objects so we don't have to waste time wrapping
        // things like transform pushes inside extra scopes.
        public partial class TransformPopper : IDisposable
        {
            /// <summary>
            /// The manager builds one popper of each kind in its constructor and every push returns
            /// that same instance, so each push must be matched by exactly one Dispose.
            /// </summary>
            public TransformPopper(GraphicsManager gfx)
            {
                if (gfx == null)
                {
                    // A popper without a manager would fail only later, when Dispose dereferences
                    // it, so the error is raised at construction.
                    throw new ArgumentNullException(nameof(gfx));
                }

                _gfx = gfx;
            }

            /// <summary>
            /// Undoes one PushTransform by popping the saved matrix back into Transform; disposing
            /// more times than pushes were made empties the stack and Stack.Pop throws.
            /// </summary>
            public void Dispose()
            {
                // Goes through PopTransform so the restored matrix passes the same change check
                // and shader notification as any other Transform assignment.
                _gfx.PopTransform();
            }
        }

        public partial class ClipperPopper : IDisposable
        {
            /// <summary>
            /// One shared instance per manager; see the transform popper for the
            /// one-Dispose-per-push rule.
            /// </summary>
            public ClipperPopper(GraphicsManager gfx)
            {
                if (gfx == null)
                {
                    throw new ArgumentNullException(nameof(gfx));
                }

                _gfx = gfx;
            }

            /// <summary>
            /// Restores the clipper saved by the matching PushClipper, firing OnStateChanged only
            /// if it differs from the current one.
            /// </summary>
            public void Dispose()
            {
                _gfx.PopClipper();
            }
        }

        public partial class ViewportPopper : IDisposable
        {
            /// <summary>
            /// Shared per manager like the other poppers; returned by every PushViewport overload.
            /// </summary>
            public ViewportPopper(GraphicsManager gfx)
            {
                if (gfx == null)
                {
                    throw new ArgumentNullException(nameof(gfx));
                }

                _gfx = gfx;
            }

            /// <summary>
            /// Restores the viewport saved by the matching PushViewport.
            /// </summary>
            public void Dispose()
            {
                _gfx.PopViewport();
            }
        }

        public partial class RenderTargetPopper : IDisposable
        {
            /// <summary>
            /// Shared per manager; returned by both PushRenderTarget overloads.
            /// </summary>
            public RenderTargetPopper(GraphicsManager gfx)
            {
                if (gfx == null)
                {
                    throw new ArgumentNullException(nameof(gfx));
                }

                _gfx = gfx;
            }

            /// <summary>
            /// Restores the render target saved by the matching PushRenderTarget, which may be null
            /// to select the backbuffer.
            /// </summary>
            public void Dispose()
            {
                _gfx.PopRenderTarget();
            }
        }

        #endregion Stack Poppers

        #region Basic Utilities


        /// <summary>
        /// The size (in pixels) of the current render target or backbuffer (if there is currently none set).
        /// </summary>
        public IntVector2D CurrentRenderSize =>
            RenderTarget?.ActualSize ?? Window.Size;

        /// <summary>
        /// The size (in pixels) of the current viewport, if it were to be applied this instant.
        /// </summary>
        public IntVector2D CurrentViewportSize =>
            Viewport?.Size ?? CurrentRenderSize;


        #endregion Utilities

        #region Shader state

        /// <summary>
        /// The currently bound Shader to use.
        /// If null, the DefaultShader will be used.
        /// </summary>
        public Shader Shader
        {
            // Returns the assigned shader, which may be null; constant code checks _nonNullShader
            // instead.
            get => p_shader;
            // Assigning the shader that is already bound does nothing, so constants are not sent
            // again.
            set
            {
                // Uses reference inequality, so only a different shader object, or a switch
                // between null and non-null, counts as a change.
                if (p_shader != value)
                {
                    p_shader = value;
                    // A null assignment maps to DefaultShader, so constant lookups always have a
                    // shader to query once InitDefaultShader has run.
                    _nonNullShader = value ?? DefaultShader;
                    // The state change is raised before the refresh, so the new shader is reported
                    // before any of its constants are sent.
                    OnStateChanged(RenderStateProperty.Shader);

                    // Whether a new one has been bound or the default has been
                    // restored, all the constants need to be refreshed.
                    if (!_suppressConstantRefreshing)
                    {
                        // The refresh sends every constant the new shader declares, because values
                        // stored while another shader was bound never reached it.
                        RefreshShaderConstants();
                    }
                }
            }
        }

        #endregion Shader state

        #region Shortcut Shader constant interfaces

        /// <summary>
        /// The currently bound primary texture.
        /// If null, a 1x1 white texture will be used.
        /// </summary>
        public Texture Texture
        {
            // Reads the builtin texture slot; a slot never written reads as null.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => GetTexture(BuiltinShaderConstantIDs.Texture);
            // Routes through SetTexture, so only a different texture reaches the shader.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => SetTexture(BuiltinShaderConstantIDs.Texture, value);
        }

        /// <summary>
        /// The color used in primitive rendering.
        /// </summary>
        public Color Color
        {
            // GetColor returns a Vector4D, so it is converted back to Color here.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => (Color)GetColor(BuiltinShaderConstantIDs.Color);
            // Uses the same change check as any Color constant set by ID.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => SetColor(BuiltinShaderConstantIDs.Color, value);
        }

        /// <summary>
        /// The currently bound transformation matrix to apply to the drawing of primitives.
        /// </summary>
        public Matrix Transform
        {
            // Reads the builtin transform slot; the Push and Pop transform methods read and write
            // through this property.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            get => GetMatrix(BuiltinShaderConstantIDs.Transform);
            // Passes the address of the setter's own copy of value; SetMatrix stores a copy of the
            // matrix in the list.
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            set => SetMatrix(BuiltinShaderConstantIDs.Transform, &value);
        }

        /// <summary>
        /// The base transform of the GraphicsManager (e.g. the current Viewport).
        /// </summary>
        public Matrix BaseTransform =>

            // Always have at least one transform in the stack...the base!
            _transformStack.Count > 0 ? _transformStack.Peek() : Matrix.Identity;

        #endregion Shortcut Shader constant interfaces

        #region Viewport

        /// <summary>
        /// Currently active viewport.
        /// If set to null, uses the entire render target (or backbuffer).
        /// </summary>
        public IntRect? Viewport
        {
            // Returns null when no viewport is set, which CurrentViewportSize treats as the whole
            // render size.
            get => p_viewport;
            set
            {
                // Nullable comparison: two equal rectangles, or null and null, count as no change
                // and raise nothing.
                if (p_viewport != value)
                {
                    p_viewport = value;
                    // The viewport is only recorded and reported here; applying it is left to
                    // OnStateChanged.
                    OnStateChanged(RenderStateProperty.Viewport);
                }
            }
        }

        #endregion Viewport

        #region Clipper

        /// <summary>
        /// Currently active clipper.
        /// If set to null, no clipping is applied.
        /// </summary>
        public IntRect? Clipper
        {
            // Returns null when no clipping is set; PushClipperIntersect and GetCurrentViewRect
            // both treat null as the whole render area.
            get => p_clipper;
            set
            {
                // Equal rectangles, or null replaced by null, raise nothing.
                if (p_clipper != value)
                {
                    p_clipper = value;
                    // Reported through the same OnStateChanged path as the viewport.
                    OnStateChanged(RenderStateProperty.Clipper);
                }
            }
        }

        /// <summary>
        /// The base clipper (i.e. the one that was set before any overrides).
        /// </summary>
        public IntRect? BaseClipper =>
            _clipperStack.Count > 0 ? _clipperStack.Peek() : null;

        #endregion Settings

        #region Render Target

        /// <summary>
        /// The render target to draw to.
        /// If null, then the backbuffer will be used.
        /// </summary>
        public RenderTarget RenderTarget
        {
            // Null means the backbuffer; CurrentRenderSize then falls back to the window size.
            get => p_renderTarget;
            set
            {
                // Reassigning the same target raises nothing.
                if (p_renderTarget != value)
                {
                    p_renderTarget = value;
                    // Changing the target also changes CurrentRenderSize, so screen/world
                    // conversions that follow use the new size.
                    OnStateChanged(RenderStateProperty.RenderTarget);
                }
            }
        }

        /// <summary>
        /// The base render target (i.e. the one that was set before any overrides).
        /// If it is null, then it is the backbuffer.
        /// </summary>
        public RenderTarget BaseRenderTarget =>
            _rtStack.Count > 0 ? _rtStack.Peek() : null;

        #endregion Render Targeting

        #region Target Blending State

        /// <summary>
        /// The current Target Blend mode being used for Primitive rendering.
        /// </summary>
        public TargetBlendMode TargetBlendMode
        {
            // Starts as AlphaBlend from the constructor; SetToMaterial resets it to AlphaBlend for
            // a null material.
            get => p_targetBlendMode;
            set
            {
                // Only a different mode raises OnStateChanged.
                if (p_targetBlendMode != value)
                {
                    p_targetBlendMode = value;
                    OnStateChanged(RenderStateProperty.TargetBlendMode);
                }
            }
        }

        #endregion Target Blending State

        #region Depth/Stencil Buffer Modes

        /// <summary>
        /// The depth buffer handling mode.
        /// </summary>
        public DepthBufferMode DepthBufferMode
        {
            // Starts Disabled from the constructor.
            get => p_depthBufferMode;
            set
            {
                // Only a different mode raises OnStateChanged.
                if (p_depthBufferMode != value)
                {
                    p_depthBufferMode = value;
                    OnStateChanged(RenderStateProperty.DepthBufferMode);
                }
            }
        }

        /// <summary>
        /// The stencil buffer handling mode.
        /// </summary>
        public StencilBufferMode StencilBufferMode
        {
            // Starts Disabled from the constructor.
            get => p_stencilBufferMode;
            set
            {
                // Only a different mode raises OnStateChanged.
                if (p_stencilBufferMode != value)
                {
                    p_stencilBufferMode = value;
                    OnStateChanged(RenderStateProperty.StencilBufferMode);
                }
            }
        }

        #endregion Depth/Stencil Buffer Modes

        #region Construction

        /// <summary>
        /// Builds the empty stacks, constant lists and the shared poppers, but binds no shader.
        /// _nonNullShader stays null until InitDefaultShader runs, so it must run before any
        /// constant setter changes a value, because those setters query _nonNullShader.
        /// </summary>
        protected GraphicsManager(Window win)
        {
            // Stacks start empty, so BaseTransform reads identity and BaseClipper and
            // BaseRenderTarget read null until something is pushed.
            _transformStack = new Stack<Matrix>();
            _clipperStack = new Stack<IntRect?>();
            _viewportStack = new Stack<IntRect?>();
            _rtStack = new Stack<RenderTarget>();

            // Each constant type gets its own list; a value written to one list is never visible
            // through another.
            _boolConstants = new ConstantList<bool>();
            _intConstants = new ConstantList<int>();
            _floatConstants = new ConstantList<float>();
            _vector2DConstants = new ConstantList<Vector2D>();
            _vector3DConstants = new ConstantList<Vector3D>();
            _vector4DConstants = new ConstantList<Vector4D>();
            _colorConstants = new ConstantList<Color>();
            _Vector4Dx4Constants = new ConstantList<Matrix>();
            _sampler2DConstants = new ConstantList<Texture>();

            // The backing fields are assigned directly, so no OnStateChanged fires while the
            // object is still being constructed.
            p_targetBlendMode = TargetBlendMode.AlphaBlend;
            p_depthBufferMode = DepthBufferMode.Disabled;
            p_stencilBufferMode = StencilBufferMode.Disabled;

            // Window supplies CurrentRenderSize whenever no render target is set, and the area
            // copied by CopyBackBufferTo.
            Window = win;

            // The poppers hold this manager, so they are created last, after all state they touch
            // exists.
            _transformPopper = new TransformPopper(this);
            _clipperPopper = new ClipperPopper(this);
            _viewportPopper = new ViewportPopper(this);
            _rtPopper = new RenderTargetPopper(this);
        }

        /// <summary>
        /// Compiles the built-in shader from the resource with entry points "vert" and "pix", then
        /// sets the starting shader, texture, colour and transform.
        /// </summary>
        protected void InitDefaultShader()
        {
            // DefaultShader must be set before the Shader assignment below, because that setter
            // substitutes DefaultShader for null.
            DefaultShader = Shaders.Create(HalflingCore.Properties.Resources.DefaultShader, "vert", "pix");

            // p_shader is still null here, so this counts as a change: _nonNullShader becomes the
            // default shader and its constants are refreshed.
            Shader = DefaultShader;
            // The texture slot is still at its default, so this normally finds no change and sends
            // nothing.
            Texture = null;
            // Like the next line, this reaches the shader only if the value differs from what the
            // slot already holds.
            Color = Color.White;
            Transform = Matrix.Identity;
        }

        #endregion Construction

        #region Disposal

        /// <summary>
        /// Forwards to the virtual overload so subclasses can release platform resources in one
        /// place.
        /// </summary>
        public void Dispose() => Dispose(true);

        /// <summary>
        /// Holds no resources itself; overriding classes do their own cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        #endregion Disposal

        #region Drawing

        /// <summary>
        /// Draws the whole array by forwarding the range 0 to array.Size to the ranged overload.
        /// </summary>
        public void Draw<T>(GraphicsArray<T> array) where T : struct
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            // The range covers the array's full Size.
            Draw(array, 0, array.Size);
        }

        /// <summary>
        /// Hands control to the object, which issues its own draw calls against this manager and
        /// its current state.
        /// </summary>
        public void Draw(IRenderable obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            obj.Draw(this);
        }

        /// <summary>
        /// Calls the full Clear overload with black, 1f and 0.
        /// </summary>
        public void Clear() => Clear(Color.Black, 1f, (byte)0);

        #endregion Drawing

        #region Shader Constant Passing

        /// <summary>
        /// A list of constants by type in a reasonably similar layout to a const buffer.
        /// Use enums to index into it in the way you would if binding const buffers
        /// in HLSL.
        /// </summary>
        private ConstantList<bool> _boolConstants;
        /// <summary>
        /// Int constants, indexed by ShaderConstantID like the bool list above.
        /// </summary>
        private ConstantList<int> _intConstants;
        /// <summary>
        /// Float constants; the setters compare with Equals, so NaN matches a stored NaN.
        /// </summary>
        private ConstantList<float> _floatConstants;
        /// <summary>
        /// Vector2D constants.
        /// </summary>
        private ConstantList<Vector2D> _vector2DConstants;
        /// <summary>
        /// Vector3D constants.
        /// </summary>
        private ConstantList<Vector3D> _vector3DConstants;
        /// <summary>
        /// Vector4D constants.
        /// </summary>
        private ConstantList<Vector4D> _vector4DConstants;
        /// <summary>
        /// Color constants; the builtin Color property is stored here, and GetColor returns these
        /// values converted to Vector4D.
        /// </summary>
        private ConstantList<Color> _colorConstants;
        /// <summary>
        /// Matrix constants; the builtin Transform is stored here and the transform stack saves and
        /// restores values from it.
        /// </summary>
        private ConstantList<Matrix> _Vector4Dx4Constants;
        /// <summary>
        /// Texture constants; null entries are allowed, and the builtin Texture property uses this
        /// list.
        /// </summary>
        private ConstantList<Texture> _sampler2DConstants;

        #endregion Shader Constant Passing

        #region Transforms

        /// <summary>
        /// Saves the current transform without changing it; disposing the popper restores it,
        /// undoing any Transform changes made in between.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TransformPopper PushTransform()
        {
            _transformStack.Push(Transform);
            return _transformPopper;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TransformPopper PushTransform(Matrix newTransform)
        {
            // The old transform is saved before the new one is assigned, so the matching Pop
            // restores the value from before this call.
            _transformStack.Push(Transform);
            Transform = newTransform;
            return _transformPopper;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public TransformPopper PushTransformMultiply(Matrix multiplyWith)
        {
            // Saves the current transform before it is combined.
            _transformStack.Push(Transform);
            // Combines as current * multiplyWith using the Matrix multiply operator, so nested
            // calls build on the enclosing transform rather than replace it.
            Transform *= multiplyWith;
            return _transformPopper;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PopTransform() => Transform = _transformStack.Pop();

        #endregion Transforms

        #region Clippers

        /// <summary>
        /// Saves the clipper, null included, so changes made inside the scope are undone on
        /// Dispose.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ClipperPopper PushClipper()
        {
            _clipperStack.Push(Clipper);
            return _clipperPopper;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ClipperPopper PushClipper(IntRect? newClipper)
        {
            // Saves first, then assigns; passing null turns clipping off until the popper is
            // disposed.
            _clipperStack.Push(Clipper);
            Clipper = newClipper;
            return _clipperPopper;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ClipperPopper PushClipperIntersect(IntRect intersectWith)
        {
            // The current clipper is saved before intersecting, so Pop restores the wider clip.
            _clipperStack.Push(Clipper);
            // With a clipper already set, the new area can only shrink it.
            if (Clipper != null)
            {
                var rect = Clipper.Value.FindIntersection(intersectWith);
                // When the rectangles do not overlap, FindIntersection gives null, which becomes
                // IntRect.Zero so nothing is drawn; leaving null would instead mean no clipping at
                // all.
                Clipper = rect ?? IntRect.Zero;
            }
            else
            {
                // With no clipper set, the whole render area is visible, so the intersection is
                // just the given rectangle.
                Clipper = intersectWith;
            }

            return _clipperPopper;
        }

        /// <summary>
        /// Stack.Pop throws if pushes and pops are unbalanced.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PopClipper() => Clipper = _clipperStack.Pop();

        #endregion Clippers

        #region Viewports

        /// <summary>
        /// Saves the viewport without changing it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ViewportPopper PushViewport()
        {
            _viewportStack.Push(Viewport);
            return _viewportPopper;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ViewportPopper PushViewport(IntRect? newViewport)
        {
            // Saves first, then assigns; null selects the whole render target.
            _viewportStack.Push(Viewport);
            Viewport = newViewport;
            return _viewportPopper;
        }

        /// <summary>
        /// Restores through the Viewport property, raising OnStateChanged only if the value
        /// differs.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PopViewport() => Viewport = _viewportStack.Pop();

        #endregion Clippers

        #region Render Targets

        /// <summary>
        /// Saves the render target without changing it.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RenderTargetPopper PushRenderTarget()
        {
            _rtStack.Push(RenderTarget);
            return _rtPopper;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public RenderTargetPopper PushRenderTarget(RenderTarget newRenderTarget)
        {
            // Saves first, then assigns; null selects the backbuffer.
            _rtStack.Push(RenderTarget);
            RenderTarget = newRenderTarget;
            return _rtPopper;
        }

        /// <summary>
        /// Restoring the target also restores CurrentRenderSize for anything that reads it
        /// afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void PopRenderTarget() => RenderTarget = _rtStack.Pop();

        #endregion Render Targets

        #region constant accessors

        /// <summary>
        /// Copies every value in the collection into the manager, in the order bool, int, float,
        /// Vector2D, Vector3D, Vector4D, Color, Matrix, Texture. How it does so depends on
        /// _suppressConstantRefreshing.
        /// </summary>
        public void SetConstants(ShaderConstantCollection constants)
        {
            if (constants == null)
            {
                throw new ArgumentNullException("constants");
            }

            // While suppressed, values go straight into the lists with no change check and no hook
            // call; the caller must run RefreshShaderConstants afterwards for them to reach the
            // shader.
            if (_suppressConstantRefreshing)
            {
                // There's a good chance that we just set a shader, and thus the constants
                // array I was trying to set is going to get replaced by its defaults anyway.
                // So before I do something stupid, like call a "SetBool"-like function for
                // something that is NOT EVEN BOUND TO ANYTHING YET, I'll just set the constant
                // values directly into the constant lists and come back to it later.
                if (constants.BoolConstants.Count > 0)
                {
                    // The Count checks skip creating an enumerator for empty groups.
                    foreach (var constant in constants.BoolConstants.FastEnumerable)
                    {
                        _boolConstants[constant.Key] = constant.Value;
                    }
                }
                if (constants.IntConstants.Count > 0)
                {
                    foreach (var constant in constants.IntConstants.FastEnumerable)
                    {
                        _intConstants[constant.Key] = constant.Value;
                    }
                }
                if (constants.FloatConstants.Count > 0)
                {
                    foreach (var constant in constants.FloatConstants.FastEnumerable)
                    {
                        _floatConstants[constant.Key] = constant.Value;
                    }
                }
                if (constants.Vector2DConstants.Count > 0)
                {
                    foreach (var constant in constants.Vector2DConstants.FastEnumerable)
                    {
                        _vector2DConstants[constant.Key] = constant.Value;
                    }
                }
                if (constants.Vector3DConstants.Count > 0)
                {
                    foreach (var constant in constants.Vector3DConstants.FastEnumerable)
                    {
                        _vector3DConstants[constant.Key] = constant.Value;
                    }
                }
                if (constants.Vector4DConstants.Count > 0)
                {
                    foreach (var constant in constants.Vector4DConstants.FastEnumerable)
                    {
                        _vector4DConstants[constant.Key] = constant.Value;
                    }
                }
                if (constants.ColorConstants.Count > 0)
                {
                    foreach (var constant in constants.ColorConstants.FastEnumerable)
                    {
                        _colorConstants[constant.Key] = constant.Value;
                    }
                }
                if (constants.MatrixConstants.Count > 0)
                {
                    foreach (var constant in constants.MatrixConstants.FastEnumerable)
                    {
                        // Matrices are stored by value, so later changes to the collection do not
                        // affect the stored copy.
                        _Vector4Dx4Constants[constant.Key] = constant.Value;
                    }
                }
                if (constants.TextureConstants.Count > 0)
                {
                    foreach (var constant in constants.TextureConstants.FastEnumerable)
                    {
                        _sampler2DConstants[constant.Key] = constant.Value;
                    }
                }
            }
            else
            {
                // Outside suppression, each value goes through its typed setter, so only changed
                // values that the bound shader declares are sent.
                if (constants.BoolConstants.Count > 0)
                {
                    foreach (var constant in constants.BoolConstants.FastEnumerable)
                    {
                        SetBool(constant.Key, constant.Value);
                    }
                }
                if (constants.IntConstants.Count > 0)
                {
                    foreach (var constant in constants.IntConstants.FastEnumerable)
                    {
                        SetInt(constant.Key, constant.Value);
                    }
                }
                if (constants.FloatConstants.Count > 0)
                {
                    foreach (var constant in constants.FloatConstants.FastEnumerable)
                    {
                        SetFloat(constant.Key, constant.Value);
                    }
                }
                if (constants.Vector2DConstants.Count > 0)
                {
                    foreach (var constant in constants.Vector2DConstants.FastEnumerable)
                    {
                        SetVector2D(constant.Key, constant.Value);
                    }
                }
                if (constants.Vector3DConstants.Count > 0)
                {
                    foreach (var constant in constants.Vector3DConstants.FastEnumerable)
                    {
                        SetVector3D(constant.Key, constant.Value);
                    }
                }
                if (constants.Vector4DConstants.Count > 0)
                {
                    foreach (var constant in constants.Vector4DConstants.FastEnumerable)
                    {
                        SetVector4D(constant.Key, constant.Value);
                    }
                }
                if (constants.ColorConstants.Count > 0)
                {
                    foreach (var constant in constants.ColorConstants.FastEnumerable)
                    {
                        SetColor(constant.Key, constant.Value);
                    }
                }
                if (constants.MatrixConstants.Count > 0)
                {
                    foreach (var constant in constants.MatrixConstants.FastEnumerable)
                    {
                        // Uses the by-value SetMatrix overload, which takes the address of its own
                        // copy.
                        SetMatrix(constant.Key, constant.Value);
                    }
                }
                if (constants.TextureConstants.Count > 0)
                {
                    foreach (var constant in constants.TextureConstants.FastEnumerable)
                    {
                        SetTexture(constant.Key, constant.Value);
                    }
                }
            }
        }

        #region inline accessors

        /// <summary>
        /// Sets a value through a ShaderConstant handle. The object is cast to the type the
        /// constant declares, so a value of another type throws InvalidCastException, and a null
        /// for a value type throws NullReferenceException. The hook fires only when the value
        /// changed and the constant belongs to the bound shader.
        /// </summary>
        public void SetConstant(ShaderConstant constant, object value)
        {
            if (constant == null)
            {
                throw new ArgumentNullException(nameof(constant));
            }

            // Each case mirrors the matching typed setter, except that shader membership is
            // checked by reference instead of by TryGetConstant.
            switch (constant.Type)
            {
                case ShaderConstantType.Bool:
                    var boolValue = (bool)value;
                    if (boolValue != _boolConstants[constant.ID])
                    {
                        _boolConstants[constant.ID] = boolValue;

                        // A constant taken from a different shader still updates the stored value,
                        // but is not sent until a shader that declares it is bound and refreshed.
                        if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                        {
                            OnCurrentBoolConstantChanged(constant, boolValue);
                        }
                    }
                    break;

                case ShaderConstantType.Int:
                    var intValue = (int)value;
                    if (intValue != _intConstants[constant.ID])
                    {
                        _intConstants[constant.ID] = intValue;

                        if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                        {
                            OnCurrentIntConstantChanged(constant, intValue);
                        }
                    }
                    break;

                case ShaderConstantType.Float:
                    var floatValue = (float)value;
                    // Equals is used instead of != so that NaN matches a stored NaN; with != a NaN
                    // would count as changed on every call.
                    if (!floatValue.Equals(_floatConstants[constant.ID]))
                    {
                        _floatConstants[constant.ID] = floatValue;

                        if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                        {
                            OnCurrentFloatConstantChanged(constant, floatValue);
                        }
                    }
                    break;

                case ShaderConstantType.Vector2D:
                    var v2DValue = (Vector2D)value;
                    if (!v2DValue.Equals(_vector2DConstants[constant.ID]))
                    {
                        _vector2DConstants[constant.ID] = v2DValue;

                        if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                        {
                            OnCurrentVector2DConstantChanged(constant, v2DValue);
                        }
                    }
                    break;

                case ShaderConstantType.Vector3D:
                    var v3DValue = (Vector3D)value;
                    if (!v3DValue.Equals(_vector3DConstants[constant.ID]))
                    {
                        _vector3DConstants[constant.ID] = v3DValue;

                        if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                        {
                            OnCurrentVector3DConstantChanged(constant, v3DValue);
                        }
                    }
                    break;

                case ShaderConstantType.Vector4D:
                    var v4DValue = (Vector4D)value;
                    if (!v4DValue.Equals(_vector4DConstants[constant.ID]))
                    {
                        _vector4DConstants[constant.ID] = v4DValue;

                        if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                        {
                            OnCurrentVector4DConstantChanged(constant, v4DValue);
                        }
                    }
                    break;

                case ShaderConstantType.Color:
                    var colorValue = (Color)value;
                    if (!colorValue.Equals(_colorConstants[constant.ID]))
                    {
                        _colorConstants[constant.ID] = colorValue;

                        if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                        {
                            OnCurrentColorConstantChanged(constant, colorValue);
                        }
                    }
                    break;

                case ShaderConstantType.Matrix:
                    // A local copy is needed so its address can be passed to the matrix hook.
                    var matrixValue = (Matrix)value;
                    if (!matrixValue.Equals(_Vector4Dx4Constants[constant.ID]))
                    {
                        _Vector4Dx4Constants[constant.ID] = matrixValue;

                        if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                        {
                            OnCurrentMatrixConstantChanged(constant, &matrixValue);
                        }
                    }
                    break;

                case ShaderConstantType.Texture:
                    // A null texture is a valid value; the reference compare treats null against
                    // null as unchanged.
                    var textureValue = (Texture)value;
                    if (textureValue != _sampler2DConstants[constant.ID])
                    {
                        _sampler2DConstants[constant.ID] = textureValue;

                        if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                        {
                            OnCurrentTextureConstantChanged(constant, textureValue);
                        }
                    }
                    break;

                default:
                    // Reached only for a ShaderConstantType value outside the cases handled here.
                    throw new InvalidOperationException($"Unknown {nameof(ShaderConstantType)} '{constant.Type}'.");
            }
        }

        /// <summary>
        /// Resolves the name for the given type with Lookup, then dispatches on the resulting ID.
        /// </summary>
        public void SetConstant(string constantName, ShaderConstantType constantType, object value) =>
            SetConstant(ShaderConstantID.Lookup(constantName, constantType), constantType, value);

        /// <summary>
        /// Dispatches on the type and casts value to it, so the cast rules of each case apply. The
        /// typed setter then finds the constant in the bound shader by ID.
        /// </summary>
        public void SetConstant(ShaderConstantID constantID, ShaderConstantType constantType, object value)
        {
            switch (constantType)
            {
                case ShaderConstantType.Bool: SetBool(constantID, (bool)value); break;
                case ShaderConstantType.Int: SetInt(constantID, (int)value); break;
                case ShaderConstantType.Float: SetFloat(constantID, (float)value); break;
                case ShaderConstantType.Vector2D: SetVector2D(constantID, (Vector2D)value); break;
                case ShaderConstantType.Vector3D: SetVector3D(constantID, (Vector3D)value); break;
                case ShaderConstantType.Vector4D: SetVector4D(constantID, (Vector4D)value); break;
                case ShaderConstantType.Color: SetColor(constantID, (Color)value); break;
                case ShaderConstantType.Matrix:
                    // Unboxed into a local so SetMatrix can take its address.
                    var matrixValue = (Matrix)value;
                    SetMatrix(constantID, &matrixValue);
                    break;
                case ShaderConstantType.Texture: SetTexture(constantID, (Texture)value); break;

                default:
                    // Unlike SetConstant with a handle, an unknown type here is the caller's
                    // argument, hence ArgumentException.
                    throw new ArgumentException($"Unknown {nameof(ShaderConstantType)} '{constantType}'.", nameof(constantType));
            }
        }

        /// <summary>
        /// Returns the stored value boxed, reading the constant's ID in the list for its type.
        /// </summary>
        public object GetConstant(ShaderConstant constant)
        {
            if (constant == null)
            {
                throw new ArgumentNullException(nameof(constant));
            }

            return GetConstant(constant.ID, constant.Type);
        }

        public object GetConstant(string constantName, ShaderConstantType constantType) =>
            GetConstant(ShaderConstantID.Lookup(constantName, constantType), constantType);

        /// <summary>
        /// An ID never written returns the type's default, boxed.
        /// </summary>
        public object GetConstant(ShaderConstantID constantID, ShaderConstantType constantType)
        {
            switch (constantType)
            {
                case ShaderConstantType.Bool: return GetBool(constantID);
                case ShaderConstantType.Int: return GetInt(constantID);
                case ShaderConstantType.Float: return GetFloat(constantID);
                case ShaderConstantType.Vector2D: return GetVector2D(constantID);
                case ShaderConstantType.Vector3D: return GetVector3D(constantID);
                case ShaderConstantType.Vector4D: return GetVector4D(constantID);
                // Color values come back boxed as Vector4D, not Color, because GetColor converts
                // them.
                case ShaderConstantType.Color: return GetColor(constantID);
                case ShaderConstantType.Matrix: return GetMatrix(constantID);
                case ShaderConstantType.Texture: return GetTexture(constantID);

                default:
                    throw new ArgumentException($"Unknown {nameof(ShaderConstantType)} '{constantType}'.", nameof(constantType));
            }
        }

        #endregion inline accessors

        #region bool

        /// <summary>
        /// Resolves the name as a Bool constant before setting.
        /// </summary>
        public void SetBool(string constantName, bool value) =>
            SetBool(ShaderConstantID.Lookup(constantName, ShaderConstantType.Bool), value);

        /// <summary>
        /// Stores the value even when the bound shader lacks the constant, so a shader bound later
        /// receives it on refresh. The hook fires only when the value changed, refreshing is not
        /// suppressed and the bound shader declares a Bool constant with this ID.
        /// </summary>
        public void SetBool(ShaderConstantID constantID, bool value)
        {
            if (value != _boolConstants[constantID])
            {
                _boolConstants[constantID] = value;

                // _nonNullShader is queried here, so it must already be set.
                if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Bool, out ShaderConstant constant))
                {
                    OnCurrentBoolConstantChanged(constant, value);
                }
            }
        }

        /// <summary>
        /// An unset name reads as false.
        /// </summary>
        public bool GetBool(string constantName) =>
            _boolConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Bool)];

        public bool GetBool(ShaderConstantID constantID) =>
            _boolConstants[constantID];

        #endregion bool

        #region int

        public void SetInt(string constantName, int value) =>
            SetInt(ShaderConstantID.Lookup(constantName, ShaderConstantType.Int), value);

        /// <summary>
        /// Same store-then-notify pattern as SetBool, with plain != for ints.
        /// </summary>
        public void SetInt(ShaderConstantID constantID, int value)
        {
            if (value != _intConstants[constantID])
            {
                _intConstants[constantID] = value;

                // The constant must be declared as Int in the bound shader; an ID declared with
                // another type is not sent.
                if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Int, out ShaderConstant constant))
                {
                    OnCurrentIntConstantChanged(constant, value);
                }
            }
        }

        /// <summary>
        /// An unset name reads as 0.
        /// </summary>
        public int GetInt(string constantName) =>
            _intConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Int)];

        public int GetInt(ShaderConstantID constantID) =>
            _intConstants[constantID];

        #endregion int

        #region float

        public void SetFloat(string constantName, float value) =>
            SetFloat(ShaderConstantID.Lookup(constantName, ShaderConstantType.Float), value);

        /// <summary>
        /// Compares with Equals, so setting NaN again after NaN sends nothing, while 0 and -0 count
        /// as different values.
        /// </summary>
        public void SetFloat(ShaderConstantID constantID, float value)
        {
            if (!value.Equals(_floatConstants[constantID]))
            {
                _floatConstants[constantID] = value;

                // Fires only when the bound shader declares a Float constant with this ID.
                if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Float, out ShaderConstant constant))
                {
                    OnCurrentFloatConstantChanged(constant, value);
                }
            }
        }

        public float GetFloat(string constantName) =>
            _floatConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Float)];

        public float GetFloat(ShaderConstantID constantID) =>
            _floatConstants[constantID];

        #endregion float

        #region Vector2D

        /// <summary>
        /// Builds the vector and resolves the name through the Vector2D overload.
        /// </summary>
        public void SetVector2D(string constantName, float x, float y) =>
            SetVector2D(constantName, new Vector2D(x, y));

        public void SetVector2D(ShaderConstantID constantID, float x, float y) =>
            SetVector2D(constantID, new Vector2D(x, y));

        public void SetVector2D(string constantName, Vector2D value) =>
            SetVector2D(ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector2D), value);

        /// <summary>
        /// Changes are detected with the vector's Equals; the value is stored whether or not the
        /// bound shader declares it.
        /// </summary>
        public void SetVector2D(ShaderConstantID constantID, Vector2D value)
        {
            if (!value.Equals(_vector2DConstants[constantID]))
            {
                _vector2DConstants[constantID] = value;

                // Fires only when the bound shader declares a Vector2D constant with this ID.
                if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Vector2D, out ShaderConstant constant))
                {
                    OnCurrentVector2DConstantChanged(constant, value);
                }
            }
        }

        public Vector2D GetVector2D(string constantName) =>
            _vector2DConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector2D)];

        public Vector2D GetVector2D(ShaderConstantID constantID) =>
            _vector2DConstants[constantID];

        #endregion Vector2D

        #region Vector3D

        /// <summary>
        /// Builds the vector and resolves the name through the Vector3D overload.
        /// </summary>
        public void SetVector3D(string constantName, float x, float y, float z) =>
            SetVector3D(constantName, new Vector3D(x, y, z));

        public void SetVector3D(ShaderConstantID constantID, float x, float y, float z) =>
            SetVector3D(constantID, new Vector3D(x, y, z));

        public void SetVector3D(string constantName, Vector3D value) =>
            SetVector3D(ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector3D), value);

        /// <summary>
        /// Same store-then-notify rule as the other vector setters.
        /// </summary>
        public void SetVector3D(ShaderConstantID constantID, Vector3D value)
        {
            if (!value.Equals(_vector3DConstants[constantID]))
            {
                _vector3DConstants[constantID] = value;

                if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Vector3D, out ShaderConstant constant))
                {
                    OnCurrentVector3DConstantChanged(constant, value);
                }
            }
        }

        public Vector3D GetVector3D(string constantName) =>
            _vector3DConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector3D)];

        public Vector3D GetVector3D(ShaderConstantID constantID) =>
            _vector3DConstants[constantID];

        #endregion Vector3D

        #region Vector4D

        /// <summary>
        /// Builds the vector and resolves the name through the Vector4D overload.
        /// </summary>
        public void SetVector4D(string constantName, float x, float y, float z, float w) =>
            SetVector4D(constantName, new Vector4D(x, y, z, w));

        public void SetVector4D(ShaderConstantID constantID, float x, float y, float z, float w) =>
            SetVector4D(constantID, new Vector4D(x, y, z, w));

        public void SetVector4D(string constantName, Vector4D value) =>
            SetVector4D(ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector4D), value);

        /// <summary>
        /// Same store-then-notify rule as the other vector setters.
        /// </summary>
        public void SetVector4D(ShaderConstantID constantID, Vector4D value)
        {
            if (!value.Equals(_vector4DConstants[constantID]))
            {
                _vector4DConstants[constantID] = value;

                if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Vector4D, out ShaderConstant constant))
                {
                    OnCurrentVector4DConstantChanged(constant, value);
                }
            }
        }

        public Vector4D GetVector4D(string constantName) =>
            _vector4DConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector4D)];

        public Vector4D GetVector4D(ShaderConstantID constantID) =>
            _vector4DConstants[constantID];

        #endregion Vector4D

        #region Color

        /// <summary>
        /// Alpha defaults to 1, so calls that pass only r, g and b give a fully opaque colour.
        /// </summary>
        public void SetColor(string constantName, float r, float g, float b, float a = 1f) =>
            SetColor(constantName, new Color(r, g, b, a));

        public void SetColor(ShaderConstantID constantID, float r, float g, float b, float a = 1f) =>
            SetColor(constantID, new Color(r, g, b, a));

        public void SetColor(string constantName, Color value) =>
            SetColor(ShaderConstantID.Lookup(constantName, ShaderConstantType.Color), value);

        /// <summary>
        /// Stores the Color itself; conversion to Vector4D happens only when reading.
        /// </summary>
        public void SetColor(ShaderConstantID constantID, Color value)
        {
            if (!value.Equals(_colorConstants[constantID]))
            {
                _colorConstants[constantID] = value;

                if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Color, out ShaderConstant constant))
                {
                    OnCurrentColorConstantChanged(constant, value);
                }
            }
        }

        /// <summary>
        /// Returns the stored Color converted to Vector4D; the Color property casts it back.
        /// </summary>
        public Vector4D GetColor(string constantName) =>
            (Vector4D)_colorConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Color)];

        public Vector4D GetColor(ShaderConstantID constantID) =>
            (Vector4D)_colorConstants[constantID];

        #endregion Color

        #region Matrix

        public void SetMatrix(string constantName, Matrix* value) =>
            SetMatrix(ShaderConstantID.Lookup(constantName, ShaderConstantType.Matrix), value);

        /// <summary>
        /// Works through a pointer: it compares with value-&gt;Equals, stores a copy of *value, and
        /// passes the caller's pointer on to the hook. The pointer must stay valid for the length
        /// of the call.
        /// </summary>
        public void SetMatrix(ShaderConstantID constantID, Matrix* value)
        {
            // An unchanged matrix is neither stored nor sent.
            if (!value->Equals(_Vector4Dx4Constants[constantID]))
            {
                _Vector4Dx4Constants[constantID] = *value;

                if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Matrix, out ShaderConstant constant))
                {
                    OnCurrentMatrixConstantChanged(constant, value);
                }
            }
        }

        /// <summary>
        /// Takes the address of the parameter's own copy, which stays valid while the call runs.
        /// </summary>
        public void SetMatrix(string constantName, Matrix value) =>
            SetMatrix(constantName, &value);

        public void SetMatrix(ShaderConstantID constantID, Matrix value) =>
            SetMatrix(constantID, &value);

        public Matrix GetMatrix(string constantName) =>
            _Vector4Dx4Constants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Matrix)];

        public Matrix GetMatrix(ShaderConstantID constantID) =>
            _Vector4Dx4Constants[constantID];

        #endregion Matrix

        #region Texture

        public void SetTexture(string constantName, Texture value) =>
            SetTexture(ShaderConstantID.Lookup(constantName, ShaderConstantType.Texture), value);

        /// <summary>
        /// Reference compare: null is allowed, and setting the same texture object again sends
        /// nothing.
        /// </summary>
        public void SetTexture(ShaderConstantID constantID, Texture value)
        {
            if (value != _sampler2DConstants[constantID])
            {
                _sampler2DConstants[constantID] = value;

                // Fires only when the bound shader declares a Texture constant with this ID.
                if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Texture, out ShaderConstant constant))
                {
                    OnCurrentTextureConstantChanged(constant, value);
                }
            }
        }

        public Texture GetTexture(string constantName) =>
            _sampler2DConstants[ShaderConstantID.Lookup(constantName, ShaderConstantType.Texture)];

        public Texture GetTexture(ShaderConstantID constantID) =>
            _sampler2DConstants[constantID];

        #endregion Texture

        #endregion constant accessors

        #region Conveniences

        /// <summary>
        /// Sets the graphics state to equivalent values of the material if the material is not null,
        /// or sets the graphics state to defaults if the material is null.
        /// </summary>
        public void SetToMaterial(IMaterial material)
        {
            // A material with the same shader updates only the values it carries; a different
            // shader takes the batched path below.
            if (material != null)
            {
                var shader = material.Shader;
                // Compared against the assigned Shader, which may be null, not against
                // _nonNullShader.
                if (shader != Shader)
                {
                    // While the flag is set, the Shader setter skips its refresh and the Texture
                    // and Color setters store without calling hooks, so nothing is sent for a
                    // shader that is about to receive a full refresh.
                    _suppressConstantRefreshing = true;

                    // OnStateChanged for the shader still fires, because only constant refreshing
                    // is suppressed.
                    Shader = material.Shader;
                    Texture = material.Texture;
                    Color = material.Color;

                    if (material.ShaderConstants != null)
                    {
                        // In this mode SetConstants writes straight into the lists.
                        SetConstants(material.ShaderConstants);
                    }

                    // The flag must be cleared before the refresh, or later setters would keep
                    // storing without ever sending.
                    _suppressConstantRefreshing = false;
                    // One refresh sends every constant the new shader declares, taking its values
                    // from the lists just filled.
                    RefreshShaderConstants();
                }
                else
                {
                    // With the same shader, each setter sends only the values that actually
                    // changed.
                    Texture = material.Texture;
                    Color = material.Color;

                    if (material.ShaderConstants != null)
                    {
                        SetConstants(material.ShaderConstants);
                    }
                }

                // Blend mode is applied on both paths, since it is render state rather than a
                // shader constant.
                TargetBlendMode = material.TargetBlendMode;
            }
            else
            {
                // Null selects DefaultShader through the Shader setter, which refreshes constants
                // if the shader changed. Constants other than texture and colour keep their stored
                // values.
                Shader = null;
                Texture = null;
                Color = Color.White;
                TargetBlendMode = TargetBlendMode.AlphaBlend;
            }
        }

        /// <summary>
        /// Transforms a world point to a screen point.
        /// </summary>
        public virtual Vector3D WorldPointToScreenPoint(Vector3D v)
        {
            // Applies the current Transform to reach the -1..1 range, then scales to pixels. With
            // an 800x600 target, a transformed (0,0) lands at (400,300) and (1,1) at (800,0); Y is
            // flipped because screen Y grows downward.
            var v2 = Transform.Transform(v, true);

            // Z is left as the transform produced it.
            v2.X = (v2.X + 1f) * (CurrentRenderSize.X / 2f);
            v2.Y = (-v2.Y + 1f) * (CurrentRenderSize.Y / 2f);

            return v2;
        }

        /// <summary>
        /// Transforms a screen point to a world point.
        /// </summary>
        public virtual Vector3D ScreenPointToWorldPoint(Vector3D v)
        {
            // Reverses the pixel mapping: with an 800x600 target, screen (400,0) becomes (0,1)
            // before the inverse transform.
            v.X = (v.X / (CurrentRenderSize.X / 2f) - 1f);
            v.Y = -((v.Y / (CurrentRenderSize.Y / 2f) - 1f));

            var transform = Transform;
            // Inverting the current Transform undoes the mapping WorldPointToScreenPoint applies.
            transform = transform.Invert();

            return transform.Transform(v, true);
        }

        /// <summary>
        /// Updates the given render target to the new size if they differ, or creates a new one if the given render target is null.
        /// Returns true if the given render target was null or the supplied size differs from the existing size, false otherwise.
        /// </summary>
        public bool UpdateOrCreateRenderTarget(ref RenderTarget rt, IntVector2D size)
        {
            // A null target, or one whose ActualSize differs from size, is disposed and replaced
            // through the ref parameter; a target already at that size is left untouched and false
            // is returned.
            if (rt == null || rt.ActualSize != size)
            {
                // The old target is disposed before its replacement is created, so callers must
                // not keep other references to it.
                rt?.Dispose();
                rt = CreateRenderTarget(size);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Create a render target with the size of the current viewport, multiplied by a scale.
        /// Each dimension is at least 1 pixel.
        /// </summary>
        public RenderTarget CreateFullViewportRenderTarget(float scale = 1f)
        {
            // Scales the current viewport size, or the render size when no viewport is set, and
            // converts it to whole pixels.
            var size = (IntVector2D)((Vector2D)CurrentViewportSize * scale);

            // The clamp keeps each side at least one pixel: a 3x2 viewport at scale 0.25 gives
            // 0.75x0.5, which is raised to at least 1 in each dimension.
            size.X = Mathx.Max(size.X, 1);
            size.Y = Mathx.Max(size.Y, 1);

            return CreateRenderTarget(size);
        }

        /// <summary>
        /// Updates the given render target to the size of the current viewport, multiplied by a scale.
        /// Each dimension is at least 1 pixel.
        /// Returns true if the given render target was null or the supplied size differs from the existing size, false otherwise.
        /// </summary>
        public bool UpdateOrCreateFullViewportRenderTarget(ref RenderTarget rt, float scale = 1f)
        {
            // Same size rule as CreateFullViewportRenderTarget; creation or resizing is then left
            // to UpdateOrCreateRenderTarget.
            var size = (IntVector2D)((Vector2D)CurrentViewportSize * scale);

            size.X = Mathx.Max(size.X, 1);
            size.Y = Mathx.Max(size.Y, 1);

            // Returns true only when the target was null or had a different size.
            return UpdateOrCreateRenderTarget(ref rt, size);
        }

        /// <summary>
        /// Fills a RenderTarget with a copy of the current screen buffer at its origin point (which is zeroed by default).
        /// </summary>
        /// <param name="target">The RenderTarget to be filled.</param>
        /// <param name="copyDepthStencil">Whether to copy the depth-stencil buffer along with the RGBA buffer. Defaults to true.</param>
        /// <param name="copyRgba">Whether to copy the RGBA buffer along with the depth-stencil buffer. Defaults to true.</param>
        public void CopyBackBufferTo(RenderTarget target, bool copyRgba = true, bool copyDepthStencil = true)
        {
            // Copies the whole window area, using Window.Size rather than CurrentRenderSize, to
            // the target's origin.
            CopyBackBufferTo(target, new IntRect(IntVector2D.Zero, Window.Size), IntVector2D.Zero, copyRgba, copyDepthStencil);
        }

        /// <summary>
        /// Retrieve the current bounds of the rectangular area of the world space visible in the Window,
        /// taking into account the current Transform and Clipper.
        /// </summary>
        /// <returns>A Rect representing the bounds of the rectangular area of the world space visible in the Window.</returns>
        public Rect GetCurrentViewRect()
        {
            // Uses the full render size, not the viewport, as the pixel range that maps onto
            // -1..1.
            var viewportSize = (Vector2D)CurrentRenderSize;

            // Get the Clipper, or assume the full render size if null
            var vp = (Rect)(Clipper ?? new IntRect(IntVector2D.Zero, CurrentRenderSize));

            // Convert the area to the renderer's world space, which ranges from -1.0 to 1.0 in both directions.
            var viewportCoeff = 2f / viewportSize;
            // Maps pixels to the -1..1 range: with 800x600 and no clipper, the coefficient is
            // (0.0025, 0.00333), the location (0,0) becomes (-1,-1) and the size becomes (2,2).
            vp.Location = viewportCoeff * vp.Location - Vector2D.One;
            vp.Size = viewportCoeff * vp.Size;

            // Transform the corners of the area backwards to where they should have been in world space.
            var inverse = Transform.Invert();

            // All four corners are transformed because a rotated Transform can turn the rectangle
            // into a tilted shape; bounding all four corners gives an axis-aligned rectangle that
            // covers it.
            var tlc = inverse.Transform(vp.TopLeftCorner, true);
            var trc = inverse.Transform(vp.TopRightCorner, true);
            var blc = inverse.Transform(vp.BottomLeftCorner, true);
            var brc = inverse.Transform(vp.BottomRightCorner, true);

            // With an identity Transform and no clipper, the result is the rectangle from (-1,-1)
            // of size 2x2.
            return Rect.BoundPoints(tlc, trc, blc, brc);
        }

        #endregion Conveniences

        #region Platform-specific Handling

        /// <summary>
        /// Sets all shader constants to how this graphics manager says it should be.
        /// </summary>
        protected void RefreshShaderConstants()
        {
            // Sends every constant the bound shader declares, whether or not its value changed,
            // taking values from the lists; IDs never written send the type's default. It ignores
            // _suppressConstantRefreshing, so callers decide when to run it.
            int len = _nonNullShader.Constants.Count;
            for (int i = 0; i < len; i++)
            {
                // Constants are visited in the shader's own order, not grouped by type.
                var constant = _nonNullShader.Constants[i];

                switch (constant.Type)
                {
                    case ShaderConstantType.Bool:
                        OnCurrentBoolConstantChanged(constant, _boolConstants[constant.ID]);
                        break;

                    case ShaderConstantType.Int:
                        OnCurrentIntConstantChanged(constant, _intConstants[constant.ID]);
                        break;

                    case ShaderConstantType.Float:
                        OnCurrentFloatConstantChanged(constant, _floatConstants[constant.ID]);
                        break;

                    case ShaderConstantType.Vector2D:
                        OnCurrentVector2DConstantChanged(constant, _vector2DConstants[constant.ID]);
                        break;

                    case ShaderConstantType.Vector3D:
                        OnCurrentVector3DConstantChanged(constant, _vector3DConstants[constant.ID]);
                        break;

                    case ShaderConstantType.Vector4D:
                        OnCurrentVector4DConstantChanged(constant, _vector4DConstants[constant.ID]);
                        break;

                    case ShaderConstantType.Color:
                        OnCurrentColorConstantChanged(constant, _colorConstants[constant.ID]);
                        break;

                    case ShaderConstantType.Matrix:
                        // The matrix is copied to a local because the hook takes a pointer and the
                        // list indexer returns a value.
                        var mat = _Vector4Dx4Constants[constant.ID];
                        OnCurrentMatrixConstantChanged(constant, &mat);
                        break;

                    case ShaderConstantType.Texture:
                        OnCurrentTextureConstantChanged(constant, _sampler2DConstants[constant.ID]);
                        break;

                    default:
                        // Reached only if the shader declares a constant of a type not handled
                        // here.
                        throw new InvalidOperationException($"Unknown {nameof(ShaderConstantType)} '{constant.Type}'.");
                }
            }
        }

        #endregion Platform-specific Handling
    }
}
