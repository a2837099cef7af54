/*
 * Keeps a group of parts together with cached lists of their crew and ammo storages, plus a key
 * set of adjacent groups. Every mutator is reachable only through the manager's hidden interface,
 * so PathContiguityManager alone decides membership, adjacency and the contiguity number. AddPart
 * subscribes to each part's crew events and ClearParts unsubscribes, keeping the crew list in step
 * with later arrivals and departures.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Halfling.Geometry;

using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Ammo;

namespace ZennoVik.Ships.Crew.Pathing {
	/// <summary>
	/// This class represents a group of CommonBasePart contiguous to one antoher, as well as
	/// any information about witch sets are ajacent.
	/// </summary>
	internal class ContiguousPathSet : IEnumerable<Part>, PathContiguityManager.IHiddenContiguousPathSetMethods {
		public int Count {
			get { return _parts.Count; }
		}

		/// <summary>
		/// Values are always null, so the dictionary acts as a set and adding the same neighbour
		/// twice keeps one entry.
		/// </summary>
		public Dictionary<ContiguousPathSet, object>.KeyCollection AdjacentSets {
			get { return _adjacent.Keys; }
		}

		/// <summary>
		/// Overwritten by the manager's flood fill, where sets that share a number were reached in
		/// the same search.
		/// </summary>
		public int ContiguityNumber {
			get;
			private set;
		}

		public IntRect Bounds {
			get;
			private set;
		}

		public ReadOnlyCollection<Crewman> CrewPresent {
			get;
			private set;
		}

		public ReadOnlyCollection<BaseAmmoStorage> AmmoSuppliers {
			get;
			private set;
		}

		readonly List<Part> _parts = new List<Part>();
		readonly Dictionary<ContiguousPathSet, object> _adjacent = new Dictionary<ContiguousPathSet, object>();
		readonly List<Crewman> _crewPresent = new List<Crewman>();
		readonly List<BaseAmmoStorage> _ammoSuppliers = new List<BaseAmmoStorage>();

		public ContiguousPathSet(int contiguityNum, Part firstPart) {
			CrewPresent = _crewPresent.AsReadOnly();
			AmmoSuppliers = _ammoSuppliers.AsReadOnly();
			ContiguityNumber = contiguityNum;
			// Bounds is seeded from the first part before AddPart, so BoundRects grows from a real
			// rectangle.
			Bounds = firstPart.Rect;
			((PathContiguityManager.IHiddenContiguousPathSetMethods)this).AddPart(firstPart);
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public IEnumerator<Part> GetEnumerator() {
			return _parts.GetEnumerator();
		}

		void PathContiguityManager.IHiddenContiguousPathSetMethods.AddPart(Part part) {
			if (part == null) {
				throw new ArgumentNullException("part");
			}
			_parts.Add(part);
			Bounds = IntRect.BoundRects(Bounds, part.Rect);
			// Copies only the crew already inside the part; later arrivals come through
			// OnCrewmanEntered.
			_crewPresent.AddRange(part.CrewPresent);
			// Only storages whose rules supply ammo are cached, and each one is read once when its
			// part joins.
			_ammoSuppliers.AddRange(part.GetComponents<BaseAmmoStorage>().Where(c => c.Rules.SuppliesAmmo));
			part.CrewmanEntered += OnCrewmanEntered;
			part.CrewmanLeft += OnCrewmanLeft;
		}

		void PathContiguityManager.IHiddenContiguousPathSetMethods.ClearParts() {
			foreach (var part in this) {
				part.CrewmanEntered -= OnCrewmanEntered;
				part.CrewmanLeft -= OnCrewmanLeft;
			}
			_crewPresent.Clear();
			_ammoSuppliers.Clear();
			// Adjacency and Bounds are left as they were; CombineSets reads AdjacentSets after
			// this call.
			_parts.Clear();
		}

		void PathContiguityManager.IHiddenContiguousPathSetMethods.AddAdjacentSet(ContiguousPathSet set) {
			if (set == null) {
				throw new ArgumentNullException("set");
			}
			_adjacent[set] = null;
		}

		void PathContiguityManager.IHiddenContiguousPathSetMethods.RemoveAdjacentSet(ContiguousPathSet set) {
			if (set == null) {
				throw new ArgumentNullException("set");
			}
			_adjacent.Remove(set);
		}

		void PathContiguityManager.IHiddenContiguousPathSetMethods.SetContiguityNumber(int contiguityNum) {
			ContiguityNumber = contiguityNum;
		}

		void OnCrewmanEntered(Crewman c) {
			_crewPresent.Add(c);
		}

		void OnCrewmanLeft(Crewman c) {
			// List.Remove drops only the first matching entry.
			_crewPresent.Remove(c);
		}
	}
}
