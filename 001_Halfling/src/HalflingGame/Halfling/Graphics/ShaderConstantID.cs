using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Collections.Concurrent;
using Halfling.Performance;

namespace Halfling.Graphics
{
	/// <summary>
	/// A constant ID used to identify and access a shader constant of a particular type.
	/// </summary>
	public partial struct ShaderConstantID
	{
		// Comparer
		private class ShaderConstantIDComparer : IEqualityComparer<ShaderConstantID>, IComparer<ShaderConstantID>
		{
			public static readonly ShaderConstantIDComparer Instance = new ShaderConstantIDComparer();

			public bool Equals(ShaderConstantID x, ShaderConstantID y) => x._id == y._id;
			public int GetHashCode(ShaderConstantID obj) => (int)obj._id;
			public int Compare(ShaderConstantID x, ShaderConstantID y) => (int)(x._id - y._id);
		}

		/// <summary>
		/// The comparer that compares shader constant IDs.
		/// </summary>
		public static IEqualityComparer<ShaderConstantID> EqualityComparer => ShaderConstantIDComparer.Instance;

		/// <summary>
		/// The comparer that orders shader constant IDs.
		/// </summary>
		public static IComparer<ShaderConstantID> Comparer => ShaderConstantIDComparer.Instance;

		#region Instance

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ShaderConstantID(uint id)
		{
			_id = id;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public string GetConstantName(ShaderConstantType constantType) => s_namesByID[(_id, constantType)];

		#region Equality / Comparison

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(ShaderConstantID other)
		{
			return this._id == other._id;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(object obj)
		{
			return obj is ShaderConstantID p && Equals(p);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode()
		{
			return (int)this._id;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int CompareTo(ShaderConstantID other)
		{
			return (int)(this._id - other._id);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override string ToString()
		{
			return _id.ToString();
		}

		#endregion

		#endregion

		#region Static

		/// <summary>
		/// Locks the current thread while id allocation is performed.
		/// </summary>
		private static LockObject s_lockObj = new LockObject();
		private static ConcurrentDictionary<(string name, ShaderConstantType constantType), uint> s_idsByName = new ConcurrentDictionary<(string name, ShaderConstantType constantType), uint>();
		private static ConcurrentDictionary<(uint id, ShaderConstantType constantType), string> s_namesByID = new ConcurrentDictionary<(uint id, ShaderConstantType constantType), string>();
		/// <summary>
		/// The next ID values for each types of uniform constant.
		/// </summary>
		private static Dictionary<ShaderConstantType, uint> s_nextIDs = new Dictionary<ShaderConstantType, uint>();

		/// <summary>
		/// Gets a shader constant ID for the specified constant name and constant type.
		/// </summary>
		/// <param name="constantName">The name the shader constant will be assigned.</param>
		/// <param name="constantType">The constant type the shader constant will require.</param>
		/// <returns></returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="constantName"/> is <see langword="null"/>.
		/// </exception>
		/// <exception cref="KeyNotFoundException">
		/// No loaded shader has a constant with the specified name of the specified type.
		/// </exception>
		public static ShaderConstantID Lookup(string constantName, ShaderConstantType constantType)
		{
			if ( constantName == null ) throw new ArgumentNullException(nameof(constantName));
			// Find the ID
			ShaderConstantID scid = default;
			if(!s_idsByName.TryGetValue((constantName, constantType), out scid._id))
			{
				throw new KeyNotFoundException($"No loaded shader has a constant named '{constantName}' of type '{constantType}'.");
			}
			return scid;
		}
		/// <summary>
		/// Gets a shader constant ID for the specified constant name and constant type.
		/// </summary>
		/// <param name="constantName">The name the shader constant will be assigned.</param>
		/// <param name="constantType">The constant type the shader constant will require.</param>
		/// <param name="constantID">The resulting constant ID. The value is <see cref="default(ShaderConstantID)"/> if operation fails.</param>
		/// <returns><see langword="true"/> if shader constant with the specified name and type exists; <see langword="false"/> otherwise.</returns>
		/// <exception cref="ArgumentNullException">
		/// <paramref name="constantName"/> is <see langword="null"/>.
		/// </exception>
		public static bool TryLookup(string constantName, ShaderConstantType constantType, out ShaderConstantID constantID)
		{
			if ( constantName == null ) throw new ArgumentNullException(nameof(constantName));
			// Find the ID
			return s_idsByName.TryGetValue((constantName, constantType), out constantID._id);
		}
		/// <summary>
		/// Creates a shader constant ID for the specified constant name and type. If the name's ID has already been allocated, it will return the pre-existing ID.
		/// </summary>
		/// <param name="constantName">The name the shader constant will be assigned.</param>
		/// <param name="constantType">The constant type the shader constant will require.</param>
		/// <returns></returns>
		/// <exception cref="Exception">
		/// An internal error has occured.
		/// </exception>
		public static ShaderConstantID Allocate(string constantName, ShaderConstantType constantType)
		{
			ShaderConstantID scid = default;
			// Lock the current thread
			lock(s_lockObj)
			{
				// Find or assign global ID
				if(!s_idsByName.TryGetValue((constantName, constantType), out scid._id))
				{
					if (!s_nextIDs.TryGetValue(constantType, out scid._id))
					{
						scid._id = 0;
					}
					s_nextIDs[constantType] = scid._id + 1;
					if ( !s_idsByName.TryAdd((constantName, constantType), scid._id) )
					{
						throw new Exception("Internal error.");
					}
					if (!s_namesByID.TryAdd((scid._id, constantType), constantName) )
					{
						throw new Exception("Internal error.");
					}
				}
				// Return the constant ID
				return scid;
			}
		}

		#region Operators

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

		#endregion

		#endregion
	}
}
