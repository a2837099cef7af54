/*
 * Maps shader constant names to small numeric ids, numbered separately for each constant type, and
 * maps the ids back to names. Allocate registers a name under a lock and fills two concurrent
 * dictionaries, one for each direction, while Lookup, TryLookup and GetConstantName read them
 * without locking. The struct itself wraps only the number, and equality, hashing and ordering all
 * work on that number.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;

using Halfling;
            
namespace Halfling.Graphics
{
    public partial struct ShaderConstantID
    {

    // Statics
    public static IEqualityComparer<ShaderConstantID> EqualityComparer { get { return ShaderConstantIDComparer.Instance; } }
    public static IComparer<ShaderConstantID> Comparer { get { return ShaderConstantIDComparer.Instance; } }


    // Lifetime
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public ShaderConstantID(UInt32 id) { _id = id; }


    // Functions/Methods
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public string GetConstantName(ShaderConstantType constantType)
    {
        // Throws KeyNotFoundException if this number was never allocated for the given type.
        return s_namesByID[(_id, constantType)];
    }


    // Virtual/Abstract Functions/Methods
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Equals(ShaderConstantID other)
    {
        return _id == other._id;
    }
    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public override bool Equals(object obj)
    {
        return
            (obj is ShaderConstantID) &&
            (Equals((ShaderConstantID)obj));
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


    // Operators
    public static ShaderConstantID Lookup(string constantName, ShaderConstantType constantType)
    {
        if (constantName == null) throw new ArgumentNullException("constantName");

        var result = new ShaderConstantID();
        // Fails unless Allocate has already registered this exact name and type pair.
        if (!s_idsByName.TryGetValue((constantName, constantType), out result._id))
            throw new KeyNotFoundException(string.Format("No loaded shader has a constant named '{0}' of type '{1}'.", constantName, constantType));

        return result;
    }
    public static bool TryLookup(string constantName, ShaderConstantType constantType, out ShaderConstantID constantID)
    {
        if (constantName == null) throw new ArgumentNullException("constantName");

        // On a miss the id comes out as 0, which is also the first id handed out for each type, so
        // callers must check the return value.
        return s_idsByName.TryGetValue((constantName, constantType), out constantID._id);
    }

    public static ShaderConstantID Allocate(string constantName, ShaderConstantType constantType)
    {
        var result = new ShaderConstantID();
        // The lock makes the check, the counter bump and both inserts one step, so two threads
        // allocating the same name get the same id.
        lock (s_lockObj)
        {
            if (!s_idsByName.TryGetValue((constantName, constantType), out result._id))
            {
                // Counting starts at 0 for each type: the first name for a type gets 0 and the
                // next gets 1. Asking again for an existing name returns its old id unchanged.
                if (!s_nextIDs.TryGetValue(constantType, out result._id))
                    result._id = 0U;
                s_nextIDs[constantType] = result._id + 1U;

                // Both maps are filled only here under the lock, so a failed insert means they
                // have fallen out of step.
                if (!s_idsByName.TryAdd((constantName, constantType), result._id))
                    throw new Exception("Internal error.");
                if (!s_namesByID.TryAdd((result._id, constantType), constantName))
                    throw new Exception("Internal error.");
            }

            return result;
        }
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
    public static implicit operator UInt32(ShaderConstantID scid)
    {
        return scid._id;
    }


    // Fields
    static readonly Performance.LockObject s_lockObj = new();

    static readonly ConcurrentDictionary<(string, ShaderConstantType), uint> s_idsByName = new();
    static readonly ConcurrentDictionary<(uint, ShaderConstantType), string> s_namesByID = new();
    /// <summary>
    /// A plain dictionary, touched only inside Allocate's lock.
    /// </summary>
    static readonly Dictionary<ShaderConstantType, UInt32> s_nextIDs = new();

    } // End struct ShaderConstantID
}
