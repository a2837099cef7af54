using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Scene.Dim2;

using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Ammo;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ZennoVik.Ships.Crew.Pathing {
	internal class PathContiguityManager : ShipComponent, IEnumerable<ContiguousPathSet> {
		const int IDEAL_SET_WIDTH = 10;
		const int IDEAL_SET_HEIGHT = 10;

		bool _checkContiguity;

		readonly HashSet<Part> _partsNeedingSets = new HashSet<Part>();
		readonly HashSet<ContiguousPathSet> _contiguitySets = new HashSet<ContiguousPathSet>();
		int _contiguityNum = int.MinValue;

		public int SetCount {
			get { return _contiguitySets.Count; }
		}

		public PathContiguityManager(Ship ship) {
			UpdateBucket = UpdateBuckets.PathContiguity;
			ship.Parts.PartAdded += OnPartAdded;
			ship.Parts.PartRemoving += OnPartRemoving;
			ship.Doors.DoorAdded += OnDoorModified;
			ship.Doors.DoorRemoved += OnDoorModified;
		}

		public void UpdateContiguity() {
			if (!_checkContiguity) {
				return;
			}
			_checkContiguity = false;

			ProcessPartsNeedingSets();

			//Do the contiguity search.
			using (var allSets = Halfling.Pooling.TempHashSet<ContiguousPathSet>.Alloc())
			using (var queue = Halfling.Pooling.TempQueue<ContiguousPathSet>.Alloc()) {
				foreach (var set in _contiguitySets) {
					allSets.Add(set);
				}
				while (allSets.Count > 0) {
					//this is a contiguous search, so always go up on the search number.
					_contiguityNum++;
					queue.Enqueue(allSets.First());
					while (queue.Count > 0) {
						var curSet = queue.Dequeue();
						if (curSet.ContiguityNumber != _contiguityNum) {
							allSets.Remove(curSet);
							((IHiddenContiguousPathSetMethods)curSet).SetContiguityNumber(_contiguityNum);
							foreach (var adjSet in curSet.AdjacentSets) {
								queue.Enqueue(adjSet);
							}
						}
					}
				}
			}
		}

		public IEnumerator<ContiguousPathSet> GetEnumerator() {
			return _contiguitySets.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator() {
			return GetEnumerator();
		}

		public IEnumerable<Crewman> SearchCrewFrom(IntVector2D searchOrigin, int maxSearchIterations = int.MaxValue) {
			var p = Ship.Parts[searchOrigin, PartRectType.Normal];
			if (p == null) {
				return Enumerable.Empty<Crewman>();
			}
			return SearchCrewFrom(p, maxSearchIterations);
		}

		public IEnumerable<Crewman> SearchCrewFrom(Part searchOrigin, int maxSearchIterations = int.MaxValue) {
			if (searchOrigin == null) {
				throw new ArgumentNullException("searchOrigin");
			}
			var set = searchOrigin.ContiguousPathSet;
			if (set == null) { //part does not belong to any set, it is not walkthrough-able so no one is going to ner it.
				return Enumerable.Empty<Crewman>();
			}
			return SearchCrewFrom(set, maxSearchIterations);
		}

		public IEnumerable<Crewman> SearchCrewFrom(ContiguousPathSet searchOrigin, int maxSearchIterations = int.MaxValue) {
			foreach (var set in SearchSetsFrom(searchOrigin, maxSearchIterations)) {
				for (int i = 0; i < set.CrewPresent.Count; i++) {
					yield return set.CrewPresent[i];
				}
			}
		}

		public IEnumerable<BaseAmmoStorage> SearchAmmoSuppliersFrom(IntVector2D searchOrigin, int maxSearchIterations = int.MaxValue) {
			var p = Ship.Parts[searchOrigin, PartRectType.Normal];
			if (p == null) {
				return Enumerable.Empty<BaseAmmoStorage>();
			}
			return SearchAmmoSuppliersFrom(p, maxSearchIterations);
		}

		public IEnumerable<BaseAmmoStorage> SearchAmmoSuppliersFrom(Part searchOrigin, int maxSearchIterations = int.MaxValue) {
			if (searchOrigin == null) {
				throw new ArgumentNullException("searchOrigin");
			}
			var set = searchOrigin.ContiguousPathSet;
			if (set == null) { //part does not belong to any set, it is not walkthrough-able so no one is going to ner it.
				return Enumerable.Empty<BaseAmmoStorage>();
			}
			return SearchAmmoSuppliersFrom(set, maxSearchIterations);
		}

		public IEnumerable<BaseAmmoStorage> SearchAmmoSuppliersFrom(ContiguousPathSet searchOrigin, int maxSearchIterations = int.MaxValue) {
			foreach (var set in SearchSetsFrom(searchOrigin, maxSearchIterations)) {
				for (int i = 0; i < set.AmmoSuppliers.Count; i++) {
					yield return set.AmmoSuppliers[i];
				}
			}
		}

		public IEnumerable<Part> SearchPartsFrom(IntVector2D searchOrigin, int maxSearchIterations = int.MaxValue) {
			var p = Ship.Parts[searchOrigin, PartRectType.Normal];
			if (p == null) {
				return Enumerable.Empty<Part>();
			}
			return SearchPartsFrom(p, maxSearchIterations);
		}

		public IEnumerable<Part> SearchPartsFrom(Part searchOrigin, int maxSearchIterations = int.MaxValue) {
			if (searchOrigin == null) {
				throw new ArgumentNullException("searchOrigin");
			}
			var set = searchOrigin.ContiguousPathSet;
			if (set == null) { //part does not belong to any set, it is not walkthrough-able so no one is going to ner it.
				return Enumerable.Empty<Part>();
			}
			return SearchPartsFrom(set, maxSearchIterations);
		}

		public IEnumerable<Part> SearchPartsFrom(ContiguousPathSet searchOrigin, int maxSearchIterations = int.MaxValue) {
			foreach (var set in SearchSetsFrom(searchOrigin, maxSearchIterations)) {
				foreach (var p in set) {
					yield return p;
				}
			}
		}

		public IEnumerable<ContiguousPathSet> SearchSetsFrom(IntVector2D searchOrigin, int maxSearchIterations = int.MaxValue) {
			var p = Ship.Parts[searchOrigin, PartRectType.Normal];
			if (p == null) {
				return Enumerable.Empty<ContiguousPathSet>();
			}
			return SearchSetsFrom(p, maxSearchIterations);
		}

		public IEnumerable<ContiguousPathSet> SearchSetsFrom(Part searchOrigin, int maxSearchIterations = int.MaxValue) {
			if (searchOrigin == null) {
				throw new ArgumentNullException("searchOrigin");
			}
			var set = searchOrigin.ContiguousPathSet;
			if (set == null) { //part does not belong to any set, it is not walkthrough-able so no one is going to ner it.
				return Enumerable.Empty<ContiguousPathSet>();
			}
			return SearchSetsFrom(set, maxSearchIterations);
		}

		public IEnumerable<ContiguousPathSet> SearchSetsFrom(ContiguousPathSet searchOrigin, int maxSearchIterations = int.MaxValue) {
			if (searchOrigin == null) {
				throw new ArgumentNullException("searchOrigin");
			}
			using (var sets = Halfling.Pooling.TempHashSet<ContiguousPathSet>.Alloc())
			using (var queue = Halfling.Pooling.TempQueue<ContiguousPathSet>.Alloc()) {
				sets.Add(searchOrigin);
				queue.Enqueue(searchOrigin);
				while (queue.Count > 0) {
					var parent = queue.Dequeue();
					yield return parent;
					foreach (var set in parent.AdjacentSets) {
						if (!sets.Contains(set)) {
							sets.Add(set);
							queue.Enqueue(set);
						}
					}
				}
			}
		}

		void OnPartAdded(Part part) {
			if (part.GetCrewSpeedFactor(0f) > 0f) { //skip out on adding it if crew cannot walk around it.
				_partsNeedingSets.Add(part);
				_checkContiguity = true;
			}
		}

		void OnPartRemoving(Part part) {
			var set = part.ContiguousPathSet;
			if (set != null) {
				foreach (var p in set) {
					p.ContiguousPathSet = null;
					if (p != part) {
						_partsNeedingSets.Add(p);
					}
				}
				foreach (var adjSet in set.AdjacentSets) {
					((IHiddenContiguousPathSetMethods)adjSet).RemoveAdjacentSet(set);
				}
				_contiguitySets.Remove(set);
				((IHiddenContiguousPathSetMethods)set).ClearParts();
				_checkContiguity = true;
			} else {
				_partsNeedingSets.Remove(part);
				//otherwise it already had its set removed.
			}
		}

		void OnDoorModified(Parts.Doors.Door door) {
			var p1 = Ship.Parts[door.Location.Cell, PartRectType.Normal];
			var p2 = Ship.Parts[door.Location.OppositeCell, PartRectType.Normal];
			//once a part (a crewwalkable part) is removed we are assured that the "rest" of the part is crew walkable.
			//similarly when a door is added normally there should not be a wall between the two parts, so we dont need
			//to check this case.
			//Any other time doors need to be updated when crew walkability of parts is changed but that handled elsewhere.
			if (p1 != null) {
				OnPartRemoving(p1);
			}
			if (p2 != null) {
				OnPartRemoving(p2);
			}
			if (p1 != null) {
				OnPartAdded(p1);
			}
			if (p2 != null) {
				OnPartAdded(p2);
			}
		}

		protected override void Update(SceneRoot root) {
			if (!Game.Clock.Paused) {
				UpdateContiguity();
			}
		}

		void ProcessPartsNeedingSets() {
			foreach (var p in _partsNeedingSets) {
				using (var set = Halfling.Pooling.TempHashSet<ContiguousPathSet>.Alloc()) {
					foreach (var neighbor in p.GetAdjacentCells(PartRectType.Normal, AdjacencyFlags.Sides)) {
						var part = Ship.Parts[neighbor, Parts.PartRectType.Normal];
						if (part != null && !p.IsWalledAgainst(part, neighbor)) {
							var neighborSet = part.ContiguousPathSet;
							if (neighborSet != null) {
								set.Add(neighborSet);
							}
						}
					}
					ContiguousPathSet bestSet = null;
					foreach (var neighborSet in set) {
						var pRect = p.Rect;
						if (neighborSet.Bounds.Width >= IDEAL_SET_WIDTH) {
							if (pRect.Left < neighborSet.Bounds.Left) { continue; }
							if (pRect.Right > neighborSet.Bounds.Right) { continue; }
						}
						if (neighborSet.Bounds.Height >= IDEAL_SET_HEIGHT) {
							if (pRect.Top < neighborSet.Bounds.Top) { continue; }
							if (pRect.Bottom > neighborSet.Bounds.Bottom) { continue; }
						}
						if (bestSet == null || neighborSet.Count < bestSet.Count) {
							bestSet = neighborSet;
						}
					}
					if (bestSet == null) {
						bestSet = new ContiguousPathSet(_contiguityNum, p);
						_contiguitySets.Add(bestSet);
					} else {
						((IHiddenContiguousPathSetMethods)bestSet).AddPart(p);
					}
					p.ContiguousPathSet = bestSet;
					foreach (var neighborSet in set) {
						if (neighborSet != bestSet) { //neighbor will have a set.
							//we are trying to avoid "too large" sets as it will slow down pathing/updating. Otherwise we
							//boudn rects and see if the set is "smaller" than our ideal set size, in which case we combine them.
							//The idea behind bounding rects is just to avoid sets that "go around" an area inefficiently,
							//i.e. the set dimentions are "ridiculously" disproportionate.
							var rect = IntRect.BoundRects(bestSet.Bounds, neighborSet.Bounds);
							if (rect.Width <= IDEAL_SET_WIDTH && rect.Height <= IDEAL_SET_HEIGHT) {
								CombineSets(bestSet, neighborSet);
							} else {
								((IHiddenContiguousPathSetMethods)neighborSet).AddAdjacentSet(bestSet);
								((IHiddenContiguousPathSetMethods)bestSet).AddAdjacentSet(neighborSet);
							}
						}
					}
				}
			}
			_partsNeedingSets.Clear();
		}

		void CombineSets(ContiguousPathSet set1, ContiguousPathSet set2) {
			foreach (var p in set2) {
				((IHiddenContiguousPathSetMethods)set1).AddPart(p);
				p.ContiguousPathSet = set1;
			}
			((IHiddenContiguousPathSetMethods)set2).ClearParts();
			foreach (var adjSet in set2.AdjacentSets) {
				((IHiddenContiguousPathSetMethods)set1).AddAdjacentSet(adjSet);
				((IHiddenContiguousPathSetMethods)adjSet).AddAdjacentSet(set1);
				((IHiddenContiguousPathSetMethods)adjSet).RemoveAdjacentSet(set2);
			}
			_contiguitySets.Remove(set2);
		}

		public interface IHiddenContiguousPathSetMethods {
			void AddPart(Part part);
			void ClearParts();
			void AddAdjacentSet(ContiguousPathSet set);
			void RemoveAdjacentSet(ContiguousPathSet set);
			void SetContiguityNumber(int contiguityNum);
		}
	}
}
