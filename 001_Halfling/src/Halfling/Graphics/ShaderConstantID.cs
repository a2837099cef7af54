/*
 * Gives shader constants compact numeric IDs, keyed by constant name and constant type, and wraps
 * each ID in a value type whose equality, hashing and ordering use only the number. Allocate
 * registers a name under the shared lock, takes the next counter value for that type, and records
 * both the name-to-ID and the ID-to-name mappings. Lookup and TryLookup read the name map without
 * taking the lock. IDs count from zero separately for each constant type, so GetConstantName needs
 * the type to resolve a number back to its name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Halfling.Collections;
using Halfling.Performance;


namespace Halfling.Graphics
{
    public partial struct ShaderConstantID
    {
        private partial class ShaderConstantIDComparer
        {
            #region - Methods -
            public bool Equals(ShaderConstantID x, ShaderConstantID y)
            {
                return x._id == y._id;
            }


            public int GetHashCode(ShaderConstantID obj)
            {
                return (int)obj._id;
            }


            /// <summary>
            /// Uses unchecked uint subtraction cast to int: for x = 1 and y = 3, 1 - 3 wraps to
            /// 4294967294, which casts to -2, so x sorts first.
            /// </summary>
            public int Compare(ShaderConstantID x, ShaderConstantID y)
            {
                return (int)(x._id - y._id);
            }
            #endregion


            #region - Constructors -
            /// <summary>
            /// Builds the one comparer instance returned by both the EqualityComparer and Comparer
            /// properties.
            /// </summary>
            static ShaderConstantIDComparer()
            {
                Instance = new ShaderConstantIDComparer();
            }
            #endregion
        }
        #region - Static -
        #region - Properties -
        public static IEqualityComparer<ShaderConstantID> EqualityComparer
        {
            get { return ShaderConstantIDComparer.Instance; }
        }


        public static IComparer<ShaderConstantID> Comparer
        {
            get { return ShaderConstantIDComparer.Instance; }
        }


        /// <summary>
        /// Guards Allocate, so that checking for a name, advancing the counter and adding to both
        /// maps happen as one step.
        /// </summary>
        static readonly LockObject s_lockObj;
        static readonly ConcurrentDictionary<Pair<string, ShaderConstantType>, uint> s_idsByName;
        static readonly ConcurrentDictionary<Pair<uint, ShaderConstantType>, string> s_namesByID;
        /// <summary>
        /// A plain dictionary holding the next free ID for each constant type; it is read and
        /// written only inside the lock in Allocate.
        /// </summary>
        static readonly Dictionary<ShaderConstantType, uint> s_nextIDs;
        #endregion


        #region - Methods -
        public static ShaderConstantID Lookup(string constantName, ShaderConstantType constantType)
        {
            if(constantName == null)
                throw new ArgumentNullException("constantName");

            ShaderConstantID scid;
            // Writes the found ID straight into the struct's field; on a miss the method throws
            // instead of returning.
            if(s_idsByName.TryGetValue(new Pair<string, ShaderConstantType>(constantName, constantType), out scid._id) == false)
            {
                throw new KeyNotFoundException(String.Format("No loaded shader has a constant named '{0}' of type '{1}'.",
                                                             constantName, constantType));
            }
            return scid;
        }


        public static bool TryLookup(string constantName, ShaderConstantType constantType, out ShaderConstantID constantID)
        {
            if(constantName == null)
                throw new ArgumentNullException("constantName");
            // On a miss this returns false and leaves constantID holding ID 0.
            return s_idsByName.TryGetValue(new Pair<string, ShaderConstantType>(constantName, constantType), out constantID._id);
        }


        public static ShaderConstantID Allocate(string constantName, ShaderConstantType constantType)
        {
            ShaderConstantID  scid;

            lock(s_lockObj)
            {
                // The check repeats inside the lock, so two threads allocating the same name and
                // type get the same ID.
                if(s_idsByName.TryGetValue(new Pair<string, ShaderConstantType>(constantName, constantType), out scid._id) == false)
                {
                    // Allocate a new ID.
                    if(s_nextIDs.TryGetValue(constantType, out scid._id) == false)
                        scid._id = 0;
                    // A type seen for the first time starts at 0 and stores 1 as its next ID; the
                    // next new name of that type gets 1 and stores 2.
                    s_nextIDs[constantType] = scid._id + 1;
                    // Both adds run under the lock right after a failed lookup, so a failing add
                    // means the two maps and the counter disagree.
                    if(s_idsByName.TryAdd(new Pair<string, ShaderConstantType>(constantName, constantType), scid._id) == false)
                        throw new Exception("Internal error.");
                    if(s_namesByID.TryAdd(new Pair<uint, ShaderConstantType>(scid._id, constantType), constantName) == false)
                        throw new Exception("Internal error.");
                }

                // Returns either the existing ID or the one just allocated.
                return scid;
            }
        }
        #endregion
        #endregion


        #region - Operations -
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public string GetConstantName(ShaderConstantType constantType)
        {
            // The indexer throws KeyNotFoundException when this number was never allocated for the
            // given type.
            return s_namesByID[new Pair<uint, ShaderConstantType>(_id, constantType)];
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool Equals(ShaderConstantID other)
        {
            // Only the number is compared, so IDs of the same value from different constant types
            // are equal.
            return _id == other._id;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override bool Equals(Object obj)
        {
            if(obj == null)
                return false;
            // Unboxes only when obj is a ShaderConstantID, so any other type returns false.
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
            // Same wrapped subtraction as the comparer's Compare.
            return (int)(_id - other._id);
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public override string ToString()
        {
            return _id.ToString();
        }
        #endregion


        #region - Operators -
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator==(ShaderConstantID scid1, ShaderConstantID scid2)
        {
            return scid1._id == scid2._id;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static bool operator!=(ShaderConstantID scid1, ShaderConstantID scid2)
        {
            return scid1._id != scid2._id;
        }


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static implicit operator uint(ShaderConstantID scid)
        {
            return scid._id;
        }
        #endregion


        #region - Constructors -
        static ShaderConstantID()
        {
            s_lockObj = new LockObject();
            s_idsByName = new ConcurrentDictionary<Pair<string, ShaderConstantType>, uint>();
            s_namesByID = new ConcurrentDictionary<Pair<uint, ShaderConstantType>, string>();
            s_nextIDs = new Dictionary<ShaderConstantType, uint>();
        }


        #region - CTORs -
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public ShaderConstantID(uint id)
        {
            // Wraps any number without registering it, so the result may have no name in either
            // map.
            _id = id;
        }
        #endregion
        #endregion
    }
}
