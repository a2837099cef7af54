using System;
using System.Collections.Generic;

using Halfling.Collections;
using Halfling.Geometry;

namespace Halfling.Graphics
{
    /// <summary>
    /// Represents a managed collection of shader constants.
    /// </summary>
    public partial class ShaderConstantCollection : DictionaryBase<(ShaderConstantID, ShaderConstantType), object>
    {
        #region Events

        /// <summary>
        /// Represents the method that will handle event notifications concerning the addition of constants
        /// </summary>
        public event EventHandler<ShaderConstantEventArgs> ConstantAdded
        {
            add
            {
                BoolConstants.ConstantAdded += value;
                IntConstants.ConstantAdded += value;
                FloatConstants.ConstantAdded += value;
                Vector2DConstants.ConstantAdded += value;
                Vector3DConstants.ConstantAdded += value;
                Vector4DConstants.ConstantAdded += value;
                ColorConstants.ConstantAdded += value;
                MatrixConstants.ConstantAdded += value;
                TextureConstants.ConstantAdded += value;
            }
            remove
            {
                BoolConstants.ConstantAdded -= value;
                IntConstants.ConstantAdded -= value;
                FloatConstants.ConstantAdded -= value;
                Vector2DConstants.ConstantAdded -= value;
                Vector3DConstants.ConstantAdded -= value;
                Vector4DConstants.ConstantAdded -= value;
                ColorConstants.ConstantAdded -= value;
                MatrixConstants.ConstantAdded -= value;
                TextureConstants.ConstantAdded -= value;
            }
        }

        /// <summary>
        /// Represents the method that will handle event notifications concerning the removal of constants
        /// </summary>
        public event EventHandler<ShaderConstantEventArgs> ConstantRemoved
        {
            add
            {
                BoolConstants.ConstantRemoved += value;
                IntConstants.ConstantRemoved += value;
                FloatConstants.ConstantRemoved += value;
                Vector2DConstants.ConstantRemoved += value;
                Vector3DConstants.ConstantRemoved += value;
                Vector4DConstants.ConstantRemoved += value;
                ColorConstants.ConstantRemoved += value;
                MatrixConstants.ConstantRemoved += value;
                TextureConstants.ConstantRemoved += value;
            }
            remove
            {
                BoolConstants.ConstantRemoved -= value;
                IntConstants.ConstantRemoved -= value;
                FloatConstants.ConstantRemoved -= value;
                Vector2DConstants.ConstantRemoved -= value;
                Vector3DConstants.ConstantRemoved -= value;
                Vector4DConstants.ConstantRemoved -= value;
                ColorConstants.ConstantRemoved -= value;
                MatrixConstants.ConstantRemoved -= value;
                TextureConstants.ConstantRemoved -= value;
            }
        }

        /// <summary>
        /// Represents the method that will handle event notifications concerning the modification of constants
        /// </summary>
        public event EventHandler<ShaderConstantEventArgs> ConstantModified
        {
            add
            {
                BoolConstants.ConstantModified += value;
                IntConstants.ConstantModified += value;
                FloatConstants.ConstantModified += value;
                Vector2DConstants.ConstantModified += value;
                Vector3DConstants.ConstantModified += value;
                Vector4DConstants.ConstantModified += value;
                ColorConstants.ConstantModified += value;
                MatrixConstants.ConstantModified += value;
                TextureConstants.ConstantModified += value;
            }
            remove
            {
                BoolConstants.ConstantModified -= value;
                IntConstants.ConstantModified -= value;
                FloatConstants.ConstantModified -= value;
                Vector2DConstants.ConstantModified -= value;
                Vector3DConstants.ConstantModified -= value;
                Vector4DConstants.ConstantModified -= value;
                ColorConstants.ConstantModified -= value;
                MatrixConstants.ConstantModified -= value;
                TextureConstants.ConstantModified -= value;
            }
        }

        #endregion
        #region Seperated shader constant containers

        /// <summary>
        /// Represents a strongly-typed collection of shader constants.
        /// </summary>
        public partial class ShaderConstantDictionary<T> : DictionaryBase<ShaderConstantID, T>
        {
            /// <summary>
            /// Represents an enumerable proxy of a specific type of a <see cref="ShaderConstantDictionary{T}"/> instance.
            /// </summary>
            public partial struct FastEnumerableProxy : System.Collections.IEnumerable,
                System.Collections.Generic.IEnumerable<KeyValuePair<ShaderConstantID, T>>
            {
                #region Constructor(s)

                /// <summary>
                /// Constructs a new <see cref="FastEnumerableProxy"/> instance.
                /// </summary>
                public FastEnumerableProxy(ShaderConstantDictionary<T> scd)
                {
                    _scd = scd;
                }

                #endregion
                #region Enumerator retrieval methods

                /// <summary>
                /// Obtains an enumerator object for the current <see cref="FastEnumerableProxy"/>.
                /// </summary>
                public Dictionary<ShaderConstantID, T>.Enumerator GetEnumerator()
                {
                    return _scd._dict.GetEnumerator();
                }
                System.Collections.Generic.IEnumerator<KeyValuePair<ShaderConstantID, T>>
                    System.Collections.Generic.IEnumerable<KeyValuePair<ShaderConstantID, T>>.GetEnumerator()
                {
                    return _scd._dict.GetEnumerator();
                }
                System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
                {
                    return _scd._dict.GetEnumerator();
                }

                #endregion
            }

            #region Events

            /// <summary>
            /// Represents the method that will handle event notifications concerning the addition of constants
            /// </summary>
            public event EventHandler<ShaderConstantEventArgs> ConstantAdded;

            /// <summary>
            /// Represents the method that will handle event notifications concerning the removal of constants
            /// </summary>
            public event EventHandler<ShaderConstantEventArgs> ConstantRemoved;

            /// <summary>
            /// Represents the method that will handle event notifications concerning the modification of constants
            /// </summary>
            public event EventHandler<ShaderConstantEventArgs> ConstantModified;

            #endregion
            #region Properties

            /// <summary>
            /// Gets the number of constants in the collection
            /// </summary>
            public override int Count
            {
                get { return _dict.Count; }
            }
            /// <summary>
            /// Gets or sets the value associated with the specified constant.
            /// </summary>
            /// <param name="id">The ID of the constant whose value to get or set.</param>
            public override T this[ShaderConstantID id]
            {
                get
                {
                    return _dict[id];
                }
                set
                {
                    if (_dict.ContainsKey(id))
                    {
                        _dict[id] = value;
                        if (ConstantModified != null) ConstantModified(this,
                            new ShaderConstantEventArgs(id, _type));
                    }
                    else
                    {
                        _dict.Add(id, value);
                        if (ConstantAdded != null) ConstantAdded(this,
                            new ShaderConstantEventArgs(id, _type));
                    }
                }
            }
            /// <summary>
            /// Provides an optimized way of iterating over the items of this <see cref="ShaderConstantDictionary{T}"/>.
            /// </summary>
            public FastEnumerableProxy FastEnumerable
            {
                get { return new FastEnumerableProxy(this); }
            }

            #endregion
            #region Constructor(s)

            /// <summary>
            /// Constructs a new <see cref="ShaderConstantDictionary{T}"/> instance.
            /// </summary>
            public ShaderConstantDictionary(ShaderConstantType type)
            {
                _type = type;
                _dict = new Dictionary<ShaderConstantID, T>(ShaderConstantID.EqualityComparer);
            }

            #endregion
            #region Methods

            /// <summary>
            /// Attempts to remove the value for a given constant.
            /// </summary>
            /// <param name="id">The ID of the constant whose value to remove.</param>
            /// <returns>
            /// True if the value is successfully removed.
            /// False if the value could not be found for the specified constant.
            /// </returns>
            public override bool Remove(ShaderConstantID id)
            {
                if (_dict.Remove(id))
                {
                    if (ConstantRemoved != null) ConstantRemoved(this,
                        new ShaderConstantEventArgs(id, _type));
                    return true;
                }
                else return false;
            }
            /// <summary>
            /// Removes all constants from this collection.
            /// </summary>
            public override void Clear()
            {
                foreach (var name in new List<ShaderConstantID>(_dict.Keys)) Remove(name);
            }
            /// <summary>
            /// Attempts to obtain the value for a given constant.
            /// </summary>
            /// <param name="id">The ID of the constant whose value to obtain.</param>
            /// <param name="value">An outvar to a variable to store the value, if found.
            /// If not found, this value will be the default-value of type T.</param>
            public override bool TryGetValue(ShaderConstantID id, out T value)
            {
                return _dict.TryGetValue(id, out value);
            }
            /// <summary>
            /// Returns an enumerator that iterates through the items of this <see cref="ShaderConstantDictionary{T}"/>.
            /// </summary>
            public override System.Collections.Generic.IEnumerator<
                System.Collections.Generic.KeyValuePair<ShaderConstantID, T>> GetEnumerator()
            {
                return _dict.GetEnumerator();
            }

            #endregion
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets the number of constants in the collection.
        /// </summary>
        public override int Count
        {
            get
            {
                return
                    BoolConstants.Count +
                    IntConstants.Count +
                    FloatConstants.Count +
                    Vector2DConstants.Count +
                    Vector3DConstants.Count +
                    Vector4DConstants.Count +
                    ColorConstants.Count +
                    MatrixConstants.Count +
                    TextureConstants.Count;
            }
        }
        /// <summary>
        /// Gets or sets the value associated with the specified constant.
        /// </summary>
        /// <param name="id">The ID of the constant whose value to get or set.</param>
        /// <param name="type">The type of the constant whose value to get or set.</param>
        public object this[ShaderConstantID id, ShaderConstantType type]
        {
            get
            {
                switch (type)
                {
                    case ShaderConstantType.Bool: return BoolConstants[id];
                    case ShaderConstantType.Int: return IntConstants[id];
                    case ShaderConstantType.Float: return FloatConstants[id];
                    case ShaderConstantType.Vector2D: return Vector2DConstants[id];
                    case ShaderConstantType.Vector3D: return Vector3DConstants[id];
                    case ShaderConstantType.Vector4D: return Vector4DConstants[id];
                    case ShaderConstantType.Color: return ColorConstants[id];
                    case ShaderConstantType.Matrix: return MatrixConstants[id];
                    case ShaderConstantType.Texture: return TextureConstants[id];
                    default: throw new ArgumentException(string.Format(
                        "Unknown ShaderConstantType '{0}'.", type), nameof(type));
                }
            }
            set
            {
                switch (type)
                {
                    case ShaderConstantType.Bool: BoolConstants[id] = (bool)value; break;
                    case ShaderConstantType.Int: IntConstants[id] = (int)value; break;
                    case ShaderConstantType.Float: FloatConstants[id] = (float)value; break;
                    case ShaderConstantType.Vector2D: Vector2DConstants[id] = (Vector2D)value; break;
                    case ShaderConstantType.Vector3D: Vector3DConstants[id] = (Vector3D)value; break;
                    case ShaderConstantType.Vector4D: Vector4DConstants[id] = (Vector4D)value; break;
                    case ShaderConstantType.Color: ColorConstants[id] = (Color)value; break;
                    case ShaderConstantType.Matrix: MatrixConstants[id] = (Matrix)value; break;
                    case ShaderConstantType.Texture: TextureConstants[id] = (Texture)value; break;
                    default: throw new ArgumentException(string.Format(
                        "Unknown ShaderConstantType '{0}'.", type), nameof(type));
                }
            }
        }
        public override object this[(ShaderConstantID, ShaderConstantType) key]
        {
            get => this[key.Item1, key.Item2];
            set => this[key.Item1, key.Item2] = value;
        }

        #endregion
        #region Constructor(s)

        /// <summary>
        /// Constructs a new <see cref="ShaderConstantCollection"/> instance.
        /// </summary>
        public ShaderConstantCollection()
        {
            BoolConstants = new ShaderConstantDictionary<bool>(ShaderConstantType.Bool);
            IntConstants = new ShaderConstantDictionary<int>(ShaderConstantType.Int);
            FloatConstants = new ShaderConstantDictionary<float>(ShaderConstantType.Float);
            Vector2DConstants = new ShaderConstantDictionary<Vector2D>(ShaderConstantType.Vector2D);
            Vector3DConstants = new ShaderConstantDictionary<Vector3D>(ShaderConstantType.Vector3D);
            Vector4DConstants = new ShaderConstantDictionary<Vector4D>(ShaderConstantType.Vector4D);
            ColorConstants = new ShaderConstantDictionary<Color>(ShaderConstantType.Color);
            MatrixConstants = new ShaderConstantDictionary<Matrix>(ShaderConstantType.Matrix);
            TextureConstants = new ShaderConstantDictionary<Texture>(ShaderConstantType.Texture);
        }
        /// <summary>
        /// Constructs a new <see cref="ShaderConstantCollection"/> instance using
        /// a given dictionary as the source of its initial constant data.
        /// </summary>
        /// <param name="dictionary">The dictionary containing constant data that should
        /// initialize the newly-created <see cref="ShaderConstantCollection"/> instance.</param>
        public ShaderConstantCollection(
            IEnumerable<KeyValuePair<(ShaderConstantID, ShaderConstantType), object>> dictionary)
        {
            BoolConstants = new ShaderConstantDictionary<bool>(ShaderConstantType.Bool);
            IntConstants = new ShaderConstantDictionary<int>(ShaderConstantType.Int);
            FloatConstants = new ShaderConstantDictionary<float>(ShaderConstantType.Float);
            Vector2DConstants = new ShaderConstantDictionary<Vector2D>(ShaderConstantType.Vector2D);
            Vector3DConstants = new ShaderConstantDictionary<Vector3D>(ShaderConstantType.Vector3D);
            Vector4DConstants = new ShaderConstantDictionary<Vector4D>(ShaderConstantType.Vector4D);
            ColorConstants = new ShaderConstantDictionary<Color>(ShaderConstantType.Color);
            MatrixConstants = new ShaderConstantDictionary<Matrix>(ShaderConstantType.Matrix);
            TextureConstants = new ShaderConstantDictionary<Texture>(ShaderConstantType.Texture);
            if (dictionary == null) throw new ArgumentNullException(nameof(dictionary));
            AddRange(dictionary);
        }

        #endregion
        #region Methods (+/-)

        /// <summary>
        /// Adds a new constant to this collection.
        /// </summary>
        /// <param name="id">The ID of the constant being added.</param>
        /// <param name="type">The type of the constant being added.</param>
        /// <param name="value">The value to be associated with the constant.</param>
        public void Add(ShaderConstantID id, ShaderConstantType type, object value)
        {
            switch(type)
            {
                case ShaderConstantType.Bool: BoolConstants.Add(id, (bool)value); break;
                case ShaderConstantType.Int: IntConstants.Add(id, (int)value); break;
                case ShaderConstantType.Float: FloatConstants.Add(id, (float)value); break;
                case ShaderConstantType.Vector2D: Vector2DConstants.Add(id, (Vector2D)value); break;
                case ShaderConstantType.Vector3D: Vector3DConstants.Add(id, (Vector3D)value); break;
                case ShaderConstantType.Vector4D: Vector4DConstants.Add(id, (Vector4D)value); break;
                case ShaderConstantType.Color: ColorConstants.Add(id, (Color)value); break;
                case ShaderConstantType.Matrix: MatrixConstants.Add(id, (Matrix)value); break;
                case ShaderConstantType.Texture: TextureConstants.Add(id, (Texture)value); break;
                default: throw new ArgumentException(string.Format(
                    "Unknown ShaderConstantType '{0}'.", type), nameof(type));
            }
        }
        /// <summary>
        /// Attempts to remove a constant from this collection.
        /// </summary>
        /// <param name="id">The ID of the constant being removed.</param>
        /// <param name="type">The type of the constant being removed.</param>
        public bool Remove(ShaderConstantID id, ShaderConstantType type)
        {
            switch(type)
            {
                case ShaderConstantType.Bool: return BoolConstants.Remove(id);
                case ShaderConstantType.Int: return IntConstants.Remove(id);
                case ShaderConstantType.Float: return FloatConstants.Remove(id);
                case ShaderConstantType.Vector2D: return Vector2DConstants.Remove(id);
                case ShaderConstantType.Vector3D: return Vector3DConstants.Remove(id);
                case ShaderConstantType.Vector4D: return Vector4DConstants.Remove(id);
                case ShaderConstantType.Color: return ColorConstants.Remove(id);
                case ShaderConstantType.Matrix: return MatrixConstants.Remove(id);
                case ShaderConstantType.Texture: return TextureConstants.Remove(id);
                default: throw new ArgumentException(string.Format(
                    "Unknown ShaderConstantType '{0}'.", type), nameof(type));
            }
        }
        public override bool Remove((ShaderConstantID, ShaderConstantType) key)
        {
            return Remove(key.Item1, key.Item2);
        }
        /// <summary>
        /// Removes all constants from this collection.
        /// </summary>
        public override void Clear()
        {
            BoolConstants.Clear();
            IntConstants.Clear();
            FloatConstants.Clear();
            Vector2DConstants.Clear();
            Vector3DConstants.Clear();
            Vector4DConstants.Clear();
            ColorConstants.Clear();
            MatrixConstants.Clear();
            TextureConstants.Clear();
        }

        #endregion
        #region Methods (acquirement/search)

        /// <summary>
        /// Attempts to obtain the value for a given constant.
        /// </summary>
        /// <param name="id">The ID of the constant whose value to obtain.</param>
        /// <param name="type">The type of the constant whose value to obtain.</param>
        /// <param name="value">An outvar to a variable to store the value, if found.
        /// If not found, this value will be the default-value of the constant's type.</param>
        /// <returns>
        /// True if the value is successfully obtained.
        /// False if the value could not be found for the specified constant.
        /// </returns>
        public bool TryGetValue(ShaderConstantID id, ShaderConstantType type, out object value)
        {
            switch (type)
            {
                case ShaderConstantType.Bool:
                    bool b;
                    bool result1 = BoolConstants.TryGetValue(id, out b);
                    value = b; return result1;
                case ShaderConstantType.Int:
                    int i;
                    bool result2 = IntConstants.TryGetValue(id, out i);
                    value = i; return result2;
                case ShaderConstantType.Float:
                    float f;
                    bool result3 = FloatConstants.TryGetValue(id, out f);
                    value = f; return result3;
                case ShaderConstantType.Vector2D:
                    Vector2D vec2;
                    bool result4 = Vector2DConstants.TryGetValue(id, out vec2);
                    value = vec2; return result4;
                case ShaderConstantType.Vector3D:
                    Vector3D vec3;
                    bool result5 = Vector3DConstants.TryGetValue(id, out vec3);
                    value = vec3; return result5;
                case ShaderConstantType.Vector4D:
                    Vector4D vec4;
                    bool result6 = Vector4DConstants.TryGetValue(id, out vec4);
                    value = vec4; return result6;
                case ShaderConstantType.Color:
                    Color color;
                    bool result7 = ColorConstants.TryGetValue(id, out color);
                    value = color; return result7;
                case ShaderConstantType.Matrix:
                    Matrix matrix;
                    bool result8 = MatrixConstants.TryGetValue(id, out matrix);
                    value = matrix; return result8;
                case ShaderConstantType.Texture:
                    Texture texture;
                    bool result9 = TextureConstants.TryGetValue(id, out texture);
                    value = texture; return result9;
                default: throw new ArgumentException(string.Format(
                    "Unknown ShaderConstantType '{0}'.", type), nameof(type));
            }
        }
        public override bool TryGetValue((ShaderConstantID, ShaderConstantType) key, out object value)
        {
            return TryGetValue(key.Item1, key.Item2, out value);
        }
        /// <summary>
        /// Determines whether the current <see cref="ShaderConstantCollection"/> contains
        /// a specific constant.
        /// </summary>
        /// <param name="id">The ID of the constant to locate in the <see cref="ShaderConstantCollection"/>.</param>
        /// <param name="type">The type of the constant.</param>
        /// <returns>
        /// True if the <see cref="ShaderConstantCollection"/> contains a constant
        /// that matches the supplied ID and type. Otherwise, false.
        /// </returns>
        public bool ContainsKey(ShaderConstantID id, ShaderConstantType type)
        {
            return ContainsKey((id, type));
        }
        /// <summary>
        /// Determines whether the current <see cref="ShaderConstantCollection"/> contains
        /// a specific constant and its associated value.
        /// </summary>
        /// <param name="id">The ID of the constant to locate in the <see cref="ShaderConstantCollection"/>.</param>
        /// <param name="type">The type of the constant.</param>
        /// <param name="value">The value associated with the specified constant to locate in the <see cref="ShaderConstantCollection"/>.</param>
        /// <returns>
        /// True if the <see cref="ShaderConstantCollection"/> contains a constant and
        /// value that match the supplied constant and value. Otherwise, false.
        /// </returns>
        public bool Contains(ShaderConstantID id, ShaderConstantType type, object value)
        {
            return Contains(new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>((id, type), value));
        }

        #endregion
        #region Methods (enumerator retrieval)

        /// <summary>
        /// Returns an enumerator that iterates through the items of this <see cref="ShaderConstantCollection"/>.
        /// </summary>
        public override System.Collections.Generic.IEnumerator<System.Collections.Generic.KeyValuePair<
            (ShaderConstantID, ShaderConstantType), object>> GetEnumerator()
        {
            foreach (var kvp in BoolConstants.FastEnumerable)
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>(
                    (kvp.Key, ShaderConstantType.Bool), kvp.Value);
            foreach (var kvp in IntConstants.FastEnumerable)
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>(
                    (kvp.Key, ShaderConstantType.Int), kvp.Value);
            foreach (var kvp in FloatConstants.FastEnumerable)
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>(
                    (kvp.Key, ShaderConstantType.Float), kvp.Value);
            foreach (var kvp in Vector2DConstants.FastEnumerable)
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>(
                    (kvp.Key, ShaderConstantType.Vector2D), kvp.Value);
            foreach (var kvp in Vector3DConstants.FastEnumerable)
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>(
                    (kvp.Key, ShaderConstantType.Vector3D), kvp.Value);
            foreach (var kvp in Vector4DConstants.FastEnumerable)
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>(
                    (kvp.Key, ShaderConstantType.Vector4D), kvp.Value);
            foreach (var kvp in ColorConstants.FastEnumerable)
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>(
                    (kvp.Key, ShaderConstantType.Color), kvp.Value);
            foreach (var kvp in MatrixConstants.FastEnumerable)
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>(
                    (kvp.Key, ShaderConstantType.Matrix), kvp.Value);
            foreach (var kvp in TextureConstants.FastEnumerable)
                yield return new KeyValuePair<(ShaderConstantID, ShaderConstantType), object>(
                    (kvp.Key, ShaderConstantType.Texture), kvp.Value);
        }

        #endregion
    }
}
