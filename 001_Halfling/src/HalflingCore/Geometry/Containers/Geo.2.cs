using System;
using System.Runtime.CompilerServices;

using Halfling.Serialization;

namespace Halfling.Geometry.Containers
{
    /// <summary>
    /// Represents an object and its position within a geometric container.
    /// </summary>
    /// <typeparam name="TObj">The object type to be represented.</typeparam>
    /// <typeparam name="TPos">The object position type to be represented.</typeparam>
    [ReflectiveSerialization(
        Explicit = true,
        InvokeDefaultConstructor = false)]
    public partial struct Geo<TObj, TPos> where TPos : IShape
    {
        /// <summary>
        /// Gets or sets the object's layer (between 0 and 31, inclusive).
        /// </summary>
        [Serialize(Optional = true)]
        public int Layer
        {
            get => this._layer;
            set
            {
                if (value < 0 || value > 31)
                    throw new ArgumentOutOfRangeException(
                        nameof(value),
                        "The specified layer must be between 0 and 31, inclusive.");
                this._layer = value;
            }
        }

        /// <summary>
        /// Initializes a new <see cref="Geo{TObj,TPos}"/>.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="pos">The object's position.</param>
        /// <param name="layer">
        /// The object's layer
        /// (<paramref name="layer"/> must be in the exclusive range of 0 and <c>32</c>).
        /// </param>
        public Geo(TObj obj, TPos pos, int layer = 0) : this()
        {
            if (layer < 0 || layer > 31)
                throw new ArgumentOutOfRangeException(
                    nameof(layer),
                    "The specified layer must be between 0 and 31, inclusive.");

            this.Object = obj;
            this.Position = pos;
            this._layer = layer;
        }


        /// <summary>
        /// Deconstructs this instance.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="pos">The object's position.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deconstruct(out TObj obj, out TPos pos)
        {
            obj = this.Object;
            pos = this.Position;
        }

        /// <summary>
        /// Deconstructs this instance.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="pos">The object's position.</param>
        /// <param name="layer">The object's layer.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Deconstruct(out TObj obj, out TPos pos, out int layer)
        {
            obj = this.Object;
            pos = this.Position;
            layer = this.Layer;
        }


        /// <summary>
        /// Determines whether the specified Object is equal to this Geo.
        /// </summary>
        /// <param name="obj">The Object to compare with the current Object.</param>
        /// <returns><c>true</c> if the specified Object is equal to this Geo; otherwise, <c>false</c>.</returns>
        public override bool Equals(object obj) => obj is Geo<TObj, TPos> g ? this.Equals(g) : false;

        /// <summary>
        /// Determines whether the specified Geo is equal to this Geo.
        /// </summary>
        /// <param name="obj">The Geo to compare with the current Geo.</param>
        /// <returns><c>true</c> if the specified Geo is equal to this Geo; otherwise, <c>false</c>.</returns>
        public bool Equals(Geo<TObj, TPos> obj) =>
            this.Object.Equals(obj.Object) && this.Position.Equals(obj.Position) && this._layer == obj._layer;

        /// <summary>
        /// Serves as a hash function for a Geo.
        /// </summary>
        /// <returns>A hash code for this instance that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 17;
                hash = hash * 23 + this.Object.GetHashCode();
                hash = hash * 23 + this.Position.GetHashCode();
                hash = hash * 23 + this._layer.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Converts this object into its equivalent string representation.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString() => $"{{Object={this.Object}, Position={this.Position}}}";


        /// <summary>
        /// Checks if this geo matches a layer mask.
        /// </summary>
        /// <param name="layerMask">The layer mask to check.</param>
        /// <returns><c>true</c> if this geo matches the layer mask; otherwise, <c>false</c>.</returns>
        public bool MatchesLayerMask(uint layerMask) => (1L << this._layer & layerMask) != 0L;
    }
}
