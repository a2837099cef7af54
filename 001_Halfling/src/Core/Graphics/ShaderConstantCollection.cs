/*
 * Presents nine typed dictionaries, one per ShaderConstantType, as a single dictionary keyed by
 * (ShaderConstantID, ShaderConstantType) pairs with object values. Each keyed operation switches
 * on the type part of the key, forwards to the matching ShaderConstantDictionary, and casts values
 * in or boxes them out. Subscribing to an event attaches the handler to all nine inner
 * dictionaries, so notifications are raised by the inner dictionary that changed. Count, lookups
 * and enumeration are all computed from the typed dictionaries, and enumeration visits them in a
 * fixed order from Bool to Texture.
 */
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Resources;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Halfling.Graphics
{
    /// <summary>
    /// This is just a convenience class for grouping all shader constants together.
    /// </summary>
    public partial class ShaderConstantCollection : DictionaryBase<ValueTuple<ShaderConstantID, ShaderConstantType>, object>
    {
        /// <summary>
        /// Creates the nine empty typed dictionaries. Each one is tagged with its
        /// ShaderConstantType so the events it raises can report which kind of constant changed.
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
        /// Builds the same nine typed dictionaries before the null check and before AddRange runs.
        /// The indexer, Add, Remove and TryGetValue all dereference them, so they must exist before
        /// any pair is loaded.
        /// </summary>
        public ShaderConstantCollection(IEnumerable<KeyValuePair<ValueTuple<ShaderConstantID, ShaderConstantType>, object>> dictionary)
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

            // A null argument throws here, after the typed dictionaries were created. The
            // half-built instance is discarded with the exception, so the order does not matter to
            // callers.
            if (dictionary == null)
                throw new ArgumentNullException(nameof(dictionary));

            // AddRange comes from the base class. Each incoming key carries its own type tag, so
            // pairs of different types can be mixed in one sequence.
            AddRange(dictionary);
        }

        /// <summary>
        /// Has no backing field: the handler is attached to each of the nine inner dictionaries.
        /// The sender a handler receives is therefore the inner ShaderConstantDictionary, not this
        /// collection. Adding the same handler twice attaches it twice everywhere, so it fires
        /// twice per addition.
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
            // Detaching mirrors the add list exactly. A dictionary left out here would keep
            // calling a handler that the caller believes is removed.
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
        /// Fans out like ConstantAdded. It fires once for each entry that is actually removed,
        /// including every entry removed one at a time by Clear.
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
        /// Fans out like ConstantAdded. It fires only when an indexer assignment overwrites an id
        /// already present under that type. Add does not raise it.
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
        /// <summary>
        /// The same id may exist under several types as separate entries. For example, id A stored
        /// as both Float and Matrix, plus one Bool entry, gives a Count of 3.
        /// </summary>
        public override int Count => BoolConstants.Count + IntConstants.Count + FloatConstants.Count + Vector2DConstants.Count + Vector3DConstants.Count + Vector4DConstants.Count + ColorConstants.Count + MatrixConstants.Count + TextureConstants.Count;

        /// <summary>
        /// Lookup requires both parts of the key because one id can hold a different value per
        /// type. The getter boxes the typed value; a missing id fails with the exception thrown by
        /// the inner Dictionary indexer.
        /// </summary>
        public object this[ShaderConstantID id, ShaderConstantType type]
        {
            get
            {
                switch (type)
                {
                    case ShaderConstantType.Bool:
                        return BoolConstants[id];
                    case ShaderConstantType.Int:
                        return IntConstants[id];
                    case ShaderConstantType.Float:
                        return FloatConstants[id];
                    case ShaderConstantType.Vector2D:
                        return Vector2DConstants[id];
                    case ShaderConstantType.Vector3D:
                        return Vector3DConstants[id];
                    case ShaderConstantType.Vector4D:
                        return Vector4DConstants[id];
                    case ShaderConstantType.Color:
                        return ColorConstants[id];
                    case ShaderConstantType.Matrix:
                        return MatrixConstants[id];
                    case ShaderConstantType.Texture:
                        return TextureConstants[id];
                    default:
                        // Reached only for enum values outside the nine handled cases, such as a
                        // value cast from an arbitrary integer.
                        throw new ArgumentException(string.Format("Unknown ShaderConstantType '{0}'.", type), nameof(type));
                }
            }
            // Each cast must match the stored type exactly. Assigning a boxed int to a Float slot
            // throws InvalidCastException, so callers must pass 1f rather than 1. The typed
            // indexer then either inserts or overwrites, raising ConstantAdded or ConstantModified
            // accordingly.
            set
            {
                switch (type)
                {
                    case ShaderConstantType.Bool:
                        BoolConstants[id] = (bool)value;
                        break;
                    case ShaderConstantType.Int:
                        IntConstants[id] = (int)value;
                        break;
                    case ShaderConstantType.Float:
                        FloatConstants[id] = (float)value;
                        break;
                    case ShaderConstantType.Vector2D:
                        Vector2DConstants[id] = (Vector2D)value;
                        break;
                    case ShaderConstantType.Vector3D:
                        Vector3DConstants[id] = (Vector3D)value;
                        break;
                    case ShaderConstantType.Vector4D:
                        Vector4DConstants[id] = (Vector4D)value;
                        break;
                    case ShaderConstantType.Color:
                        ColorConstants[id] = (Color)value;
                        break;
                    case ShaderConstantType.Matrix:
                        MatrixConstants[id] = (Matrix)value;
                        break;
                    case ShaderConstantType.Texture:
                        TextureConstants[id] = (Texture)value;
                        break;
                    default:
                        throw new ArgumentException(string.Format("Unknown ShaderConstantType '{0}'.", type), nameof(type));
                }
            }
        }

        /// <summary>
        /// Unpacks the tuple so that the base-class dictionary contract and the two-argument
        /// indexer share one switch.
        /// </summary>
        public override object this[ValueTuple<ShaderConstantID, ShaderConstantType> key]
        {
            get
            {
                return this[key.Item1, key.Item2];
            }
            set
            {
                this[key.Item1, key.Item2] = value;
            }
        }
        /// <summary>
        /// Routes by type like the indexer setter, with the same exact-type casts. Duplicate
        /// handling is left to the typed dictionary's Add.
        /// </summary>
        public void Add(ShaderConstantID id, ShaderConstantType type, object value)
        {
            switch (type)
            {
                case ShaderConstantType.Bool:
                    BoolConstants.Add(id, (bool)value);
                    break;
                case ShaderConstantType.Int:
                    IntConstants.Add(id, (int)value);
                    break;
                case ShaderConstantType.Float:
                    FloatConstants.Add(id, (float)value);
                    break;
                case ShaderConstantType.Vector2D:
                    Vector2DConstants.Add(id, (Vector2D)value);
                    break;
                case ShaderConstantType.Vector3D:
                    Vector3DConstants.Add(id, (Vector3D)value);
                    break;
                case ShaderConstantType.Vector4D:
                    Vector4DConstants.Add(id, (Vector4D)value);
                    break;
                case ShaderConstantType.Color:
                    ColorConstants.Add(id, (Color)value);
                    break;
                case ShaderConstantType.Matrix:
                    MatrixConstants.Add(id, (Matrix)value);
                    break;
                case ShaderConstantType.Texture:
                    TextureConstants.Add(id, (Texture)value);
                    break;
                default:
                    throw new ArgumentException(string.Format("Unknown ShaderConstantType '{0}'.", type), nameof(type));
            }
        }

        /// <summary>
        /// Returns false when the id is absent under this type, even if the same id exists under
        /// another type. For example, removing (A, Int) leaves (A, Float) untouched.
        /// </summary>
        public bool Remove(ShaderConstantID id, ShaderConstantType type)
        {
            switch (type)
            {
                case ShaderConstantType.Bool:
                    return BoolConstants.Remove(id);
                case ShaderConstantType.Int:
                    return IntConstants.Remove(id);
                case ShaderConstantType.Float:
                    return FloatConstants.Remove(id);
                case ShaderConstantType.Vector2D:
                    return Vector2DConstants.Remove(id);
                case ShaderConstantType.Vector3D:
                    return Vector3DConstants.Remove(id);
                case ShaderConstantType.Vector4D:
                    return Vector4DConstants.Remove(id);
                case ShaderConstantType.Color:
                    return ColorConstants.Remove(id);
                case ShaderConstantType.Matrix:
                    return MatrixConstants.Remove(id);
                case ShaderConstantType.Texture:
                    return TextureConstants.Remove(id);
                default:
                    throw new ArgumentException(string.Format("Unknown ShaderConstantType '{0}'.", type), nameof(type));
            }
        }

        /// <summary>
        /// Tuple form of Remove, used through the base dictionary contract.
        /// </summary>
        public override bool Remove(ValueTuple<ShaderConstantID, ShaderConstantType> key)
        {
            return Remove(key.Item1, key.Item2);
        }

        /// <summary>
        /// Clears the typed dictionaries one after another. Because each clears entry by entry,
        /// subscribers receive one ConstantRemoved per entry rather than a single reset notice.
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
        /// Each branch needs a typed local for the out argument before boxing it into value. On a
        /// miss, Dictionary.TryGetValue leaves default(T) in the local, so value becomes that
        /// default boxed (false, 0 or 0f for those types) while the method returns false.
        /// </summary>
        public bool TryGetValue(ShaderConstantID id, ShaderConstantType type, out object value)
        {
            switch (type)
            {
                case ShaderConstantType.Bool:
                    bool fetchedBool;
                    bool resultBool = BoolConstants.TryGetValue(id, out fetchedBool);
                    value = fetchedBool;
                    return resultBool;
                case ShaderConstantType.Int:
                    int fetchedInt;
                    bool resultInt = IntConstants.TryGetValue(id, out fetchedInt);
                    value = fetchedInt;
                    return resultInt;
                case ShaderConstantType.Float:
                    float fetchedFloat;
                    bool resultFloat = FloatConstants.TryGetValue(id, out fetchedFloat);
                    value = fetchedFloat;
                    return resultFloat;
                case ShaderConstantType.Vector2D:
                    Vector2D fetchedVector2D;
                    bool resultVector2D = Vector2DConstants.TryGetValue(id, out fetchedVector2D);
                    value = fetchedVector2D;
                    return resultVector2D;
                case ShaderConstantType.Vector3D:
                    Vector3D fetchedVector3D;
                    bool resultVector3D = Vector3DConstants.TryGetValue(id, out fetchedVector3D);
                    value = fetchedVector3D;
                    return resultVector3D;
                case ShaderConstantType.Vector4D:
                    Vector4D fetchedVector4D;
                    bool resultVector4D = Vector4DConstants.TryGetValue(id, out fetchedVector4D);
                    value = fetchedVector4D;
                    return resultVector4D;
                case ShaderConstantType.Color:
                    Color fetchedColor;
                    bool resultColor = ColorConstants.TryGetValue(id, out fetchedColor);
                    value = fetchedColor;
                    return resultColor;
                case ShaderConstantType.Matrix:
                    Matrix fetchedMatrix;
                    bool resultMatrix = MatrixConstants.TryGetValue(id, out fetchedMatrix);
                    value = fetchedMatrix;
                    return resultMatrix;
                case ShaderConstantType.Texture:
                    Texture fetchedTexture;
                    bool resultTexture = TextureConstants.TryGetValue(id, out fetchedTexture);
                    value = fetchedTexture;
                    return resultTexture;
                default:
                    throw new ArgumentException(string.Format("Unknown ShaderConstantType '{0}'.", type), nameof(type));
            }
        }

        /// <summary>
        /// Tuple overload that satisfies the base contract by unpacking into the three-argument
        /// form.
        /// </summary>
        public override bool TryGetValue(ValueTuple<ShaderConstantID, ShaderConstantType> key, out object value)
        {
            return TryGetValue(key.Item1, key.Item2, out value);
        }

        /// <summary>
        /// Packs the pair into a tuple and defers to the base-class ContainsKey.
        /// </summary>
        public bool ContainsKey(ShaderConstantID id, ShaderConstantType type)
        {
            return ContainsKey((id, type));
        }

        /// <summary>
        /// Wraps key and value in a KeyValuePair for the base-class Contains. How values are
        /// compared is decided there, not here.
        /// </summary>
        public bool Contains(ShaderConstantID id, ShaderConstantType type, object value)
        {
            return Contains(new KeyValuePair<ValueTuple<ShaderConstantID, ShaderConstantType>, object>((id, type), value));
        }

        /// <summary>
        /// An iterator, so nothing is read until the caller advances it. Pairs come out grouped by
        /// type in the order Bool, Int, Float, Vector2D, Vector3D, Vector4D, Color, Matrix,
        /// Texture. Each value is boxed and its key is rebuilt with the type of the dictionary it
        /// came from. Going through FastEnumerable lets foreach use Dictionary's struct enumerator
        /// directly.
        /// </summary>
        public override IEnumerator<KeyValuePair<ValueTuple<ShaderConstantID, ShaderConstantType>, object>> GetEnumerator()
        {
            foreach (var pair in BoolConstants.FastEnumerable)
            {
                yield return new KeyValuePair<ValueTuple<ShaderConstantID, ShaderConstantType>, object>((pair.Key, ShaderConstantType.Bool), pair.Value);
            }
            foreach (var pair in IntConstants.FastEnumerable)
            {
                yield return new KeyValuePair<ValueTuple<ShaderConstantID, ShaderConstantType>, object>((pair.Key, ShaderConstantType.Int), pair.Value);
            }
            foreach (var pair in FloatConstants.FastEnumerable)
            {
                yield return new KeyValuePair<ValueTuple<ShaderConstantID, ShaderConstantType>, object>((pair.Key, ShaderConstantType.Float), pair.Value);
            }
            foreach (var pair in Vector2DConstants.FastEnumerable)
            {
                yield return new KeyValuePair<ValueTuple<ShaderConstantID, ShaderConstantType>, object>((pair.Key, ShaderConstantType.Vector2D), pair.Value);
            }
            foreach (var pair in Vector3DConstants.FastEnumerable)
            {
                yield return new KeyValuePair<ValueTuple<ShaderConstantID, ShaderConstantType>, object>((pair.Key, ShaderConstantType.Vector3D), pair.Value);
            }
            foreach (var pair in Vector4DConstants.FastEnumerable)
            {
                yield return new KeyValuePair<ValueTuple<ShaderConstantID, ShaderConstantType>, object>((pair.Key, ShaderConstantType.Vector4D), pair.Value);
            }
            foreach (var pair in ColorConstants.FastEnumerable)
            {
                yield return new KeyValuePair<ValueTuple<ShaderConstantID, ShaderConstantType>, object>((pair.Key, ShaderConstantType.Color), pair.Value);
            }
            foreach (var pair in MatrixConstants.FastEnumerable)
            {
                yield return new KeyValuePair<ValueTuple<ShaderConstantID, ShaderConstantType>, object>((pair.Key, ShaderConstantType.Matrix), pair.Value);
            }
            foreach (var pair in TextureConstants.FastEnumerable)
            {
                yield return new KeyValuePair<ValueTuple<ShaderConstantID, ShaderConstantType>, object>((pair.Key, ShaderConstantType.Texture), pair.Value);
            }
        }

        public partial class ShaderConstantDictionary<T> : DictionaryBase<ShaderConstantID, T>
        {
            /// <summary>
            /// Creates a lightweight struct over this dictionary on each access. Unlike
            /// GetEnumerator below, its public GetEnumerator returns the concrete struct type
            /// rather than an interface.
            /// </summary>
            public FastEnumerableProxy FastEnumerable => new FastEnumerableProxy(this);
            public partial struct FastEnumerableProxy : IEnumerable<KeyValuePair<ShaderConstantID, T>>, IEnumerable
            {
                /// <summary>
                /// Keeps only a reference to the owning dictionary. Enumerating the proxy reads
                /// that dictionary's live contents.
                /// </summary>
                public FastEnumerableProxy(ShaderConstantDictionary<T> scd)
                {
                    _scd = scd;
                }

                /// <summary>
                /// foreach binds to this public method by pattern, so it gets Dictionary's struct
                /// enumerator without boxing it behind IEnumerator.
                /// </summary>
                public Dictionary<ShaderConstantID, T>.Enumerator GetEnumerator()
                {
                    return _scd._dict.GetEnumerator();
                }

                /// <summary>
                /// Explicit interface form for LINQ and other interface callers. Here the struct
                /// enumerator is boxed by the conversion to the interface.
                /// </summary>
                IEnumerator<KeyValuePair<ShaderConstantID, T>> IEnumerable<KeyValuePair<ShaderConstantID, T>>.GetEnumerator()
                {
                    return _scd._dict.GetEnumerator();
                }

                /// <summary>
                /// Non-generic interface form, needed because IEnumerable&lt;T&gt; extends
                /// IEnumerable.
                /// </summary>
                IEnumerator IEnumerable.GetEnumerator()
                {
                    return _scd._dict.GetEnumerator();
                }
            }

            /// <summary>
            /// The stored type is attached to every event this dictionary raises. Keys are compared
            /// with ShaderConstantID.EqualityComparer rather than the default comparer, so equality
            /// follows that comparer's rules.
            /// </summary>
            public ShaderConstantDictionary(ShaderConstantType type)
            {
                _type = type;
                _dict = new Dictionary<ShaderConstantID, T>(ShaderConstantID.EqualityComparer);
            }

            /// <summary>
            /// Raised after a new id is stored, with the id and this dictionary's type.
            /// </summary>
            public event EventHandler<ShaderConstantEventArgs> ConstantAdded;
            /// <summary>
            /// Raised only after an id is actually removed.
            /// </summary>
            public event EventHandler<ShaderConstantEventArgs> ConstantRemoved;
            /// <summary>
            /// Raised after an existing id's value is replaced.
            /// </summary>
            public event EventHandler<ShaderConstantEventArgs> ConstantModified;

            public override int Count => _dict.Count;

            /// <summary>
            /// Reading a missing id throws from the inner Dictionary; use TryGetValue to probe
            /// instead.
            /// </summary>
            public override T this[ShaderConstantID id]
            {
                get
                {
                    return _dict[id];
                }
                // Acts as an upsert: a known id is overwritten and ConstantModified is raised,
                // while an unknown id is added and ConstantAdded is raised. The event fires after
                // the store, so handlers that read the dictionary see the new value. Assigning the
                // same value again still counts as a modification.
                set
                {
                    if (_dict.ContainsKey(id))
                    {
                        _dict[id] = value;
                        ConstantModified?.Invoke(this, new ShaderConstantEventArgs(id, _type));
                    }
                    else
                    {
                        _dict.Add(id, value);
                        ConstantAdded?.Invoke(this, new ShaderConstantEventArgs(id, _type));
                    }
                }
            }

            /// <summary>
            /// Raises ConstantRemoved only when the inner Dictionary reports a real removal.
            /// Removing an absent id returns false silently.
            /// </summary>
            public override bool Remove(ShaderConstantID id)
            {
                if (_dict.Remove(id))
                {
                    ConstantRemoved?.Invoke(this, new ShaderConstantEventArgs(id, _type));
                    return true;
                }

                return false;
            }

            /// <summary>
            /// Removes entries one by one instead of calling _dict.Clear, so each removal raises
            /// its own ConstantRemoved event.
            /// </summary>
            public override void Clear()
            {
                // Copies the keys into a list first. The loop then walks a snapshot rather than
                // the live key collection while entries are removed and removal handlers run.
                foreach (ShaderConstantID id in new List<ShaderConstantID>(_dict.Keys))
                {
                    Remove(id);
                }
            }

            /// <summary>
            /// Passes straight through to the inner Dictionary. On a miss, value is default(T) and
            /// the result is false.
            /// </summary>
            public override bool TryGetValue(ShaderConstantID id, out T value)
            {
                return _dict.TryGetValue(id, out value);
            }

            /// <summary>
            /// Returns the inner Dictionary's enumerator boxed as an interface. FastEnumerable
            /// exists for callers that want it without boxing.
            /// </summary>
            public override IEnumerator<KeyValuePair<ShaderConstantID, T>> GetEnumerator()
            {
                return _dict.GetEnumerator();
            }
        }
    }
}
