/*
 * Keeps the drawing state that a graphics backend subclass renders with: the shader, typed shader
 * constant values, viewport, clipper, render target, transform and buffer modes. The state setters
 * compare against the stored value and, only on a real change, report it through OnStateChanged or
 * one of the OnCurrent...ConstantChanged callbacks. Constant values live in one growable list per
 * constant type, indexed by ShaderConstantID and independent of the bound shader; the current
 * shader is told about a value only when it declares a constant with that ID and type, and
 * switching shaders resends all of its constants from those lists. Push and Pop methods save and
 * restore transform, clipper, viewport and render target on stacks, returning shared popper
 * objects whose Dispose undoes one push, so a change can be scoped with using. SetToMaterial
 * applies a material's shader, texture, color, constants and blend mode in one step.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Halfling.Windows;
using Halfling.Geometry;
using System.Diagnostics;

namespace Halfling.Graphics
{
  public abstract partial class GraphicsManager : IDisposable
  {
    /// <summary>
    /// The size of the current render target. If there is no RenderTarget, this is the same as the window size.
    /// </summary>
    public IntVector2D CurrentRenderSize { get => RenderTarget?.ActualSize ?? Window.Size; }
    /// <summary>
    /// The size of the current viewport, which is the same as the render target size unless the viewport is overriden.
    /// </summary>
    public IntVector2D CurrentViewportSize => Viewport?.Size ?? CurrentRenderSize;

    /// <summary>
    /// The shader used to draw. If null, the default shader is used.
    /// </summary>
    public Shader Shader
    {
      get => p_shader;
      // Switching shaders reports the state change and then sends the new shader every stored
      // constant value it declares, because values set while another shader was current were never
      // delivered to it.
      set
      {
        if (p_shader != value)
        {
          p_shader = value;
          // _nonNullShader is what the constant setters and RefreshShaderConstants consult, so
          // assigning null means drawing with DefaultShader. Going from an explicitly assigned
          // DefaultShader to null still counts as a change, so the event and refresh fire although
          // the effective shader stays the same.
          _nonNullShader = value ?? DefaultShader;
          // The state event comes before the constant refresh, so the backend sees the new shader
          // before it receives that shader's constant values.
          OnStateChanged(RenderStateProperty.Shader);

          // SetToMaterial sets _suppressConstantRefreshing during its shader switch and calls
          // RefreshShaderConstants itself once the material's values are stored, so the refresh is
          // skipped here in that case.
          if (!_suppressConstantRefreshing)
            RefreshShaderConstants();
        }
      }
    }

    /// <summary>
    /// Helper property for getting/setting the shader constant with the ID BuiltinShaderConstantIDs.Texture.
    /// </summary>
    public Texture Texture
    {
      // Reads and writes go through the ordinary texture constant storage, so this behaves exactly
      // like GetTexture and SetTexture with the built-in ID, including the render-target debug
      // check on set.
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => GetTexture(BuiltinShaderConstantIDs.Texture);
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => SetTexture(BuiltinShaderConstantIDs.Texture, value);
    }

    /// <summary>
    /// Helper property for getting/setting the shader constant with the ID BuiltinShaderConstantIDs.Color.
    /// </summary>
    public Color Color
    {
      // GetColor returns the stored color as a Vector4D, so it is cast back to Color here.
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => (Color)GetColor(BuiltinShaderConstantIDs.Color);
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => SetColor(BuiltinShaderConstantIDs.Color, value);
    }

    /// <summary>
    /// Helper property for getting/setting the shader constant with the ID BuiltinShaderConstantIDs.Transform.
    /// </summary>
    public unsafe Matrix Transform
    {
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      get => GetMatrix(BuiltinShaderConstantIDs.Transform);
      // The address of the setter's own parameter copy is passed; it stays valid for the SetMatrix
      // call, which copies the value into storage.
      [MethodImpl(MethodImplOptions.AggressiveInlining)]
      set => SetMatrix(BuiltinShaderConstantIDs.Transform, &value);
    }

    /// <summary>
    /// Returns the transform currently at the top of the transform stack. If the transform stack is empty, this
    /// property returns the identity matrix.
    /// </summary>
    public Matrix BaseTransform => _transformStack.Count > 0 ? _transformStack.Peek() : Matrix.Identity;

    /// <summary>
    /// The viewport rectangle. The viewport is the rectangle on the render target to which everything is scaled.
    /// If the viewport is null (the default), the viewport is set to the entire render target.
    /// </summary>
    public IntRect? Viewport
    {
      get => p_viewport;
      set
      {
        // Nullable comparison: null to a rectangle, a rectangle to null, or two different
        // rectangles count as a change; assigning the stored value raises nothing.
        if (p_viewport != value)
        {
          p_viewport = value;
          // CurrentViewportSize follows this value, so full-viewport render targets created
          // afterwards use the new size.
          OnStateChanged(RenderStateProperty.Viewport);
        }
      }
    }
    /// <summary>
    /// The clipper rectangle. The clipper is the rectangle on the render target outside of which stuff doesn't get drawn.
    /// If the clipper is null, nothing gets clipped.
    /// Note that the top and left coordinates are inclusive, and the right and bottom coordinates are exclusive.
    /// </summary>
    public IntRect? Clipper
    {
      get => p_clipper;
      set
      {
        // A clipper of IntRect.Zero, as PushClipperIntersect produces for disjoint rectangles, is
        // a real value with no area and clips everything, whereas null clips nothing.
        if (p_clipper != value)
        {
          p_clipper = value;
          OnStateChanged(RenderStateProperty.Clipper);
        }
      }
    }

    /// <summary>
    /// Returns the clipper currently at the top of the clipper stack. If the clipper stack is empty, this returns null.
    /// </summary>
    public IntRect? BaseClipper => _clipperStack.Count > 0 ? _clipperStack.Peek() : null;

    /// <summary>
    /// The render target we are currently drawing to, if any. If null, we are drawing to the window.
    /// </summary>
    public RenderTarget RenderTarget
    {
      get => p_renderTarget;
      set
      {
        if (p_renderTarget != value)
        {
          // In builds where Debug.Fail is active, a target that is currently stored in any texture
          // constant slot is reported. The scan covers every allocated slot from 0 to MaxIndex,
          // not only the constants the current shader uses, and a null target skips it. The
          // assignment proceeds either way.
          if (value != null)
          {
            for (uint i = 0; i <= _textureConstants.MaxIndex; i++)
            {
              // The raw slot index is wrapped as a ShaderConstantID so the ConstantList indexer
              // and the constant name lookup can take it.
              var id = new ShaderConstantID(i);
              if (value == _textureConstants[id])
                Debug.Fail($"Setting RenderTarget that is already bound to shader constant {id.GetConstantName(ShaderConstantType.Texture)}.");
            }
          }

          p_renderTarget = value;
          // Reported after the assignment, so handlers already see the new target and
          // CurrentRenderSize reflects it.
          OnStateChanged(RenderStateProperty.RenderTarget);
        }
      }
    }
    /// <summary>
    /// Returns the Render Target currently at the top of the Render Target stack. If the Render Target stack is empty, this returns null.
    /// </summary>
    public RenderTarget BaseRenderTarget => _rtStack.Count > 0 ? _rtStack.Peek() : null;

    /// <summary>
    /// The Target Blend Mode determines how to write to the render target.
    /// </summary>
    public TargetBlendMode TargetBlendMode
    {
      get => p_targetBlendMode;
      set
      {
        // Only a differing mode raises OnStateChanged; the same holds for the depth and stencil
        // modes below.
        if (p_targetBlendMode != value)
        {
          p_targetBlendMode = value;
          OnStateChanged(RenderStateProperty.TargetBlendMode);
        }
      }
    }

    /// <summary>
    /// The Depth/Buffer Mode determines the depth buffer is read/written.
    /// </summary>
    public DepthBufferMode DepthBufferMode
    {
      get => p_depthBufferMode;
      set
      {
        if (p_depthBufferMode != value)
        {
          p_depthBufferMode = value;
          OnStateChanged(RenderStateProperty.DepthBufferMode);
        }
      }
    }

    /// <summary>
    /// The Stencil Buffer Mode determines the stencil buffer is read/written.
    /// </summary>
    public StencilBufferMode StencilBufferMode
    {
      get => p_stencilBufferMode;
      set
      {
        if (p_stencilBufferMode != value)
        {
          p_stencilBufferMode = value;
          OnStateChanged(RenderStateProperty.StencilBufferMode);
        }
      }
    }

    /// <summary>
    /// Creates the state stacks, one popper per stack kind, and an empty constant list per constant
    /// type, then sets the default buffer modes. No shader is assigned here; the constant setters
    /// dereference _nonNullShader, which InitDefaultShader assigns, so it has to run before they
    /// are used.
    /// </summary>
    protected GraphicsManager(Window win)
    {
      _transformStack = new Stack<Matrix>();
      _clipperStack = new Stack<IntRect?>();
      _viewportStack = new Stack<IntRect?>();
      _rtStack = new Stack<RenderTarget>();

      // These objects are created once and returned by every matching Push call, so pushes
      // allocate nothing; each Dispose pops exactly one level.
      _drawEnder = new DrawEnder(this);
      _transformPopper = new TransformPopper(this);
      _clipperPopper = new ClipperPopper(this);
      _viewportPopper = new ViewportPopper(this);
      _rtPopper = new RenderTargetPopper(this);

      // Each constant type has its own list, so the same ShaderConstantID can hold an independent
      // value per type.
      _boolConstants = new ConstantList<bool>();
      _intConstants = new ConstantList<int>();
      _floatConstants = new ConstantList<float>();
      _vector2DConstants = new ConstantList<Vector2D>();
      _vector3DConstants = new ConstantList<Vector3D>();
      _vector4DConstants = new ConstantList<Vector4D>();
      _colorConstants = new ConstantList<Color>();
      _Vector4Dx4Constants = new ConstantList<Matrix>();
      _textureConstants = new ConstantList<Texture>();

      // This starting blend mode is the same one SetToMaterial(null) restores.
      p_targetBlendMode = TargetBlendMode.AlphaBlend;
      p_depthBufferMode = DepthBufferMode.Disabled;
      p_stencilBufferMode = StencilBufferMode.Disabled;

      Window = win;
    }

    /// <summary>
    /// Builds DefaultShader from an embedded resource, makes it current and stores no texture,
    /// white and identity in the built-in constants. Assigning Shader also sets _nonNullShader and
    /// refreshes constants; assignments equal to stored values, such as a null texture in a fresh
    /// list, raise no callback.
    /// </summary>
    protected void InitDefaultShader()
    {
      DefaultShader = Shaders.Create(HalflingCore.Properties.Resources.DefaultShader, "vert", "pix");

      Shader = DefaultShader;
      Texture = null;
      Color = Color.White;
      Transform = Matrix.Identity;
    }

    /// <summary>
    /// Dispose(true) only calls the virtual hook; this base version releases nothing and subclasses
    /// override it.
    /// </summary>
    public void Dispose() => Dispose(true);
    protected virtual void Dispose(bool disposing) { }

    /// <summary>
    /// Draws a GraphicsArray.
    /// </summary>
    public void Draw<T>(GraphicsArray<T> array) where T : unmanaged
    {
      // Draws every element by handing the range overload offset 0 and the array's Size.
      if (array == null)
        throw new ArgumentNullException("array");
      Draw(array, 0, array.Size);
    }
    /// <summary>
    /// Draws the given object.
    /// </summary>
    public void Draw(IRenderable obj)
    {
      if (obj == null)
        throw new ArgumentNullException("obj");

      // The object issues its own draw calls against this manager, so it sees and may change all
      // current state.
      obj.Draw(this);
    }

    /// <summary>
    /// Helper function that clears the currently bound render target to black.
    /// </summary>
    public void Clear() => Clear(Color.Black, 1f, 0);

    /// <summary>
    /// Saves the current transform without changing it, so a later change can be undone by
    /// disposing the returned popper or calling PopTransform.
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
      // The old transform is saved before the new one is applied, so popping returns to the value
      // in effect before this call.
      _transformStack.Push(Transform);
      Transform = newTransform;
      return _transformPopper;
    }

    /// <summary>
    /// The current transform is multiplied by the argument as Transform * multiplyWith, so the
    /// operand order matters for matrices that do not commute.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public TransformPopper PushTransformMultiply(Matrix multiplyWith)
    {
      _transformStack.Push(Transform);
      Transform *= multiplyWith;
      return _transformPopper;
    }

    /// <summary>
    /// Restores the last saved transform through the Transform setter, which notifies only if it
    /// differs. Popping more often than pushing makes Stack.Pop throw InvalidOperationException.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void PopTransform() => Transform = _transformStack.Pop();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ClipperPopper PushClipper()
    {
      _clipperStack.Push(Clipper);
      return _clipperPopper;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ClipperPopper PushClipper(IntRect? newClipper)
    {
      _clipperStack.Push(Clipper);
      Clipper = newClipper;
      return _clipperPopper;
    }

    /// <summary>
    /// Narrows the clip area to its overlap with the argument. With no current clipper the argument
    /// becomes the clipper; otherwise FindIntersection's result is used, and when the rectangles do
    /// not overlap its null becomes IntRect.Zero so that everything is clipped rather than nothing.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ClipperPopper PushClipperIntersect(IntRect intersectWith)
    {
      _clipperStack.Push(Clipper);

      if (Clipper != null)
      {
        var newClipper = Clipper.Value.FindIntersection(intersectWith) ?? IntRect.Zero;
        Clipper = newClipper;
      }
      else
      {
        Clipper = intersectWith;
      }
      return _clipperPopper;
    }

    /// <summary>
    /// Same stack rule as PopTransform: each pop must match an earlier push.
    /// </summary>
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void PopClipper() => Clipper = _clipperStack.Pop();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ViewportPopper PushViewport()
    {
      _viewportStack.Push(Viewport);
      return _viewportPopper;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ViewportPopper PushViewport(IntRect? newViewport)
    {
      // Pushing null makes the viewport cover the full render target for the pushed scope.
      _viewportStack.Push(Viewport);
      Viewport = newViewport;
      return _viewportPopper;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void PopViewport() => Viewport = _viewportStack.Pop();

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public RenderTargetPopper PushRenderTarget()
    {
      _rtStack.Push(RenderTarget);
      return _rtPopper;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public RenderTargetPopper PushRenderTarget(RenderTarget newRenderTarget)
    {
      // Passing null draws to the window until the popper is disposed; the RenderTarget setter's
      // debug check runs on the new target.
      _rtStack.Push(RenderTarget);
      RenderTarget = newRenderTarget;
      return _rtPopper;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void PopRenderTarget() => RenderTarget = _rtStack.Pop();

    /// <summary>
    /// Copies every value of the collection into the per-type lists. In the normal branch the typed
    /// setters skip unchanged values and notify the current shader only for constants it declares.
    /// </summary>
    public void SetConstants(ShaderConstantCollection constants)
    {
      if (constants == null)
        throw new ArgumentNullException("constants");

      // While refreshing is suppressed, the values are only stored; the shader constants get refreshed once afterwards.
      if (_suppressConstantRefreshing)
      {
        // Count checks skip setting up an enumeration for empty groups; each entry yields an ID as
        // Key and the value as Value.
        if (constants.BoolConstants.Count > 0)
          foreach (var c in constants.BoolConstants.FastEnumerable)
            _boolConstants[c.Key] = c.Value;
        if (constants.IntConstants.Count > 0)
          foreach (var c in constants.IntConstants.FastEnumerable)
            _intConstants[c.Key] = c.Value;

        if (constants.FloatConstants.Count > 0)
          foreach (var c in constants.FloatConstants.FastEnumerable)
            _floatConstants[c.Key] = c.Value;
        if (constants.Vector2DConstants.Count > 0)
          foreach (var c in constants.Vector2DConstants.FastEnumerable)
            _vector2DConstants[c.Key] = c.Value;
        if (constants.Vector3DConstants.Count > 0)
          foreach (var c in constants.Vector3DConstants.FastEnumerable)
            _vector3DConstants[c.Key] = c.Value;
        if (constants.Vector4DConstants.Count > 0)
          foreach (var c in constants.Vector4DConstants.FastEnumerable)
            _vector4DConstants[c.Key] = c.Value;
        if (constants.ColorConstants.Count > 0)
          foreach (var c in constants.ColorConstants.FastEnumerable)
            _colorConstants[c.Key] = c.Value;
        if (constants.MatrixConstants.Count > 0)
          foreach (var c in constants.MatrixConstants.FastEnumerable)
            _Vector4Dx4Constants[c.Key] = c.Value;

        // Writing the list directly bypasses SetTexture, so its RenderTarget debug check does not
        // run in this branch.
        if (constants.TextureConstants.Count > 0)
          foreach (var c in constants.TextureConstants.FastEnumerable)
            _textureConstants[c.Key] = c.Value;
      }
      else
      {
        if (constants.BoolConstants.Count > 0)
          foreach (var c in constants.BoolConstants.FastEnumerable)
            SetBool(c.Key, c.Value);
        if (constants.IntConstants.Count > 0)
          foreach (var c in constants.IntConstants.FastEnumerable)
            SetInt(c.Key, c.Value);

        if (constants.FloatConstants.Count > 0)
          foreach (var c in constants.FloatConstants.FastEnumerable)
            SetFloat(c.Key, c.Value);
        if (constants.Vector2DConstants.Count > 0)
          foreach (var c in constants.Vector2DConstants.FastEnumerable)
            SetVector2D(c.Key, c.Value);
        if (constants.Vector3DConstants.Count > 0)
          foreach (var c in constants.Vector3DConstants.FastEnumerable)
            SetVector3D(c.Key, c.Value);
        if (constants.Vector4DConstants.Count > 0)
          foreach (var c in constants.Vector4DConstants.FastEnumerable)
            SetVector4D(c.Key, c.Value);
        if (constants.ColorConstants.Count > 0)
          foreach (var c in constants.ColorConstants.FastEnumerable)
            SetColor(c.Key, c.Value);
        if (constants.MatrixConstants.Count > 0)
          foreach (var c in constants.MatrixConstants.FastEnumerable)
            SetMatrix(c.Key, c.Value);

        if (constants.TextureConstants.Count > 0)
          foreach (var c in constants.TextureConstants.FastEnumerable)
            SetTexture(c.Key, c.Value);
      }
    }

    /// <summary>
    /// Stores a value for a constant object bound to a shader. The boxed value is cast to the type
    /// named by constant.Type, so a value of another type makes the cast throw before anything is
    /// stored. Unlike the ID-based setters, the backend is told only when the constant's own shader
    /// is the effective current shader, compared by reference.
    /// </summary>
    public unsafe void SetConstant(ShaderConstant constant, object value)
    {
      if (constant == null)
        throw new ArgumentNullException("constant");

      switch (constant.Type)
      {
        case ShaderConstantType.Bool:
          {
            var v = (bool)value;
            if (v != _boolConstants[constant.ID])
            {
              _boolConstants[constant.ID] = v;
              if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                OnCurrentBoolConstantChanged(constant, v);
            }
          }
          break;
        case ShaderConstantType.Int:
          {
            var v = (int)value;
            if (v != _intConstants[constant.ID])
            {
              _intConstants[constant.ID] = v;
              if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                OnCurrentIntConstantChanged(constant, v);
            }
          }
          break;
        case ShaderConstantType.Float:
          {
            var v = (float)value;
            // Same NaN-aware Equals comparison as SetFloat.
            if (!v.Equals(_floatConstants[constant.ID]))
            {
              _floatConstants[constant.ID] = v;
              if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                OnCurrentFloatConstantChanged(constant, v);
            }
          }
          break;
        case ShaderConstantType.Vector2D:
          {
            var v = (Vector2D)value;
            if (!v.Equals(_vector2DConstants[constant.ID]))
            {
              _vector2DConstants[constant.ID] = v;
              if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                OnCurrentVector2DConstantChanged(constant, v);
            }
          }
          break;
        case ShaderConstantType.Vector3D:
          {
            var v = (Vector3D)value;
            if (!v.Equals(_vector3DConstants[constant.ID]))
            {
              _vector3DConstants[constant.ID] = v;
              if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                OnCurrentVector3DConstantChanged(constant, v);
            }
          }
          break;
        case ShaderConstantType.Vector4D:
          {
            var v = (Vector4D)value;
            if (!v.Equals(_vector4DConstants[constant.ID]))
            {
              _vector4DConstants[constant.ID] = v;
              if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                OnCurrentVector4DConstantChanged(constant, v);
            }
          }
          break;
        case ShaderConstantType.Color:
          {
            var v = (Color)value;
            if (!v.Equals(_colorConstants[constant.ID]))
            {
              _colorConstants[constant.ID] = v;
              if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                OnCurrentColorConstantChanged(constant, v);
            }
          }
          break;
        case ShaderConstantType.Matrix:
          {
            var v = (Matrix)value;
            if (!v.Equals(_Vector4Dx4Constants[constant.ID]))
            {
              _Vector4Dx4Constants[constant.ID] = v;
              if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                OnCurrentMatrixConstantChanged(constant, &v);
            }
          }
          break;
        case ShaderConstantType.Texture:
          {
            var v = (Texture)value;
            if (v != _textureConstants[constant.ID])
            {
              _textureConstants[constant.ID] = v;
              if (!_suppressConstantRefreshing && _nonNullShader == constant.Shader)
                OnCurrentTextureConstantChanged(constant, v);
            }
          }
          break;
        default:
          // Any enum value outside the nine handled types ends here, before anything is stored.
          throw new InvalidOperationException(string.Format("Unknown ShaderConstantType '{0}'.", constant.Type));
      }
    }
    /// <summary>
    /// The name is resolved to an ID for the given type first, then dispatched by the overload
    /// below.
    /// </summary>
    public void SetConstant(string constantName, ShaderConstantType constantType, object value) => SetConstant(ShaderConstantID.Lookup(constantName, constantType), constantType, value);
    /// <summary>
    /// Unlike the ShaderConstant overload, this routes through the typed setters, so notification
    /// depends on whether the current shader declares a constant with this ID and type. An unknown
    /// type raises ArgumentException here, not InvalidOperationException.
    /// </summary>
    public unsafe void SetConstant(ShaderConstantID constantID, ShaderConstantType constantType, object value)
    {
      switch (constantType)
      {
        case ShaderConstantType.Bool:
          SetBool(constantID, (bool)value);
          break;
        case ShaderConstantType.Int:
          SetInt(constantID, (int)value);
          break;
        case ShaderConstantType.Float:
          SetFloat(constantID, (float)value);
          break;
        case ShaderConstantType.Vector2D:
          SetVector2D(constantID, (Vector2D)value);
          break;
        case ShaderConstantType.Vector3D:
          SetVector3D(constantID, (Vector3D)value);
          break;
        case ShaderConstantType.Vector4D:
          SetVector4D(constantID, (Vector4D)value);
          break;
        case ShaderConstantType.Color:
          SetColor(constantID, (Color)value);
          break;
        case ShaderConstantType.Matrix:
          // The unboxed matrix is kept in a local so SetMatrix can be given its address.
          var v = (Matrix)value;
          SetMatrix(constantID, &v);
          break;
        case ShaderConstantType.Texture:
          SetTexture(constantID, (Texture)value);
          break;
        default:
          throw new ArgumentException(string.Format("Unknown ShaderConstantType '{0}'.", constantType), "constantType");
      }
    }

    /// <summary>
    /// Returns the stored value boxed as object; the constant's shader plays no part, only its ID
    /// and type.
    /// </summary>
    public object GetConstant(ShaderConstant constant)
    {
      if (constant == null)
        throw new ArgumentNullException("constant");
      return GetConstant(constant.ID, constant.Type);
    }
    public object GetConstant(string constantName, ShaderConstantType constantType) => GetConstant(ShaderConstantID.Lookup(constantName, constantType), constantType);
    public object GetConstant(ShaderConstantID constantID, ShaderConstantType constantType)
    {
      switch (constantType)
      {
        case ShaderConstantType.Bool:
          return GetBool(constantID);
        case ShaderConstantType.Int:
          return GetInt(constantID);
        case ShaderConstantType.Float:
          return GetFloat(constantID);
        case ShaderConstantType.Vector2D:
          return GetVector2D(constantID);
        case ShaderConstantType.Vector3D:
          return GetVector3D(constantID);
        case ShaderConstantType.Vector4D:
          return GetVector4D(constantID);
        case ShaderConstantType.Color:
          // Colors come back boxed as Vector4D, not Color, because GetColor returns Vector4D.
          return GetColor(constantID);
        case ShaderConstantType.Matrix:
          return GetMatrix(constantID);
        case ShaderConstantType.Texture:
          return GetTexture(constantID);
        default:
          throw new ArgumentException(string.Format("Unknown ShaderConstantType '{0}'.", constantType), "constantType");
      }
    }

    public void SetBool(string constantName, bool value) => SetBool(ShaderConstantID.Lookup(constantName, ShaderConstantType.Bool), value);
    /// <summary>
    /// The typed setters all follow this pattern: compare with the stored value, store only on a
    /// difference, and call the backend only when refreshing is not suppressed and the effective
    /// shader declares a constant with this ID and type. The value is kept even when the current
    /// shader lacks the constant, so a later shader that has it receives it through
    /// RefreshShaderConstants.
    /// </summary>
    public void SetBool(ShaderConstantID constantID, bool value)
    {
      if (value != _boolConstants[constantID])
      {
        _boolConstants[constantID] = value;
        if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Bool, out var constant))
          OnCurrentBoolConstantChanged(constant, value);
      }
    }
    public bool GetBool(string constantName) => GetBool(ShaderConstantID.Lookup(constantName, ShaderConstantType.Bool));
    /// <summary>
    /// An ID never written, including one beyond the list's current length, reads as false.
    /// </summary>
    public bool GetBool(ShaderConstantID constantID) => _boolConstants[constantID];

    public void SetInt(string constantName, int value) => SetInt(ShaderConstantID.Lookup(constantName, ShaderConstantType.Int), value);
    public void SetInt(ShaderConstantID constantID, int value)
    {
      if (value != _intConstants[constantID])
      {
        _intConstants[constantID] = value;
        if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Int, out var constant))
          OnCurrentIntConstantChanged(constant, value);
      }
    }
    public int GetInt(string constantName) => GetInt(ShaderConstantID.Lookup(constantName, ShaderConstantType.Int));
    public int GetInt(ShaderConstantID constantID) => _intConstants[constantID];

    public void SetFloat(string constantName, float value) => SetFloat(ShaderConstantID.Lookup(constantName, ShaderConstantType.Float), value);
    public void SetFloat(ShaderConstantID constantID, float value)
    {
      // float.Equals treats NaN as equal to NaN, so storing NaN over a stored NaN is not a change,
      // where != would report one every time.
      if (!value.Equals(_floatConstants[constantID]))
      {
        _floatConstants[constantID] = value;
        if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Float, out var constant))
          OnCurrentFloatConstantChanged(constant, value);
      }
    }
    public float GetFloat(string constantName) => GetFloat(ShaderConstantID.Lookup(constantName, ShaderConstantType.Float));
    public float GetFloat(ShaderConstantID constantID) => _floatConstants[constantID];

    /// <summary>
    /// Component overloads only build the vector and defer to the name or ID overload.
    /// </summary>
    public void SetVector2D(string constantName, float x, float y) => SetVector2D(constantName, new Vector2D(x, y));
    public void SetVector2D(ShaderConstantID constantID, float x, float y) => SetVector2D(constantID, new Vector2D(x, y));
    public void SetVector2D(string constantName, Vector2D value) => SetVector2D(ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector2D), value);
    public void SetVector2D(ShaderConstantID constantID, Vector2D value)
    {
      if (!value.Equals(_vector2DConstants[constantID]))
      {
        _vector2DConstants[constantID] = value;
        if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Vector2D, out var constant))
          OnCurrentVector2DConstantChanged(constant, value);
      }
    }
    public Vector2D GetVector2D(string constantName) => GetVector2D(ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector2D));
    public Vector2D GetVector2D(ShaderConstantID constantID) => _vector2DConstants[constantID];

    public void SetVector3D(string constantName, float x, float y, float z) => SetVector3D(constantName, new Vector3D(x, y, z));
    public void SetVector3D(ShaderConstantID constantID, float x, float y, float z) => SetVector3D(constantID, new Vector3D(x, y, z));
    public void SetVector3D(string constantName, Vector3D value) => SetVector3D(ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector3D), value);
    public void SetVector3D(ShaderConstantID constantID, Vector3D value)
    {
      if (!value.Equals(_vector3DConstants[constantID]))
      {
        _vector3DConstants[constantID] = value;
        if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Vector3D, out var constant))
          OnCurrentVector3DConstantChanged(constant, value);
      }
    }
    public Vector3D GetVector3D(string constantName) => GetVector3D(ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector3D));
    public Vector3D GetVector3D(ShaderConstantID constantID) => _vector3DConstants[constantID];

    public void SetVector4D(string constantName, float x, float y, float z, float w) => SetVector4D(constantName, new Vector4D(x, y, z, w));
    public void SetVector4D(ShaderConstantID constantID, float x, float y, float z, float w) => SetVector4D(constantID, new Vector4D(x, y, z, w));
    public void SetVector4D(string constantName, Vector4D value) => SetVector4D(ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector4D), value);
    public void SetVector4D(ShaderConstantID constantID, Vector4D value)
    {
      if (!value.Equals(_vector4DConstants[constantID]))
      {
        _vector4DConstants[constantID] = value;
        if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Vector4D, out var constant))
          OnCurrentVector4DConstantChanged(constant, value);
      }
    }
    public Vector4D GetVector4D(string constantName) => GetVector4D(ShaderConstantID.Lookup(constantName, ShaderConstantType.Vector4D));
    public Vector4D GetVector4D(ShaderConstantID constantID) => _vector4DConstants[constantID];

    /// <summary>
    /// Alpha defaults to 1, so SetColor(id, 1, 0, 0) stores opaque red.
    /// </summary>
    public void SetColor(string constantName, float r, float g, float b, float a = 1) => SetColor(constantName, new Color(r, g, b, a));
    public void SetColor(ShaderConstantID constantID, float r, float g, float b, float a = 1) => SetColor(constantID, new Color(r, g, b, a));
    public void SetColor(string constantName, Color value) => SetColor(ShaderConstantID.Lookup(constantName, ShaderConstantType.Color), value);
    public void SetColor(ShaderConstantID constantID, Color value)
    {
      if (!value.Equals(_colorConstants[constantID]))
      {
        _colorConstants[constantID] = value;
        if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Color, out var constant))
          OnCurrentColorConstantChanged(constant, value);
      }
    }
    public Vector4D GetColor(string constantName) => (Vector4D)GetColor(ShaderConstantID.Lookup(constantName, ShaderConstantType.Color));
    /// <summary>
    /// Stored as Color but returned through an explicit conversion to Vector4D; the Color property
    /// casts it back.
    /// </summary>
    public Vector4D GetColor(ShaderConstantID constantID) => (Vector4D)_colorConstants[constantID];

    public unsafe void SetMatrix(string constantName, Matrix* value) => SetMatrix(ShaderConstantID.Lookup(constantName, ShaderConstantType.Matrix), value);
    /// <summary>
    /// Takes the matrix by address to avoid copying it on the call. The pointed-to value is copied
    /// into storage, and the same pointer is handed to the callback, so it has to stay valid for
    /// the whole call.
    /// </summary>
    public unsafe void SetMatrix(ShaderConstantID constantID, Matrix* value)
    {
      if (!value->Equals(_Vector4Dx4Constants[constantID]))
      {
        _Vector4Dx4Constants[constantID] = *value;
        if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Matrix, out var constant))
          OnCurrentMatrixConstantChanged(constant, value);
      }
    }
    /// <summary>
    /// These overloads pass the address of their own parameter, which lives for the duration of the
    /// call.
    /// </summary>
    public unsafe void SetMatrix(string constantName, Matrix value) => SetMatrix(constantName, &value);
    public unsafe void SetMatrix(ShaderConstantID constantID, Matrix value) => SetMatrix(constantID, &value);
    public Matrix GetMatrix(string constantName) => GetMatrix(ShaderConstantID.Lookup(constantName, ShaderConstantType.Matrix));
    /// <summary>
    /// An ID never written reads as default(Matrix), not Matrix.Identity; InitDefaultShader stores
    /// Identity for the built-in Transform.
    /// </summary>
    public Matrix GetMatrix(ShaderConstantID constantID) => _Vector4Dx4Constants[constantID];

    public void SetTexture(string constantName, Texture value) => SetTexture(ShaderConstantID.Lookup(constantName, ShaderConstantType.Texture), value);
    public void SetTexture(ShaderConstantID constantID, Texture value)
    {
      if (value != _textureConstants[constantID])
      {
        // In builds where Debug.Fail is active, binding the current RenderTarget as a texture is
        // reported, and the assignment still proceeds. A null value skips the check, so clearing a
        // slot never reports.
        if (value != null && value == RenderTarget)
          Debug.Fail("Setting texture that is already bound as the RenderTarget.");

        _textureConstants[constantID] = value;
        if (!_suppressConstantRefreshing && _nonNullShader.TryGetConstant(constantID, ShaderConstantType.Texture, out var constant))
          OnCurrentTextureConstantChanged(constant, value);
      }
    }
    public Texture GetTexture(string constantName) => GetTexture(ShaderConstantID.Lookup(constantName, ShaderConstantType.Texture));
    public Texture GetTexture(ShaderConstantID constantID) => _textureConstants[constantID];

    /// <summary>
    /// Applies a material in one of three ways. A different shader is installed with refreshing
    /// suppressed, its texture, color and constants are stored silently, and one refresh then sends
    /// all of the new shader's constants. With the same shader each value goes through the normal
    /// setters, which notify only what changed. A null material restores the default shader, no
    /// texture, white and alpha blending, leaving other stored constants as they are.
    /// </summary>
    public void SetToMaterial(IMaterial material)
    {
      if (material != null)
      {
        var shader = material.Shader;
        if (shader != Shader)
        {
          _suppressConstantRefreshing = true;
          Shader = material.Shader;
          Texture = material.Texture;
          Color = material.Color;

          // Refreshing is suppressed so that the new shader's constants are sent only once,
          // after all of the material's values are in place.
          if (material.ShaderConstants != null)
            SetConstants(material.ShaderConstants);
          // The flag is cleared before the refresh so later setter calls notify again;
          // RefreshShaderConstants does not check the flag itself.
          _suppressConstantRefreshing = false;
          RefreshShaderConstants();
        }
        else
        {
          Texture = material.Texture;
          Color = material.Color;
          if (material.ShaderConstants != null)
            SetConstants(material.ShaderConstants);
        }
        // Applied in both material cases, after the shader; it raises OnStateChanged only if it
        // differs.
        TargetBlendMode = material.TargetBlendMode;
      }
      else
      {
        Shader = null;
        Texture = null;
        Color = Color.White;
        TargetBlendMode = TargetBlendMode.AlphaBlend;
      }
    }

    /// <summary>
    /// Given a point in world coordinates, return the point in screen coordinates.
    /// </summary>
    public virtual Vector3D WorldPointToScreenPoint(Vector3D point)
    {
      // Applies Transform, then maps the result from the -1..1 range to pixels of the current
      // render size with Y flipped. For an 800x600 target, a transformed point at (0, 0) becomes
      // (400, 300) and (1, 1) becomes (800, 0). Z stays as the transform produced it.
      var p = Transform.TransformPoint(point, true);

      p.X = (p.X + 1) * (CurrentRenderSize.X / 2f);
      p.Y = (-p.Y + 1) * (CurrentRenderSize.Y / 2f);
      return p;
    }
    /// <summary>
    /// Given a point in screen coordinates, return the point in world coordinates.
    /// </summary>
    public virtual Vector3D ScreenPointToWorldPoint(Vector3D point)
    {
      // Inverse of the mapping above: for 800x600, pixel (400, 300) becomes (0, 0) and pixel (0,
      // 0) becomes (-1, 1), which the inverted Transform then takes back to world space; Z goes
      // into the inverse transform unchanged.
      point.X = (point.X / (CurrentRenderSize.X / 2f)) - 1;
      point.Y = -((point.Y / (CurrentRenderSize.Y / 2f)) - 1);
      var transform = Transform;
      transform = transform.Invert();
      return transform.TransformPoint(point, true);
    }

    /// <summary>
    /// Replaces rt only when it is null or its ActualSize differs from size, disposing the old
    /// target first, and returns true exactly when a new target was created. For rt of 400x300 and
    /// size 400x300 nothing happens and false is returned.
    /// </summary>
    public bool UpdateOrCreateRenderTarget(ref RenderTarget rt, IntVector2D size)
    {
      if (rt == null || rt.ActualSize != size)
      {
        rt?.Dispose();
        rt = CreateRenderTarget(size);
        return true;
      }
      return false;
    }
    public RenderTarget CreateFullViewportRenderTarget(float scale = 1)
    {
      // Scales the viewport size and clamps each axis to at least 1, so a scale of 0 or a tiny
      // viewport still yields a 1x1 target. For an 800x600 viewport and scale 0.5 the size is
      // 400x300.
      var size = (IntVector2D)((Vector2D)CurrentViewportSize * scale);
      size.X = Mathx.Max(size.X, 1);
      size.Y = Mathx.Max(size.Y, 1);
      return CreateRenderTarget(size);
    }
    public bool UpdateOrCreateFullViewportRenderTarget(ref RenderTarget rt, float scale = 1)
    {
      // Same size rule as CreateFullViewportRenderTarget, but an rt that already has that size is
      // kept.
      var size = (IntVector2D)((Vector2D)CurrentViewportSize * scale);
      size.X = Mathx.Max(size.X, 1);
      size.Y = Mathx.Max(size.Y, 1);
      return UpdateOrCreateRenderTarget(ref rt, size);
    }

    /// <summary>
    /// Returns the rectangle that should be viewable when drawing.
    /// </summary>
    public Rect GetCurrentViewRect()
    {
      // Converts the clipper, or the whole render target when there is none, from pixels to the
      // -1..1 range with Y up, then maps it back through the inverse Transform to world
      // coordinates.
      var actualRenderSize = (Vector2D)CurrentRenderSize;
      var clipper = (Rect)Clipper.GetValueOrDefault(new IntRect(IntVector2D.Zero, CurrentRenderSize));
      var factor = 2f / actualRenderSize;

      // For an 800x600 target and a clipper at (0, 0) sized 400x300, factor is (1/400, 1/300), so
      // location becomes (-1, -1) and size (1, 1). Pixel Y grows downward, so the location's Y
      // becomes the negated bottom edge, -(-1 + 1) = 0, giving x -1..0 and y 0..1: the upper-left
      // quarter.
      clipper.Location = factor * clipper.Location - Vector2D.One;
      clipper.Size = factor * clipper.Size;
      clipper.Location = new Vector2D(clipper.Location.X, -(clipper.Location.Y + clipper.Size.Y));

      var inverseTransform = Transform.Invert();
      return inverseTransform.TransformRect(clipper);
    }

    /// <summary>
    /// Copies the contents of the back buffer to the specified render target.
    /// </summary>
    public void CopyBackBufferTo(RenderTarget target, bool copyRgba = true, bool copyDepthStencil = true) => CopyBackBufferTo(target, new IntRect(IntVector2D.Zero, Window.Size), IntVector2D.Zero, copyRgba, copyDepthStencil);

    /// <summary>
    /// Sends the stored values of all constants of the current shader to the shader.
    /// </summary>
    protected unsafe void RefreshShaderConstants()
    {
      // Sends every constant the effective shader declares, in the shader's order, whether or not
      // it changed; constants never written send their type's default value. It ignores
      // _suppressConstantRefreshing, so callers decide when it runs.
      for (int count = _nonNullShader.Constants.Count, i = 0; i < count; i++)
      {
        var c = _nonNullShader.Constants[i];
        switch (c.Type)
        {
          case ShaderConstantType.Bool:
            OnCurrentBoolConstantChanged(c, _boolConstants[c.ID]);
            break;
          case ShaderConstantType.Int:
            OnCurrentIntConstantChanged(c, _intConstants[c.ID]);
            break;
          case ShaderConstantType.Float:
            OnCurrentFloatConstantChanged(c, _floatConstants[c.ID]);
            break;
          case ShaderConstantType.Vector2D:
            OnCurrentVector2DConstantChanged(c, _vector2DConstants[c.ID]);
            break;
          case ShaderConstantType.Vector3D:
            OnCurrentVector3DConstantChanged(c, _vector3DConstants[c.ID]);
            break;
          case ShaderConstantType.Vector4D:
            OnCurrentVector4DConstantChanged(c, _vector4DConstants[c.ID]);
            break;
          case ShaderConstantType.Color:
            OnCurrentColorConstantChanged(c, _colorConstants[c.ID]);
            break;
          case ShaderConstantType.Matrix:
            // Copied to a local so the callback can be given a pointer to it.
            var m = _Vector4Dx4Constants[c.ID];
            OnCurrentMatrixConstantChanged(c, &m);
            break;
          case ShaderConstantType.Texture:
            OnCurrentTextureConstantChanged(c, _textureConstants[c.ID]);
            break;
          default:
            // A constant of a type outside the handled nine stops the refresh, leaving later
            // constants unsent.
            throw new InvalidOperationException(string.Format("Unknown ShaderConstantType '{0}'.", c.Type));
        }
      }
    }


    public partial class DrawEnder : IDisposable
    {
      /// <summary>
      /// Disposing calls EndDraw on the manager this instance was built for; the manager creates
      /// one instance in its constructor.
      /// </summary>
      public DrawEnder(GraphicsManager gfx)
      {
        if (gfx == null)
          throw new ArgumentNullException("gfx");
        _gfx = gfx;
      }
      public void Dispose() => _gfx.EndDraw();
    }
    public partial class TransformPopper : IDisposable
    {
      /// <summary>
      /// The same popper instance serves every push, so each Dispose pops one level and disposing
      /// it twice pops twice.
      /// </summary>
      public TransformPopper(GraphicsManager gfx)
      {
        if (gfx == null)
          throw new ArgumentNullException("gfx");
        _gfx = gfx;
      }
      public void Dispose() => _gfx.PopTransform();
    }
    public partial class ClipperPopper : IDisposable
    {
      public ClipperPopper(GraphicsManager gfx)
      {
        if (gfx == null)
          throw new ArgumentNullException("gfx");
        _gfx = gfx;
      }
      public void Dispose() => _gfx.PopClipper();
    }
    public partial class ViewportPopper : IDisposable
    {
      public ViewportPopper(GraphicsManager gfx)
      {
        if (gfx == null)
          throw new ArgumentNullException("gfx");
        _gfx = gfx;
      }
      public void Dispose() => _gfx.PopViewport();
    }
    public partial class RenderTargetPopper : IDisposable
    {
      public RenderTargetPopper(GraphicsManager gfx)
      {
        if (gfx == null)
          throw new ArgumentNullException("gfx");
        _gfx = gfx;
      }
      public void Dispose() => _gfx.PopRenderTarget();
    }

    private partial class ConstantList<T>
    {
      /// <summary>
      /// Reading an ID past the end returns default(T) without growing the array, so reads of unset
      /// constants allocate nothing.
      /// </summary>
      public T this[ShaderConstantID id]
      {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        get
        {
          unchecked
          {
            if ((uint)id < _array.Length)
              return _array[(uint)id];
            return default;
          }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        set
        {
          // Writing past the end grows the array to twice the needed length: with the initial 100
          // slots, writing ID 150 calls EnlargeToFit(151), which allocates 302.
          if ((uint)id >= _array.Length)
            EnlargeToFit((uint)id + 1);
          _array[(uint)id] = value;
        }
      }

      /// <summary>
      /// Index of the last allocated slot, which grows with writes; slots past the highest written
      /// ID hold default(T).
      /// </summary>
      public int MaxIndex => _array.Length - 1;

      private void EnlargeToFit(uint neededSize)
      {
        // Doubling keeps a run of rising IDs from reallocating on every write; existing values are
        // copied to the same indices.
        neededSize *= 2;
        var newArray = new T[neededSize];
        _array.CopyTo(newArray, 0);
        _array = newArray;
      }

      public ConstantList()
      {
        // IDs 0 to 99 fit without any reallocation.
        _array = new T[100];
      }
    }

    public abstract class GfxDebugStats { }
  }
}
