/*
 * Maps particle data names to unsigned integer IDs through a static registry shared by every
 * instance. Allocate hands out the next counter value to an unseen name under a lock and records
 * it in both the name-to-ID and ID-to-name maps, so Name and Lookup invert each other for
 * allocated IDs. Equality, hashing and ordering look only at the integer. Serialization and the
 * editor work with the name, so reading or editing a name goes back through Allocate to reuse or
 * create its ID.
 */
using Halfling.Developer.Editing;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Halfling.Particles {
	public partial struct ParticleDataID : IGenericSerializable {
		public static IEqualityComparer<ParticleDataID> EqualityComparer => ParticleDataIDComparer.Instance;

		public static IComparer<ParticleDataID> Comparer => ParticleDataIDComparer.Instance;

		/// <summary>
		/// Resolves through the map that Allocate fills, so an ID built from a raw number has a
		/// name only if Allocate gave out that number.
		/// </summary>
		public string Name => s_namesByID[_id];

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public ParticleDataID(uint id) {
			_id = id;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public bool Equals(ParticleDataID other) {
			return _id == other._id;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override bool Equals(object obj) {
			return obj is ParticleDataID other && Equals(other);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override int GetHashCode() {
			return (int)_id;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public int CompareTo(ParticleDataID other) {
			// The unsigned difference wraps before the cast: IDs 5 and 3 give 2, while 3 and 5
			// give 0xFFFFFFFE, which casts to -2.
			return (int)(_id - other._id);
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public override string ToString() {
			return $"{Name} ({_id})";
		}

		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker) {
			// The name is written rather than the number because IDs depend on the order in which
			// names were first allocated; ReadFrom maps the name back to an ID.
			writer.Write(Name, WriteFlags.None, progressTracker);
		}

		EditorFormFactor IEditable.GetEditorFormFactor(EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags) {
			return EditorFormFactor.Inline;
		}

		object IEditable.OnEditorGui(QuickGui gui, EditorFactory ef, MemberInfo member, string curPath, EditorFlags flags) {
			string curVal = Name;
			string newVal = gui.TextEditField(TextEditField.Style.SingleLine, curVal, EditorHelpers.ReadOnly(flags));
			// A changed name is allocated or reused and returned as the new value; an unchanged
			// name returns this struct as is.
			if(newVal != curVal) {
				return Allocate(newVal);
			} else {
				return this;
			}
		}

		public static ParticleDataID Lookup(string name) {
			if( name is null ) throw new ArgumentNullException(nameof(name));
			ParticleDataID id;
			// The out argument writes straight into the struct's field, so a hit needs no further
			// copy.
			if(!s_idsByName.TryGetValue(name, out id._id))
				throw new KeyNotFoundException("No loaded particle data ID named '" + name + "'.");
			return id;
		}

		public static bool TryLookup(string name, out ParticleDataID id) {
			if( name is null ) throw new ArgumentNullException(nameof(name));
			return s_idsByName.TryGetValue(name, out id._id);
		}

		public static ParticleDataID Allocate(string name) {
			ParticleDataID id;
			// The lock makes check, counter increment and both inserts one step, so two threads
			// allocating the same new name get a single ID and the maps stay in step; a failed
			// TryAdd means they disagree.
			lock(s_lockObj) {
				if(!s_idsByName.TryGetValue(name, out id._id)) {
					id._id = s_nextID++;
					if(!s_idsByName.TryAdd(name, id._id))
						throw new Exception("Internal error.");
					if(!s_namesByID.TryAdd(id._id, name))
						throw new Exception("Internal error.");
				}
				return id;
			}
		}

		[GenericConstructor]
		static ParticleDataID ReadFrom(GenericSerialReader reader) {
			string name = reader.Read<string>();
			// Allocate rather than Lookup, so a name met first while loading is registered instead
			// of failing.
			return Allocate(name);
		}

		#region operators
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator ==(ParticleDataID scid1, ParticleDataID scid2) {
			return scid1._id == scid2._id;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static bool operator !=(ParticleDataID scid1, ParticleDataID scid2) {
			return scid1._id != scid2._id;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public static implicit operator uint(ParticleDataID scid) {
			return scid._id;
		}
		#endregion

		static ParticleDataID() {
			// Creates the lock and both maps before any static member can touch them.
			s_lockObj = new();
			s_idsByName = new();
			s_namesByID = new();
		}

		private partial class ParticleDataIDComparer : IEqualityComparer<ParticleDataID>, IComparer<ParticleDataID> {
			static ParticleDataIDComparer() => Instance = new ParticleDataIDComparer();

			public bool Equals(ParticleDataID x, ParticleDataID y) {
				return x._id == y._id;
			}

			public int GetHashCode(ParticleDataID obj) {
				return (int)obj._id;
			}

			public int Compare(ParticleDataID x, ParticleDataID y) {
				// Same wrapping subtraction as CompareTo, so sorted collections and CompareTo
				// agree.
				return (int)(x._id - y._id);
			}
		}
	}
}
