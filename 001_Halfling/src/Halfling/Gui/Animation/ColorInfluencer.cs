/*
 * Builds time-driven influencers that feed weighted target values for a widget's color scale, a
 * GuiSprite's vertex color, the view offset and the rotation into an IAnimatorPropertyValues
 * collector, together with the property objects that read and write those values. A TweenFrom or
 * TweenTo factory records a start and end time from a clock and wraps them in a weight closure.
 * Each AddPropertyValues call runs that closure and, while it yields a weight, adds one value per
 * channel enabled in the mask. The static AnimProps constructor creates shared delegating
 * properties for RenderSettings fields, while the GuiSpriteVertex classes are property keys bound
 * to one sprite.
 */
using System;

using Halfling.Gui.Components.Animation;
using Halfling.Graphics;
using Halfling.Timing;

namespace Halfling.Gui.Animation
{
  /// <summary>
  /// Influencer to animate a RenderSettings' color scale.
  /// </summary>
  public partial class ColorInfluencer
  {
    /// <summary>
    /// The weight function is checked for null here so AddPropertyValues can call it without a
    /// guard; the color, mask and rendering flag are stored as given.
    /// </summary>
    public ColorInfluencer(Color color, InfluencerWeightFunc weightFunc, bool forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All)
    {
      if (weightFunc == null) { throw new ArgumentNullException("weightFunc"); }
      Color = color;
      _weightFunc = weightFunc;
      Mask = mask;
      ForceWidgetRendering = forceWidgetRendering;
    }

    /// <summary>
    /// Returns true while the weight function still yields a weight and false once it yields null.
    /// Only the channels enabled in Mask receive the target color component, each with the same
    /// weight.
    /// </summary>
    public bool AddPropertyValues(IAnimatorPropertyValues values)
    {
      // The weight is computed once per call, so every channel added below uses the same value
      // even though the clock may move on.
      var weight = _weightFunc();
      if (weight.HasValue)
      {
        // Each bit test is independent, so a mask of only A adds just the alpha value and leaves
        // the other channels to other influencers.
        if ((Mask & ColorChannelMask.R) != 0) { values.AddValue(AnimProps.Red, Color.R, weight.Value); }
        if ((Mask & ColorChannelMask.G) != 0) { values.AddValue(AnimProps.Green, Color.G, weight.Value); }
        if ((Mask & ColorChannelMask.B) != 0) { values.AddValue(AnimProps.Blue, Color.B, weight.Value); }
        if ((Mask & ColorChannelMask.A) != 0) { values.AddValue(AnimProps.Alpha, Color.A, weight.Value); }

        return true;
      }
      return false;
    }

    /// <summary>
    /// Weight starts at 1 and falls toward 0, so the target color has full influence at the start
    /// and fades out. The start time is taken when this method runs, not on first use, so a delay
    /// before the first AddPropertyValues call shortens the visible tween.
    /// </summary>
    public static ColorInfluencer TweenFrom(
      Color color, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All, Clock clock = null)
    {
      // With no clock given, App.Clock is used, and the lambda captures whichever clock was
      // chosen, so later reads use the same one.
      if (clock == null) { clock = App.Clock; }
      Time startTime = clock.Time;
      Time endTime = startTime + duration;
      return new ColorInfluencer(
        color,
        () =>
        {
          Time ctime = clock.Time;
          // At or past the end time the weight is null and AddPropertyValues returns false. A zero
          // duration makes endTime equal startTime, so even the first call yields null.
          if (ctime >= endTime) { return null; }
          // The inverse lerp gives progress t from 0 at start to 1 at end, and easing receives 1
          // and 0 as its bounds. Without easing, swapping the lerp bounds gives the same falling
          // shape: for a 2-second tween started at time 10, time 10.5 gives (10.5-12)/(10-12) =
          // 0.75.
          if (easing != null) { return easing((float)1, 0f, Mathx.InverseLerp((float)startTime, (float)endTime, (float)ctime)); }
          else { return Mathx.InverseLerp((float)endTime, (float)startTime, (float)ctime); }
        },
        forceWidgetRendering,
        mask);
    }

    /// <summary>
    /// Mirrors TweenFrom with the weight rising from 0 toward 1, so the target color gains
    /// influence over the duration.
    /// </summary>
    public static ColorInfluencer TweenTo(
      Color color, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All, Clock clock = null)
    {
      if (clock == null) { clock = App.Clock; }
      Time startTime = clock.Time;
      Time endTime = startTime + duration;
      return new ColorInfluencer(
        color,
        () =>
        {
          Time ctime = clock.Time;
          if (ctime >= endTime) { return null; }
          // For a 2-second tween started at time 10, time 10.5 gives t = (10.5-10)/(12-10) = 0.25,
          // used directly without easing or passed to easing with bounds 0 and 1.
          if (easing != null) { return easing((float)0, 1f, Mathx.InverseLerp((float)startTime, (float)endTime, (float)ctime)); }
          else { return Mathx.InverseLerp((float)startTime, (float)endTime, (float)ctime); }
        },
        forceWidgetRendering,
        mask);
    }
  }

  /// <summary>
  /// Influencer to animate a GuiSprite's vertex color.
  /// </summary>
  public partial class GuiSpriteVertexColorInfluencer
  {
    /// <summary>
    /// Both the sprite and the weight function are rejected when null. The four channel property
    /// objects are built once here, so AddPropertyValues reuses the same keys on every call.
    /// </summary>
    public GuiSpriteVertexColorInfluencer(Components.Graphics.GuiSprite guiSprite,
      Color color, InfluencerWeightFunc weightFunc, bool forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All)
    {
      if (guiSprite == null) { throw new ArgumentNullException("guiSprite"); }
      if (weightFunc == null) { throw new ArgumentNullException("weightFunc"); }
      Color = color;
      _weightFunc = weightFunc;
      Mask = mask;
      ForceWidgetRendering = forceWidgetRendering;
      // These property objects compare equal to any other instance of the same class for the same
      // sprite, so several influencers on one sprite address the same channel.
      _redProp = new AnimProps.GuiSpriteVertexRed(guiSprite);
      _greenProp = new AnimProps.GuiSpriteVertexGreen(guiSprite);
      _blueProp = new AnimProps.GuiSpriteVertexBlue(guiSprite);
      _alphaProp = new AnimProps.GuiSpriteVertexAlpha(guiSprite);
    }

    /// <summary>
    /// Works like ColorInfluencer.AddPropertyValues, except that values go to the sprite's vertex
    /// color through the per-sprite property objects.
    /// </summary>
    public bool AddPropertyValues(IAnimatorPropertyValues values)
    {
      var weight = _weightFunc();
      if (weight.HasValue)
      {
        if ((Mask & ColorChannelMask.R) != 0) { values.AddValue(_redProp, Color.R, weight.Value); }
        if ((Mask & ColorChannelMask.G) != 0) { values.AddValue(_greenProp, Color.G, weight.Value); }
        if ((Mask & ColorChannelMask.B) != 0) { values.AddValue(_blueProp, Color.B, weight.Value); }
        if ((Mask & ColorChannelMask.A) != 0) { values.AddValue(_alphaProp, Color.A, weight.Value); }

        return true;
      }
      return false;
    }

    /// <summary>
    /// The sprite is only passed on to the constructor; the weight closure is the same falling
    /// 1-to-0 curve as ColorInfluencer.TweenFrom.
    /// </summary>
    public static GuiSpriteVertexColorInfluencer TweenFrom(
      Components.Graphics.GuiSprite guiSprite, Color color, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All, Clock clock = null)
    {
      if (clock == null) { clock = App.Clock; }
      Time startTime = clock.Time;
      Time endTime = startTime + duration;
      InfluencerWeightFunc value = () =>
      {
        Time ctime = clock.Time;
        if (ctime >= endTime) { return null; }
        if (easing != null) { return easing((float)1, 0f, Mathx.InverseLerp((float)startTime, (float)endTime, (float)ctime)); }
        else { return Mathx.InverseLerp((float)endTime, (float)startTime, (float)ctime); }
      };
      return new GuiSpriteVertexColorInfluencer(guiSprite, color, value, forceWidgetRendering, mask);
    }

    /// <summary>
    /// The rising 0-to-1 counterpart of the sprite TweenFrom, with the same end-of-time null
    /// result.
    /// </summary>
    public static GuiSpriteVertexColorInfluencer TweenTo(
      Components.Graphics.GuiSprite guiSprite, Color color, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, ColorChannelMask mask = ColorChannelMask.All, Clock clock = null)
    {
      if (clock == null) { clock = App.Clock; }
      Time startTime = clock.Time;
      Time endTime = startTime + duration;
      InfluencerWeightFunc value = () =>
      {
        Time ctime = clock.Time;
        if (ctime >= endTime) { return null; }
        if (easing != null) { return easing((float)0, 1f, Mathx.InverseLerp((float)startTime, (float)endTime, (float)ctime)); }
        else { return Mathx.InverseLerp((float)startTime, (float)endTime, (float)ctime); }
      };
      return new GuiSpriteVertexColorInfluencer(guiSprite, color, value, forceWidgetRendering, mask);
    }
  }

  /// <summary>
  /// Influencer to animate a RenderSettings' view offset.
  /// </summary>
  public partial class OffsetInfluencer
  {
    /// <summary>
    /// The weight function must not be null; Offset is the target location offset that is blended
    /// in by weight.
    /// </summary>
    public OffsetInfluencer(Geometry.Vector2D offset, InfluencerWeightFunc weightFunc, bool forceWidgetRendering = false, DimensionMask mask = DimensionMask.All)
    {
      if (weightFunc == null) { throw new ArgumentNullException("weightFunc"); }
      Offset = offset;
      _weightFunc = weightFunc;
      Mask = mask;
      ForceWidgetRendering = forceWidgetRendering;
    }

    /// <summary>
    /// Adds the X and Y components separately according to the dimension mask, and returns false
    /// once the weight function yields null.
    /// </summary>
    public bool AddPropertyValues(IAnimatorPropertyValues values)
    {
      var weight = _weightFunc();
      if (weight.HasValue)
      {
        if ((Mask & DimensionMask.X) != 0) { values.AddValue(AnimProps.XOffset, Offset.X, weight.Value); }
        if ((Mask & DimensionMask.Y) != 0) { values.AddValue(AnimProps.YOffset, Offset.Y, weight.Value); }

        return true;
      }
      return false;
    }

    /// <summary>
    /// Weight falls from 1 to 0, so the given offset influences the widget fully at the start and
    /// then fades out.
    /// </summary>
    public static OffsetInfluencer TweenFrom(
      Geometry.Vector2D offset, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, DimensionMask mask = DimensionMask.All, Clock clock = null)
    {
      if (clock == null) { clock = App.Clock; }
      Time startTime = clock.Time;
      Time endTime = startTime + duration;
      return new OffsetInfluencer(
        offset,
        () =>
        {
          Time ctime = clock.Time;
          if (ctime >= endTime) { return null; }
          if (easing != null) { return easing((float)1, 0f, Mathx.InverseLerp((float)startTime, (float)endTime, (float)ctime)); }
          else { return Mathx.InverseLerp((float)endTime, (float)startTime, (float)ctime); }
        },
        forceWidgetRendering,
        mask);
    }

    /// <summary>
    /// Weight rises from 0 to 1 over the duration, moving the widget's influence toward the given
    /// offset.
    /// </summary>
    public static OffsetInfluencer TweenTo(
      Geometry.Vector2D offset, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, DimensionMask mask = DimensionMask.All, Clock clock = null)
    {
      if (clock == null) { clock = App.Clock; }
      Time startTime = clock.Time;
      Time endTime = startTime + duration;
      return new OffsetInfluencer(
        offset,
        () =>
        {
          Time ctime = clock.Time;
          if (ctime >= endTime) { return null; }
          if (easing != null) { return easing((float)0, 1f, Mathx.InverseLerp((float)startTime, (float)endTime, (float)ctime)); }
          else { return Mathx.InverseLerp((float)startTime, (float)endTime, (float)ctime); }
        },
        forceWidgetRendering,
        mask);
    }
  }

  /// <summary>
  /// Container for animation properties.
  /// </summary>
  public static partial class AnimProps
  {
    /// <summary>
    /// Generic animation property builder class.
    /// </summary>
    public partial class DelegatingPropertyType
    {
      /// <summary>
      /// Both callbacks are checked for null here, so GetCurrentValue and SetValue pass calls
      /// straight through to them.
      /// </summary>
      public DelegatingPropertyType(GetCurrentValueCallback getCurrentValue, SetValueCallback setValue)
      {
        if (getCurrentValue == null) { throw new ArgumentNullException("getCurrentValue"); }
        if (setValue == null) { throw new ArgumentNullException("setValue"); }
        _getCurrentValue = getCurrentValue;
        _setValue = setValue;
      }

      public float GetCurrentValue(Widget widget)
      {
        return _getCurrentValue(widget);
      }

      public void SetValue(Widget widget, float val)
      {
        _setValue(widget, val);
      }

      public delegate float GetCurrentValueCallback(Widget widget);

      public delegate void SetValueCallback(Widget widget, float val);
    }

    public partial class GuiSpriteVertexRed
    {
      /// <summary>
      /// The base hash comes from the class name so that the four channel classes give different
      /// hashes for the same sprite. String hashes can vary between process runs, so the value is
      /// only meaningful within one run.
      /// </summary>
      static GuiSpriteVertexRed()
      {
        BASE_HASH = "GuiSpriteVertexRed".GetHashCode();
      }

      public GuiSpriteVertexRed(Components.Graphics.GuiSprite guiSprite)
      {
        if (guiSprite == null) { throw new ArgumentNullException("guiSprite"); }
        _guiSprite = guiSprite;
      }

      /// <summary>
      /// Equality is by sprite reference and exact class, so a red and a green property for the
      /// same sprite are never equal.
      /// </summary>
      public override bool Equals(object obj)
      {
        return obj is GuiSpriteVertexRed gsvr && (object)gsvr._guiSprite == (object)_guiSprite;
      }

      /// <summary>
      /// Combines the per-class base with the sprite's hash, matching Equals, which depends only on
      /// the sprite and the class.
      /// </summary>
      public override int GetHashCode()
      {
        return BASE_HASH ^ _guiSprite.GetHashCode();
      }

      /// <summary>
      /// The widget argument is ignored; the value always comes from the sprite captured in the
      /// constructor.
      /// </summary>
      public float GetCurrentValue(Widget widget)
      {
        return _guiSprite.VertexColor.R;
      }

      /// <summary>
      /// Reads the whole vertex color, changes only red and writes it back, so the other channels
      /// keep their current values.
      /// </summary>
      public void SetValue(Widget widget, float val)
      {
        Color vcc = _guiSprite.VertexColor;
        vcc.R = val;
        _guiSprite.VertexColor = vcc;
      }
    }

    public partial class GuiSpriteVertexGreen
    {
      static GuiSpriteVertexGreen()
      {
        BASE_HASH = "GuiSpriteVertexGreen".GetHashCode();
      }

      public GuiSpriteVertexGreen(Components.Graphics.GuiSprite guiSprite)
      {
        if (guiSprite == null) { throw new ArgumentNullException("guiSprite"); }
        _guiSprite = guiSprite;
      }

      public override bool Equals(object obj)
      {
        return obj is GuiSpriteVertexGreen gsvr && (object)gsvr._guiSprite == (object)_guiSprite;
      }

      public override int GetHashCode()
      {
        return BASE_HASH ^ _guiSprite.GetHashCode();
      }

      public float GetCurrentValue(Widget widget)
      {
        return _guiSprite.VertexColor.G;
      }

      public void SetValue(Widget widget, float val)
      {
        Color vcc = _guiSprite.VertexColor;
        vcc.G = val;
        _guiSprite.VertexColor = vcc;
      }
    }

    public partial class GuiSpriteVertexBlue
    {
      static GuiSpriteVertexBlue()
      {
        BASE_HASH = "GuiSpriteVertexBlue".GetHashCode();
      }

      public GuiSpriteVertexBlue(Components.Graphics.GuiSprite guiSprite)
      {
        if (guiSprite == null) { throw new ArgumentNullException("guiSprite"); }
        _guiSprite = guiSprite;
      }

      public override bool Equals(object obj)
      {
        return obj is GuiSpriteVertexBlue gsvr && (object)gsvr._guiSprite == (object)_guiSprite;
      }

      public override int GetHashCode()
      {
        return BASE_HASH ^ _guiSprite.GetHashCode();
      }

      public float GetCurrentValue(Widget widget)
      {
        return _guiSprite.VertexColor.B;
      }

      public void SetValue(Widget widget, float val)
      {
        Color vcc = _guiSprite.VertexColor;
        vcc.B = val;
        _guiSprite.VertexColor = vcc;
      }
    }

    public partial class GuiSpriteVertexAlpha
    {
      static GuiSpriteVertexAlpha()
      {
        BASE_HASH = "GuiSpriteVertexAlpha".GetHashCode();
      }

      public GuiSpriteVertexAlpha(Components.Graphics.GuiSprite guiSprite)
      {
        if (guiSprite == null) { throw new ArgumentNullException("guiSprite"); }
        _guiSprite = guiSprite;
      }

      public override bool Equals(object obj)
      {
        return obj is GuiSpriteVertexAlpha gsvr && (object)gsvr._guiSprite == (object)_guiSprite;
      }

      public override int GetHashCode()
      {
        return BASE_HASH ^ _guiSprite.GetHashCode();
      }

      public float GetCurrentValue(Widget widget)
      {
        return _guiSprite.VertexColor.A;
      }

      public void SetValue(Widget widget, float val)
      {
        Color vcc = _guiSprite.VertexColor;
        vcc.A = val;
        _guiSprite.VertexColor = vcc;
      }
    }

    /// <summary>
    /// Builds the shared widget properties once. Each setter reads the whole RenderSettings field,
    /// replaces one component and assigns it back, so the other component or channel is kept.
    /// </summary>
    static AnimProps()
    {
      XOffset = new DelegatingPropertyType(
        w => w.RenderSettings.LocationOffset.X,
        (w, val) =>
        {
          Geometry.Vector2D lo = w.RenderSettings.LocationOffset;
          lo.X = val;
          w.RenderSettings.LocationOffset = lo;
        });

      YOffset = new DelegatingPropertyType(
        w => w.RenderSettings.LocationOffset.Y,
        (w, val) =>
        {
          Geometry.Vector2D lo = w.RenderSettings.LocationOffset;
          lo.Y = val;
          w.RenderSettings.LocationOffset = lo;
        });

      XScale = new DelegatingPropertyType(
        w => w.RenderSettings.ScaleFactor.X,
        (w, val) =>
        {
          Geometry.Vector2D lo = w.RenderSettings.ScaleFactor;
          lo.X = val;
          w.RenderSettings.ScaleFactor = lo;
        });

      YScale = new DelegatingPropertyType(
        w => w.RenderSettings.ScaleFactor.Y,
        (w, val) =>
        {
          Geometry.Vector2D lo = w.RenderSettings.ScaleFactor;
          lo.Y = val;
          w.RenderSettings.ScaleFactor = lo;
        });

      // The rotation is read as a float and cast back to Angle on write, so it is animated as a
      // single scalar.
      Rotation = new DelegatingPropertyType(
        w => (float)w.RenderSettings.Rotation,
        (w, val) =>
        {
          w.RenderSettings.Rotation = (Geometry.Angle)val;
        });

      // The four color properties act on RenderSettings.ColorScale, which ColorInfluencer animates
      // through AnimProps.Red, Green, Blue and Alpha.
      Red = new DelegatingPropertyType(
        w => w.RenderSettings.ColorScale.R,
        (w, val) =>
        {
          Color cs = w.RenderSettings.ColorScale;
          cs.R = val;
          w.RenderSettings.ColorScale = cs;
        });

      Green = new DelegatingPropertyType(
        w => w.RenderSettings.ColorScale.G,
        (w, val) =>
        {
          Color cs = w.RenderSettings.ColorScale;
          cs.G = val;
          w.RenderSettings.ColorScale = cs;
        });

      Blue = new DelegatingPropertyType(
        w => w.RenderSettings.ColorScale.B,
        (w, val) =>
        {
          Color cs = w.RenderSettings.ColorScale;
          cs.B = val;
          w.RenderSettings.ColorScale = cs;
        });

      Alpha = new DelegatingPropertyType(
        w => w.RenderSettings.ColorScale.A,
        (w, val) =>
        {
          Color cs = w.RenderSettings.ColorScale;
          cs.A = val;
          w.RenderSettings.ColorScale = cs;
        });
    }
  }

  /// <summary>
  /// Influencer to animate a RenderSettings' rotation.
  /// </summary>
  public partial class RotationInfluencer
  {
    /// <summary>
    /// The weight function must not be null; there is no mask because rotation has only one
    /// component.
    /// </summary>
    public RotationInfluencer(Geometry.Angle rotation, InfluencerWeightFunc weightFunc, bool forceWidgetRendering = false)
    {
      if (weightFunc == null) { throw new ArgumentNullException("weightFunc"); }
      Rotation = rotation;
      _weightFunc = weightFunc;
      ForceWidgetRendering = forceWidgetRendering;
    }

    /// <summary>
    /// Adds the rotation as a float with the current weight, or returns false once the weight
    /// function yields null.
    /// </summary>
    public bool AddPropertyValues(IAnimatorPropertyValues values)
    {
      var weight = _weightFunc();
      if (weight.HasValue)
      {
        values.AddValue(AnimProps.Rotation, (float)Rotation, weight.Value);

        return true;
      }
      return false;
    }

    /// <summary>
    /// Same falling 1-to-0 weight curve as the other TweenFrom methods, applied to the single
    /// rotation value.
    /// </summary>
    public static RotationInfluencer TweenFrom(
      Geometry.Angle rotation, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, Clock clock = null)
    {
      if (clock == null) { clock = App.Clock; }
      Time startTime = clock.Time;
      Time endTime = startTime + duration;
      return new RotationInfluencer(
        rotation,
        () =>
        {
          Time ctime = clock.Time;
          if (ctime >= endTime) { return null; }
          if (easing != null) { return easing((float)1, 0f, Mathx.InverseLerp((float)startTime, (float)endTime, (float)ctime)); }
          else { return Mathx.InverseLerp((float)endTime, (float)startTime, (float)ctime); }
        },
        forceWidgetRendering);
    }
    /// <summary>
    /// Same rising 0-to-1 weight curve as the other TweenTo methods; the start time is captured
    /// when this method is called.
    /// </summary>
    public static RotationInfluencer TweenTo(
      Geometry.Angle rotation, Time duration, EasingFunc easing = null, bool forceWidgetRendering = false, Clock clock = null)
    {
      if (clock == null) { clock = App.Clock; }
      Time startTime = clock.Time;
      Time endTime = startTime + duration;
      return new RotationInfluencer(
        rotation,
        () =>
        {
          Time ctime = clock.Time;
          if (ctime >= endTime) { return null; }
          if (easing != null) { return easing((float)0, 1f, Mathx.InverseLerp((float)startTime, (float)endTime, (float)ctime)); }
          else { return Mathx.InverseLerp((float)startTime, (float)endTime, (float)ctime); }
        },
        forceWidgetRendering);
    }
  }
}
