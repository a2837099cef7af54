using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Collections = Halfling.Collections;
using Geometry = Halfling.Geometry;
using Halfling.Collections;

namespace Halfling.Graphics
{
    /// <summary>
    /// Represents a collection of shader constants.
    /// </summary>
    public partial class ShaderConstantCollection : DictionaryBase<Pair<ShaderConstantID, ShaderConstantType>, object>
    {
        /// <summary>
        /// Raised when a constant is added to the collection.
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
        /// Raised when a constant is removed from the collection.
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
        /// Raised when a constant's value is modified.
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
                MatrixConstants.ConstantModified += value;
                TextureConstants.ConstantModified += value;
                ColorConstants.ConstantModified += value;
                // Includes colors
            }
            remove
            {
                BoolConstants.ConstantModified -= value;
                IntConstants.ConstantModified -= value;
                FloatConstants.ConstantModified -= value;
                Vector2DConstants.ConstantModified -= value;
                Vector3DConstants.ConstantModified -= value;
                Vector4DConstants.ConstantModified -= value;
                MatrixConstants.ConstantModified -= value;
                TextureConstants.ConstantModified -= value;
                ColorConstants.ConstantModified -= value;
                // Includes colors
            }
        }

        /// <summary>
        /// Gets the number of keys currently stored.
        /// </summary>
        public override int Count
        {
            get { return BoolConstants.Count + IntConstants.Count + FloatConstants.Count + Vector2DConstants.Count + Vector3DConstants.Count + Vector4DConstants.Count + ColorConstants.Count + MatrixConstants.Count + TextureConstants.Count; }
        }

        /// <summary>
        /// Gets or sets the value associated with a particular key.
        /// </summary>
        /// <param name="id">The constant ID to get or set.</param>
        /// <param name="type">The constant type to get or set.</param>
        /// <returns>The value associated with a particular key.</returns>
        /// <exception cref="ArgumentNullException">Argument is null.</exception>
        /// <exception cref="ArgumentException">Argument is out of range, or the key was not found.</exception>
        public object this[ShaderConstantID id, ShaderConstantType type]
        {
            get
            {
                switch(type)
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
                    default: throw new ArgumentException(string.Format("Unknown ShaderConstantType '{0}'.", type), "type");
                }
            }
            set
            {
                switch (type)
                {
                    case ShaderConstantType.Bool: { BoolConstants[id] = (bool)value; break; }
                    case ShaderConstantType.Int: { IntConstants[id] = (int)value; break; }
                    case ShaderConstantType.Float: { FloatConstants[id] = (float)value; break; }
                    case ShaderConstantType.Vector2D: { Vector2DConstants[id] = (Geometry.Vector2D)value; break; }
                    case ShaderConstantType.Vector3D: { Vector3DConstants[id] = (Geometry.Vector3D)value; break; }
                    case ShaderConstantType.Vector4D: { Vector4DConstants[id] = (Geometry.Vector4D)value; break; }
                    case ShaderConstantType.Color: { ColorConstants[id] = (Color)value; break; }
                    case ShaderConstantType.Matrix: { MatrixConstants[id] = (Geometry.Matrix)value; break; }
                    case ShaderConstantType.Texture: { TextureConstants[id] = (Texture)value; break; }
                    default: throw new ArgumentException(string.Format("Unknown ShaderConstantType '{0}'.", type), "type");
                }
            }
        }

        /// <summary>
        /// Gets or sets the value associated with a particular key.
        /// </summary>
        /// <param name="key">The key to get or set.</param>
        /// <returns>The value associated with a particular key.</returns>
        /// <exception cref="ArgumentNullException">Argument is null.</exception>
        /// <exception cref="KeyNotFoundException">Key was not found.</exception>
        public override object this[Pair<ShaderConstantID, ShaderConstantType> key]
        {
            get { return this[key.First, key.Second]; }
            set { this[key.First, key.Second] = value; }
        }

        /// <summary>
        /// Initializes a new instance of the ShaderConstantCollection type.
        /// </summary>
        public ShaderConstantCollection()
        {
            BoolConstants = new ShaderConstantDictionary<bool>(ShaderConstantType.Bool);
            IntConstants = new ShaderConstantDictionary<int>(ShaderConstantType.Int);
            FloatConstants = new ShaderConstantDictionary<float>(ShaderConstantType.Float);
            Vector2DConstants = new ShaderConstantDictionary<Geometry.Vector2D>(ShaderConstantType.Vector2D);
            Vector3DConstants = new ShaderConstantDictionary<Geometry.Vector3D>(ShaderConstantType.Vector3D);
            Vector4DConstants = new ShaderConstantDictionary<Geometry.Vector4D>(ShaderConstantType.Vector4D);
            ColorConstants = new ShaderConstantDictionary<Color>(ShaderConstantType.Color);
            MatrixConstants = new ShaderConstantDictionary<Geometry.Matrix>(ShaderConstantType.Matrix);
            TextureConstants = new ShaderConstantDictionary<Texture>(ShaderConstantType.Texture);
        }

        /// <summary>
        /// Initializes a new instance of the ShaderConstantCollection type.
        /// </summary>
        /// <param name="dictionary">The dictionary to copy constants from.</param>
        /// <exception cref="ArgumentNullException">dictionary is null.</exception>
        public ShaderConstantCollection(IEnumerable<KeyValuePair<Pair<ShaderConstantID, ShaderConstantType>, object>> dictionary)
        {
            BoolConstants = new ShaderConstantDictionary<bool>(ShaderConstantType.Bool);
            IntConstants = new ShaderConstantDictionary<int>(ShaderConstantType.Int);
            FloatConstants = new ShaderConstantDictionary<float>(ShaderConstantType.Float);
            Vector2DConstants = new ShaderConstantDictionary<Geometry.Vector2D>(ShaderConstantType.Vector2D);
            Vector3DConstants = new ShaderConstantDictionary<Geometry.Vector3D>(ShaderConstantType.Vector3D);
            Vector4DConstants = new ShaderConstantDictionary<Geometry.Vector4D>(ShaderConstantType.Vector4D);
            ColorConstants = new ShaderConstantDictionary<Color>(ShaderConstantType.Color);
            MatrixConstants = new ShaderConstantDictionary<Geometry.Matrix>(ShaderConstantType.Matrix);
            TextureConstants = new ShaderConstantDictionary<Texture>(ShaderConstantType.Texture);

            if (dictionary == null)
            {
                throw new ArgumentNullException("dictionary");
            }

            AddRange(dictionary);
        }

        /// <summary>
        /// Adds a key value pair to the dictionary. This is the same as setting
        /// this[key] = value.
        /// </summary>
        /// <param name="id">The ID of the constant to add.</param>
        /// <param name="type">The constant type to you see.</param>
        /// <param name="value">The constant value.</param>
        /// <exception cref="ArgumentNullException">key is null.</exception>
        /// <exception cref="ArgumentException">There is already an element with the given key.</exception>
        public void Add(ShaderConstantID id, ShaderConstantType type, object value)
        {
            switch (type)
            {
                case ShaderConstantType.Bool: { BoolConstants.Add(id, (bool)value); break; }
                case ShaderConstantType.Int: { IntConstants.Add(id, (int)value); break; }
                case ShaderConstantType.Float: { FloatConstants.Add(id, (float)value); break; }
                case ShaderConstantType.Vector2D: { Vector2DConstants.Add(id, (Geometry.Vector2D)value); break; }
                case ShaderConstantType.Vector3D: { Vector3DConstants.Add(id, (Geometry.Vector3D)value); break; }
                case ShaderConstantType.Vector4D: { Vector4DConstants.Add(id, (Geometry.Vector4D)value); break; }
                case ShaderConstantType.Color: { ColorConstants.Add(id, (Color)value); break; }
                case ShaderConstantType.Matrix: { MatrixConstants.Add(id, (Geometry.Matrix)value); break; }
                case ShaderConstantType.Texture: { TextureConstants.Add(id, (Texture)value); break; }
                default: throw new ArgumentException(string.Format("Unknown ShaderConstantType '{0}'.", type), "type");
            }
        }

        /// <summary>
        /// Removes a key value pair from the dictionary.
        /// </summary>
        /// <param name="id">The ID of the constant to remove.</param>
        /// <param name="type">The constant type to you see.</param>
        /// <returns>True if the key was removed, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">key is null.</exception>
        public bool Remove(ShaderConstantID id, ShaderConstantType type)
        {
            switch (type)
            {
                case ShaderConstantType.Bool: { return BoolConstants.Remove(id); }
                case ShaderConstantType.Int: { return IntConstants.Remove(id); }
                case ShaderConstantType.Float: { return FloatConstants.Remove(id); }
                case ShaderConstantType.Vector2D: { return Vector2DConstants.Remove(id); }
                case ShaderConstantType.Vector3D: { return Vector3DConstants.Remove(id); }
                case ShaderConstantType.Vector4D: { return Vector4DConstants.Remove(id); }
                case ShaderConstantType.Color: { return ColorConstants.Remove(id); }
                case ShaderConstantType.Matrix: { return MatrixConstants.Remove(id); }
                case ShaderConstantType.Texture: { return TextureConstants.Remove(id); }
                default: throw new ArgumentException(string.Format("Unknown ShaderConstantType '{0}'.", type), "type");
            }
        }

        /// <summary>
        /// Removes a key value pair from the dictionary.
        /// </summary>
        /// <param name="key">The key to remove.</param>
        /// <returns>True if the key was removed, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">key is null.</exception>
        public override bool Remove(Pair<ShaderConstantID, ShaderConstantType> key)
        {
            return Remove(key.First, key.Second);
        }

        /// <summary>
        /// Clears the dictionary of key value pairs.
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

        /// <summary>
        /// Finds a value in the dictionary corresponding to the given key. Returns true
        /// if found, false otherwise.
        /// </summary>
        /// <param name="id">The constant ID to look for.</param>
        /// <param name="type">The constant type to look for.</param>
        /// <param name="value">The value associated with the given key, or default(TValue) if it wasn't found.</param>
        /// <returns>True if the key-value pair was found in the dictionary, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">key is null.</exception>
        public bool TryGetValue(ShaderConstantID id, ShaderConstantType type, out object value)
        {
            switch (type)
            {
                case ShaderConstantType.Bool: { bool temp; bool ret = BoolConstants.TryGetValue(id, out temp); value = temp; return ret; }
                case ShaderConstantType.Int: { int temp; bool ret = IntConstants.TryGetValue(id, out temp); value = temp; return ret; }
                case ShaderConstantType.Float: { float temp; bool ret = FloatConstants.TryGetValue(id, out temp); value = temp; return ret; }
                case ShaderConstantType.Vector2D: { Geometry.Vector2D temp; bool ret = Vector2DConstants.TryGetValue(id, out temp); value = temp; return ret; }
                case ShaderConstantType.Vector3D: { Geometry.Vector3D temp; bool ret = Vector3DConstants.TryGetValue(id, out temp); value = temp; return ret; }
                case ShaderConstantType.Vector4D: { Geometry.Vector4D temp; bool ret = Vector4DConstants.TryGetValue(id, out temp); value = temp; return ret; }
                case ShaderConstantType.Color: { Color temp; bool ret = ColorConstants.TryGetValue(id, out temp); value = temp; return ret; }
                case ShaderConstantType.Matrix: { Geometry.Matrix temp; bool ret = MatrixConstants.TryGetValue(id, out temp); value = temp; return ret; }
                case ShaderConstantType.Texture: { Texture temp; bool ret = TextureConstants.TryGetValue(id, out temp); value = temp; return ret; }
                default: throw new ArgumentException(string.Format("Unknown ShaderConstantType '{0}'.", type), "type");
            }
        }

        /// <summary>
        /// Finds a value in the dictionary corresponding to the given key. Returns true
        /// if found, false otherwise.
        /// </summary>
        /// <param name="key">The key to lookup.</param>
        /// <param name="value">The value associated with the given key, or default(TValue) if it wasn't found.</param>
        /// <returns>True if the key-value pair was found in the dictionary, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">key is null.</exception>
        public override bool TryGetValue(Pair<ShaderConstantID, ShaderConstantType> key, out object value)
        {
            return TryGetValue(key.First, key.Second, out value);
        }

        /// <summary>
        /// Determines whether the dictionary contains the specified key.
        /// </summary>
        /// <param name="id">The constant ID to look for.</param>
        /// <param name="type">The constant type to look for.</param>
        /// <returns>True if the key was found, false otherwise.</returns>
        /// <exception cref="ArgumentNullException">key is null.</exception>
        public bool ContainsKey(ShaderConstantID id, ShaderConstantType type)
        {
            return ContainsKey(new Pair<ShaderConstantID, ShaderConstantType>(id, type));
        }

        /// <summary>
        /// Determines whether the collection contains the specified constant.
        /// </summary>
        /// <param name="id">The ID of the constant to check.</param>
        /// <param name="type">The type of the constant to check.</param>
        /// <param name="value">The value of the constant to check.</param>
        /// <returns>True if the constant was found, false otherwise.</returns>
        public bool Contains(ShaderConstantID id, ShaderConstantType type, object value)
        {
            return Contains(new KeyValuePair<Pair<ShaderConstantID, ShaderConstantType>, object>(new Pair<ShaderConstantID, ShaderConstantType>(id, type), value));
        }

        /// <summary>
        /// A strongly typed enumerator.
        /// </summary>
        /// <returns>A strongly typed enumerator.</returns>
        public override IEnumerator<KeyValuePair<Pair<ShaderConstantID, ShaderConstantType>, object>> GetEnumerator()
        {
            foreach (var kvp in BoolConstants.FastEnumerable)
            {
                yield return new KeyValuePair<Pair<ShaderConstantID,ShaderConstantType>, object>(new Pair<ShaderConstantID,ShaderConstantType>(kvp.Key, ShaderConstantType.Bool), kvp.Value);
            }
            foreach (var kvp in IntConstants.FastEnumerable)
            {
                yield return new KeyValuePair<Pair<ShaderConstantID,ShaderConstantType>, object>(new Pair<ShaderConstantID,ShaderConstantType>(kvp.Key, ShaderConstantType.Int), kvp.Value);
            }
            foreach (var kvp in FloatConstants.FastEnumerable)
            {
                yield return new KeyValuePair<Pair<ShaderConstantID,ShaderConstantType>, object>(new Pair<ShaderConstantID,ShaderConstantType>(kvp.Key, ShaderConstantType.Float), kvp.Value);
            }
            foreach (var kvp in Vector2DConstants.FastEnumerable)
            {
                yield return new KeyValuePair<Pair<ShaderConstantID,ShaderConstantType>, object>(new Pair<ShaderConstantID,ShaderConstantType>(kvp.Key, ShaderConstantType.Vector2D), kvp.Value);
            }
            foreach (var kvp in Vector3DConstants.FastEnumerable)
            {
                yield return new KeyValuePair<Pair<ShaderConstantID,ShaderConstantType>, object>(new Pair<ShaderConstantID,ShaderConstantType>(kvp.Key, ShaderConstantType.Vector3D), kvp.Value);
            }
            foreach (var kvp in Vector4DConstants.FastEnumerable)
            {
                yield return new KeyValuePair<Pair<ShaderConstantID,ShaderConstantType>, object>(new Pair<ShaderConstantID,ShaderConstantType>(kvp.Key, ShaderConstantType.Vector4D), kvp.Value);
            }
            foreach (var kvp in ColorConstants.FastEnumerable)
            {
                yield return new KeyValuePair<Pair<ShaderConstantID,ShaderConstantType>, object>(new Pair<ShaderConstantID,ShaderConstantType>(kvp.Key, ShaderConstantType.Color), kvp.Value);
            }
            foreach (var kvp in MatrixConstants.FastEnumerable)
            {
                yield return new KeyValuePair<Pair<ShaderConstantID,ShaderConstantType>, object>(new Pair<ShaderConstantID,ShaderConstantType>(kvp.Key, ShaderConstantType.Matrix), kvp.Value);
            }
            foreach (var kvp in TextureConstants.FastEnumerable)
            {
                yield return new KeyValuePair<Pair<ShaderConstantID,ShaderConstantType>, object>(new Pair<ShaderConstantID,ShaderConstantType>(kvp.Key, ShaderConstantType.Texture), kvp.Value);
            }
        }

        /// <summary>
        /// Provides a fast dictionary enumeration interface.
        /// </summary>
        public partial class ShaderConstantDictionary<T> : DictionaryBase<ShaderConstantID, T>
        {
            public partial struct FastEnumerableProxy : IEnumerable<KeyValuePair<ShaderConstantID, T>>
            {
                public FastEnumerableProxy(ShaderConstantDictionary<T> scd)
                {
                    _scd = scd;
                }

                public Dictionary<ShaderConstantID, T>.Enumerator GetEnumerator()
                {
                    return _scd._dict.GetEnumerator();
                }

                IEnumerator<KeyValuePair<ShaderConstantID, T>> IEnumerable<KeyValuePair<ShaderConstantID, T>>.GetEnumerator()
                {
                    return _scd._dict.GetEnumerator();
                }

                IEnumerator IEnumerable.GetEnumerator()
                {
                    return _scd._dict.GetEnumerator();
                }
            }

            public event EventHandler<ShaderConstantEventArgs> ConstantAdded;
            public event EventHandler<ShaderConstantEventArgs> ConstantRemoved;
            public event EventHandler<ShaderConstantEventArgs> ConstantModified;

            /// <summary>
            /// Gets the number of keys currently stored.
            /// </summary>
            public override int Count
            {
                get { return this._dict.Count; }
            }

            /// <summary>
            /// Gets or sets the value associated with a particular key.
            /// </summary>
            /// <param name="key">The key to get or set.</param>
            /// <returns>The value associated with a particular key.</returns>
            /// <exception cref="ArgumentNullException">key is null.</exception>
            /// <exception cref="KeyNotFoundException">key was not found.</exception>
            public override T this[ShaderConstantID id]
            {
                get { return _dict[id]; }
                set
                {
                    bool exists = this._dict.ContainsKey(id);
                    if (exists == true)
                    {
                        this._dict[id] = value;
                        ConstantModified?.Invoke(this, new ShaderConstantEventArgs(id, _type));
                    }
                    else
                    {
                        this._dict.Add(id, value);
                        // A bit of a hack but if _dict.Add did fail then we wouldn't be here.
                        ConstantAdded?.Invoke(this, new ShaderConstantEventArgs(id, _type));
                    }
                }
            }

            /// <summary>
            /// Gets a IEnumerable which allows strongly typed fast enumeration.
            /// </summary>
            public FastEnumerableProxy FastEnumerable
            {
                get
                {
                    return new FastEnumerableProxy(this);
                }
            }

            /// <summary>
            /// Initializes a new instance of the ShaderConstantDictionary type.
            /// </summary>
            public ShaderConstantDictionary(ShaderConstantType type)
            {
                this._type = type;
                this._dict = new Dictionary<ShaderConstantID, T>(ShaderConstantID.EqualityComparer);
            }

            /// <summary>
            /// Removes a key value pair from the dictionary.
            /// </summary>
            /// <param name="key">The key to remove.</param>
            /// <returns>True if the key was removed, false otherwise.</returns>
            /// <exception cref="ArgumentNullException">key is null.</exception>
            public override bool Remove(ShaderConstantID id)
            {
                if (this._dict.Remove(id) == true)
                {
                    ConstantRemoved?.Invoke(this, new ShaderConstantEventArgs(id, _type));
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Clears the dictionary of key value pairs.
            /// </summary>
            public override void Clear()
            {
                // ugly but works compared to recreating the dictionary
                foreach (ShaderConstantID key in new List<ShaderConstantID>(_dict.Keys))
                {
                    Remove(key);
                }
            }

            /// <summary>
            /// Finds a value in the dictionary corresponding to the given key. Returns true
            /// if found, false otherwise.
            /// </summary>
            /// <param name="id">The associated ID.</param>
            /// <param name="value">The value associated with the given key, or default(TValue) if it wasn't found.</param>
            /// <returns>True if the key-value pair was found in the dictionary, false otherwise.</returns>
            /// <exception cref="ArgumentNullException">key is null.</exception>
            public override bool TryGetValue(ShaderConstantID id, out T value)
            {
                return this._dict.TryGetValue(id, out value);
            }

            /// <summary>
            /// A strongly typed enumerator.
            /// </summary>
            /// <returns>A strongly typed enumerator.</returns>
            public override IEnumerator<KeyValuePair<ShaderConstantID, T>> GetEnumerator()
            {
                return _dict.GetEnumerator();
            }
        }
    }
}
