/*
 * Groups parts under one contiguity number, keeping the union of their physical rects in Bounds
 * and a set of neighbouring groups. Changes go only through the manager's nested interface, which
 * is implemented explicitly, so code must cast to it, as the constructor does. Everyone else can
 * only enumerate the parts and the neighbours.
 */
namespace ZennoVik.Ships.Parts {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using Halfling.Geometry;

	internal class ContiguousPartsSet<TPart> : IEnumerable<TPart>, CommonBaseContiguityManager<TPart,
		ContiguousPartsSet<TPart>>.IHiddenContiguousPartsSetMethods where TPart : CommonBasePart {
		#region Properties

		public int Count { get { return _parts.Count; } }
		/// <summary>
		/// Yields through an iterator instead of returning the HashSet, so callers get no handle
		/// that can modify it; changing the adjacency while a caller is still enumerating makes the
		/// HashSet enumerator throw.
		/// </summary>
		public IEnumerable<ContiguousPartsSet<TPart>> AdjacentSets {
			get {
				foreach(var set in _adjacent) {
					yield return set;
				}
			}
		}

		public int ContiguityNumber { get; private set; }
		public IntRect Bounds { get; private set; }
		#endregion // Properties

		#region Fields

		private readonly List<TPart> _parts = new List<TPart>();
		private readonly HashSet<ContiguousPartsSet<TPart>> _adjacent = new HashSet<ContiguousPartsSet<TPart>>();
		#endregion // Fields
		#region Methods
		#region Construction

		public ContiguousPartsSet(int contiguityNum, TPart firstPart) {
			ContiguityNumber = contiguityNum;
			// Seeding Bounds with the first part's rect means the union in AddPart never mixes in
			// a default rect; adding that same part then leaves Bounds unchanged.
			Bounds = firstPart.PhysicalRect;
			((CommonBaseContiguityManager<TPart, ContiguousPartsSet<TPart>>.IHiddenContiguousPartsSetMethods)this).
				AddPart(firstPart);
		}

		#endregion // Construction

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}
		public IEnumerator<TPart> GetEnumerator() {
			return _parts.GetEnumerator();
		}

		void CommonBaseContiguityManager<TPart, ContiguousPartsSet<TPart>>.
			IHiddenContiguousPartsSetMethods.AddPart(TPart part) {
			if(part == null) throw new ArgumentNullException("part");

			// Duplicates are not checked, so a part added twice is listed and enumerated twice.
			_parts.Add(part);

			// Include the bounds of this part in our bounds rect:
			Bounds = IntRect.BoundRects(Bounds, part.PhysicalRect);
		}

		void CommonBaseContiguityManager<TPart, ContiguousPartsSet<TPart>>.
			IHiddenContiguousPartsSetMethods.ClearParts() {
			_parts.Clear();
		}

		void CommonBaseContiguityManager<TPart, ContiguousPartsSet<TPart>>.
			IHiddenContiguousPartsSetMethods.AddAdjacentSet(ContiguousPartsSet<TPart> set) {
			if(set == null) throw new ArgumentNullException("set");

			// Because it's a HashSet, this will prevent it from being added if it's already there,
			// avoiding meaningless duplicates without extra effort.
			_adjacent.Add(set);
		}

		void CommonBaseContiguityManager<TPart, ContiguousPartsSet<TPart>>.IHiddenContiguousPartsSetMethods.
			RemoveAdjacentSet(ContiguousPartsSet<TPart> set) {
			if(set == null) throw new ArgumentNullException("set");

			_adjacent.Remove(set);
		}

		void CommonBaseContiguityManager<TPart, ContiguousPartsSet<TPart>>.IHiddenContiguousPartsSetMethods.
			SetContiguityNumber(int contiguityNum) {
			ContiguityNumber = contiguityNum;
		}
		#endregion // Methods
	}
}
