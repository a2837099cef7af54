using System;
using System.Runtime.CompilerServices;

namespace Halfling.Geometry.Containers
{
    /// <summary>
    /// An efficient container which stores an object along with its position via a <see cref="IShape"/>.
    /// </summary>
    /// <typeparam name="TObj">The type of the object.</typeparam>
    /// <typeparam name="TPos">The type of the position shape.</typeparam>
    [Serialization.ReflectiveSerialization(Explicit = true, InvokeDefaultConstructor = false)]
    public partial struct Geo<TObj, TPos> where TPos : IShape
    {
        /// <summary>
        /// Gets an integer between 0 and 31, inclusive, which indicates what layer the geo resides in.
        /// Layers must be between the range 0 and 31 in order for the layer bitmask
        /// to store them respectively in a 32-bit integer value.
        /// </summary>
        [Serialization.Serialize(Optional = true)]
        public int Layer
        {
            get => _layer;
            set
            {
                if (value < 0 || value > 31)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "The specified layer must be between 0 and 31, inclusive.");
                }
                else
                {
                    _layer = value;
                }
            }
        }

        /// <summary>
        /// Constructs a geo container which stores a positioned deterministic shape.
        /// </summary>
        /// <param name="obj">The object to store.</param>
        /// <param name="pos">The deterministic shape which indicates the position of the <paramref name="obj"/>.</param>
        /// <param name="layer">An integer between 0 and 31, inclusive, indicating what layer the geo resides in.</param>
        /// <exception cref="ArgumentOutOfRangeException">Occurs when the <paramref name="layer"/> parameter is less than zero or greater than 31.</exception>
        public Geo(TObj obj, TPos pos, int layer = 0)
        {
            this = default(Geo<TObj, TPos>);
            if (layer < 0 || layer > 31)
            {
                throw new ArgumentOutOfRangeException(nameof(layer), "The specified layer must be between 0 and 31, inclusive.");
            }
            Object = obj;
            Position = pos;
            _layer = layer;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deconstruct(out TObj obj, out TPos pos)
        {
            obj = Object;
            pos = Position;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deconstruct(out TObj obj, out TPos pos, out int layer)
        {
            obj = Object;
            pos = Position;
            layer = Layer;
        }

        #region Equality/ToString

        public override bool Equals(object obj)
        {
            if (obj is Geo<TObj, TPos> geo) 
                return Equals(geo);
            return false;
        }

        public bool Equals(Geo<TObj, TPos> obj) => Object.Equals(obj.Object) && 
            Position.Equals(obj.Position) && _layer == obj._layer;

        public override int GetHashCode()
        {
            int hash = 17;
            hash = (hash * 23) + Object.GetHashCode();
            hash = (hash * 23) + Position.GetHashCode();
            hash = (hash * 23) + _layer.GetHashCode();
            return hash;
        }

        public override string ToString() => $"{{Object={Object}, Position={Position}}}";

        #endregion

        /// <summary>
        /// Determines whether this Geo belongs to specific layers encoded by the given
        /// <paramref name="layerMask"/>.
        /// </summary>
        /// <param name="layerMask">The layer mask to match against.</param>
        /// <returns>True if this Geo's layer is included in the bitmask, false otherwise.</returns>
        public bool MatchesLayerMask(uint layerMask) => (1 << _layer & layerMask) != 0;

    }
}
