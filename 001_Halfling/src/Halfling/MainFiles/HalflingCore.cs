/*
 * Keeps a process-wide registry of named shader constants, with one counter for each
 * ShaderConstantType. Allocate hands out the next number for that type under a lock. It records
 * the name-to-number and number-to-name mappings in two concurrent dictionaries. Lookup, TryLookup
 * and GetConstantName read those dictionaries without taking the lock. A ShaderConstantID is only
 * that number, so equality, hashing and ordering all use the number alone. VertexFieldAttribute
 * tags fields with a semantic and a semantic index.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

using Halfling.Collections;
using Halfling.Performance;

namespace Halfling.Graphics
{
    public partial struct ShaderConstantID : IEquatable<ShaderConstantID>
    {
        public static IEqualityComparer<ShaderConstantID> EqualityComparer
        {
            get { return ShaderConstantIDComparer.Instance; }
        }
        public static IComparer<ShaderConstantID> Comparer
        {
            get { return ShaderConstantIDComparer.Instance; }
        }
        partial class ShaderConstantIDComparer : IEqualityComparer<ShaderConstantID>,
                                                 IComparer<ShaderConstantID>
        {
            static ShaderConstantIDComparer()
            {
                Instance = new ShaderConstantIDComparer();
            }
            /// <summary>
            /// Only _id is compared, and numbering restarts for each constant type. Two IDs taken
            /// from different types with the same number therefore count as equal.
            /// </summary>
            public bool Equals(ShaderConstantID x, ShaderConstantID y)
            {
                return x._id == y._id;
            }
            public int GetHashCode(ShaderConstantID obj)
            {
                // Ids above int.MaxValue wrap to negative hash codes, which is harmless for
                // hashing.
                return (int)obj._id;
            }
            public int Compare(ShaderConstantID x, ShaderConstantID y)
            {
                return (int)(x._id - y._id);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ShaderConstantID(uint id)
        {
            _id = id;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetConstantName(ShaderConstantType constantType)
        {
            // The type is part of the key because the same number can belong to one constant of
            // each type. An unregistered pair makes the dictionary indexer throw
            // KeyNotFoundException.
            return s_namesByID[new Pair<uint, ShaderConstantType>(_id, constantType)];
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(ShaderConstantID other)
        {
            return _id == other._id;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(object obj)
        {
            if (null == obj) { return false; }
            // The type test comes before the unboxing cast, so a boxed value of any other type
            // returns false instead of throwing.
            return obj is ShaderConstantID && Equals((ShaderConstantID)obj);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override int GetHashCode()
        {
            return (int)_id;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int CompareTo(ShaderConstantID other)
        {
            return (int)(_id - other._id);
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString()
        {
            return _id.ToString();
        }
        public static ShaderConstantID Lookup(string constantName, ShaderConstantType constantType)
        {
            if (null == constantName)
            {
                throw new ArgumentNullException("constantName");
            }

            ShaderConstantID r;

            // Index into our dictionaries to retrieve our ID.
            if (!s_idsByName.TryGetValue(new Pair<string, ShaderConstantType>(constantName, constantType), out r._id))
            {
                throw new KeyNotFoundException(String.Format("No loaded shader has a constant named '{0}' of type '{1}'.", constantName, constantType));
            }

            // We are done.
            return r;
        }
        public static bool TryLookup(string constantName, ShaderConstantType constantType, out ShaderConstantID constantID)
        {
            if (null == constantName)
            {
                throw new ArgumentNullException("constantName");
            }
            // On a miss, constantID is left holding the default id of 0. Callers must check the
            // returned bool rather than the id.
            return s_idsByName.TryGetValue(new Pair<string, ShaderConstantType>(constantName, constantType), out constantID._id);
        }
        public static ShaderConstantID Allocate(string constantName, ShaderConstantType constantType)
        {
            ShaderConstantID r;

            lock (s_lockObj)
            {
                // Check to see if a matching constant is being allocated.
                if (!s_idsByName.TryGetValue(new Pair<string, ShaderConstantType>(constantName, constantType), out r._id))
                {
                    // No such constant is being allocated.  Create a new one.
                    if (!s_nextIDs.TryGetValue(constantType, out r._id))
                    {
                        r._id = 0;
                    }
                    // The counter is advanced before the mappings are added, so the next Allocate
                    // call for this type gets a new number.
                    s_nextIDs[constantType] = r._id + 1;

                    // Create the association between our name, index and constant type.
                    if (!s_idsByName.TryAdd(new Pair<string, ShaderConstantType>(constantName, constantType), r._id))
                    {
                        // Internal error.  Should never happen.
                        throw new Exception("Internal error.");
                    }

                    // Create the inverse association between our index and name.
                    if (!s_namesByID.TryAdd(new Pair<uint, ShaderConstantType>(r._id, constantType), constantName))
                    {
                        // Internal error.  Should never happen.
                        throw new Exception("Internal error.");
                    }
                }
            }

            // Completed.
            return r;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator ==(ShaderConstantID scid1, ShaderConstantID scid2)
        {
            return scid1._id == scid2._id;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator !=(ShaderConstantID scid1, ShaderConstantID scid2)
        {
            return scid1._id != scid2._id;
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator uint(ShaderConstantID scid)
        {
            return scid._id;
        }
        /// <summary>
        /// s_nextIDs is a plain Dictionary and is touched only inside the lock in Allocate. The two
        /// name and id maps are concurrent, so lookups can run alongside allocation.
        /// </summary>
        static ShaderConstantID()
        {
            s_lockObj = new LockObject();
            s_idsByName = new ConcurrentDictionary<Pair<string, ShaderConstantType>, uint>();
            s_namesByID = new ConcurrentDictionary<Pair<uint, ShaderConstantType>, string>();
            s_nextIDs = new Dictionary<ShaderConstantType, uint>();
        }
    }

    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public partial class VertexFieldAttribute : Attribute
    {
        /// <summary>
        /// Used on vertex struct fields. The semantic index defaults to 0 when a field uses only
        /// the first slot of its semantic.
        /// </summary>
        public VertexFieldAttribute(Semantic semantic, byte semanticIndex = 0)
        {
            Semantic = semantic;
            SemanticIndex = semanticIndex;
        }
    }
}
