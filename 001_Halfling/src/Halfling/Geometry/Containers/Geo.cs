using System;
using Halfling.Serialization;

namespace Halfling.Geometry.Containers {
  /// <summary>
  /// A container for pairing an arbitrary object with a position
  /// and a layer.
  /// </summary>
  /// <typeparam name="TObj">The type of object to store</typeparam>
  /// <typeparam name="TPos">The type of position to store alongside</typeparam>
  [ReflectiveSerializable(Explicit = true)]
  public struct Geo<TObj, TPos> : IEquatable<Geo<TObj, TPos>> where TPos : IShape {
    [Serial]
    public TObj Object { get; set; }
    [Serial]
    public TPos Position { get; set; }
    private int _layer;
    /// <summary>
    /// Gets or sets the layer this geo is on. A layer
    /// must be between 0 and 31, inclusive.
    /// </summary>
    [Serial]
    public int Layer {
      get => _layer;
      set {
        if (value < 0 || value > 31) {
          throw new ArgumentOutOfRangeException("value", "The specified layer must be between 0 and 31, inclusive.");
        }
        _layer = value;
      }
    }
    /// <summary>
    /// Initializes a new instance of the <see cref="Geo{TObj, TPos}"/> struct.
    /// </summary>
    /// <param name="obj">Object to store.</param>
    /// <param name="pos">Position to store.</param>
    /// <param name="layer">Layer of the Geo. Defaults to 0.</param>
    public Geo(TObj obj, TPos pos, int layer = 0) : this() {
      if (layer < 0 || layer > 31) {
        throw new ArgumentOutOfRangeException("layer", "The specified layer must be between 0 and 31, inclusive.");
      }
      Object = obj;
      Position = pos;
      _layer = layer;
    }

    public override bool Equals(object obj) => obj is Geo<TObj, TPos> && Equals((Geo<TObj, TPos>) obj);

    public bool Equals(Geo<TObj, TPos> obj) => Object.Equals(obj.Object) && Position.Equals(obj.Position) && _layer == obj._layer;

    public override int GetHashCode() {
      var hash = 17;
      hash = hash * 23 + Object.GetHashCode();
      hash = hash * 23 + Position.GetHashCode();
      hash = hash * 23 + _layer.GetHashCode();
      return hash;
    }

    public bool MatchesLayerMask(uint layerMask) => ((1 << _layer) & layerMask) != 0;

    public static bool operator ==(Geo<TObj, TPos> bspObj1, Geo<TObj, TPos> bspObj2) => bspObj1.Equals(bspObj2);

    public static bool operator !=(Geo<TObj, TPos> bspObj1, Geo<TObj, TPos> bspObj2) => !bspObj1.Equals(bspObj2);
  }
}
