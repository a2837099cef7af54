/*
 * Groups a parts manager's parts into sets and answers whether every part is connected to a chosen
 * origin part. Sets are kept near 10×10 in extent and are linked to the neighbouring sets they
 * touch by a side. PartAdded and PartRemoving events only queue parts and mark the manager dirty.
 * On an unpaused Update, UpdateContiguity first assigns queued parts to sets, then walks the set
 * graph breadth-first from the origin's set, stamping each visited set with a fresh
 * ContiguityNumber. Sets left with an older stamp are the disconnected ones, and the
 * HandleDiscontiguity hook then runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Pooling;
using Halfling.Scene.Dim2;

namespace ZennoVik.Ships.Parts
{
	/// <summary>
	/// Contiguity algorithm is used to make sure that the player is building the ships out of connected parts that make sense.
	/// </summary>
	abstract class CommonBaseContiguityManager<TPart, TSet> : ShipComponent, IEnumerable<ContiguousPartsSet<TPart>>
		where TPart : CommonBasePart
		where TSet : ContiguousPartsSet<TPart>
	{
		/// <summary>
		/// Limits how far a set may grow. Two sets merge only if their combined bounds fit within
		/// 10×10. An adjacent set already at least this wide only accepts parts that lie inside its
		/// horizontal extent, and the same applies vertically.
		/// </summary>
		private const int IDEAL_SET_WIDTH = 10;
		private const int IDEAL_SET_HEIGHT = 10;

		private readonly CommonBasePartsManager<TPart> _partsManager;
		private readonly List<TPart> _partsNeedingSets = new List<TPart>();
		private readonly HashSet<TSet> _contiguitySets = new HashSet<TSet>();
		/// <summary>
		/// Maps every part that has been placed in a set. Parts still in _partsNeedingSets are
		/// absent from it.
		/// </summary>
		private readonly Dictionary<TPart, TSet> _setsByPart = new Dictionary<TPart, TSet>();

		/// <summary>
		/// Dirty flag set by either event, so UpdateContiguity does no work when nothing has
		/// changed.
		/// </summary>
		private bool _checkContiguity;
		/// <summary>
		/// Gets an incrementing number used to determine if parts are contiguous with
		/// Each part and contiguity set gets a number, only stores the current number.
		/// </summary>
		public int ContiguityNumber { get; private set; } = int.MinValue;
		/// <summary>
		/// Gets the number of sets that exist, regardless of whether they're contiguous.
		/// </summary>
		public int SetCount => _contiguitySets.Count;
		public bool IsContiguous { get; private set; } = true;
		public TPart ContiguityOrigin { get; private set; }
		/// <summary>
		/// A set counts as discontiguous when the last walk did not restamp it with the current
		/// number.
		/// </summary>
		public IEnumerable<TPart> DiscontiguousParts
		{
			get
			{
				foreach (var set in _contiguitySets.Where(s => s.ContiguityNumber != ContiguityNumber))
					foreach (var part in set)
						yield return part;
			}
		}

		protected CommonBaseContiguityManager(CommonBasePartsManager<TPart> partsManager)
		{
			if (partsManager == null)
				throw new ArgumentNullException("partsManager");

			_partsManager = partsManager;
			_partsManager.PartAdded += OnPartAdded;
			_partsManager.PartRemoving += OnPartRemoving;
		}

		public TSet GetSet(TPart part)
		{
			if (part == null)
				throw new ArgumentNullException("part");

			TSet set;
			_setsByPart.TryGetValue(part, out set);
			return set;
		}
		public IEnumerable<TSet> GetAllSets()
		{
			foreach (var set in _contiguitySets)
				yield return set;
		}
		/// <summary>
		/// A part with no set yet, for example one added since the last update, reports as
		/// contiguous.
		/// </summary>
		public bool IsPartContiguous(TPart part)
		{
			TSet set;
			if (!_setsByPart.TryGetValue(part, out set))
				return true;

			return (set.ContiguityNumber == ContiguityNumber);
		}

		public void UpdateContiguity()
		{
			if (!_checkContiguity)
				return;
			_checkContiguity = false;

			using (var setsQueue = TempQueue<TSet>.Alloc())
			{
				// Must run before the walk. Otherwise the _setsByPart lookups for a new origin or
				// first part would throw.
				ProcessPartsNeedingSets();

				// Bumping the counter invalidates every earlier stamp without touching each set.
				// Sets created in the step above receive the pre-increment number, so they also
				// start unvisited.
				ContiguityNumber++;
				if (ContiguityOrigin != null)
					setsQueue.Enqueue(_setsByPart[ContiguityOrigin]);
				else if (_partsManager.Count > 0)
					setsQueue.Enqueue(_setsByPart[_partsManager.First()]);

				int contiguousSetsPartCount = 0;
				while (setsQueue.Count > 0)
				{
					var set = setsQueue.Dequeue();
					// A set can be enqueued once from each neighbour, so only its first dequeue
					// counts.
					if (set.ContiguityNumber != ContiguityNumber)
					{
						((IHiddenContiguousPartsSetMethods)set).SetContiguityNumber(ContiguityNumber);
						contiguousSetsPartCount += set.Count;

						foreach (var adjSet in set.AdjacentSets)
						{
							var adjsetCast = (TSet)adjSet;
							setsQueue.Enqueue(adjsetCast);
						}
					}
				}

				// Compares part counts rather than set counts. With no parts, 0 == 0 and the
				// result is contiguous.
				IsContiguous = (contiguousSetsPartCount == _partsManager.Count);
			}
		}

		public IEnumerator<ContiguousPartsSet<TPart>> GetEnumerator()
		{
			return _contiguitySets.GetEnumerator();
		}
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		public IEnumerable<TPart> SearchPartsFrom(IntVector2D searchOrigin, int maxSearchIterations = int.MaxValue)
		{
			var part = _partsManager[searchOrigin, PartRectType.Physical];
			return (part != null) ? SearchPartsFrom(part, maxSearchIterations) : Enumerable.Empty<TPart>();
		}
		public IEnumerable<TPart> SearchPartsFrom(TPart searchOrigin, int maxSearchIterations = int.MaxValue)
		{
			if (searchOrigin == null)
				throw new ArgumentNullException("searchOrigin");

			TSet set;
			return _setsByPart.TryGetValue(searchOrigin, out set) ?
				SearchPartsFrom(set, maxSearchIterations) :
				Enumerable.Empty<TPart>();
		}
		public IEnumerable<TPart> SearchPartsFrom(ContiguousPartsSet<TPart> searchOrigin, int maxSearchIterations = int.MaxValue)
		{
			return SearchSetsFrom(searchOrigin, maxSearchIterations).SelectMany(s => (TSet)s);
		}
		public IEnumerable<ContiguousPartsSet<TPart>> SearchSetsFrom(IntVector2D searchOrigin, int maxSearchIterations = int.MaxValue)
		{
			var part = _partsManager[searchOrigin, PartRectType.Physical];
			return (part != null) ? SearchSetsFrom(part, maxSearchIterations) : Enumerable.Empty<ContiguousPartsSet<TPart>>();
		}
		public IEnumerable<ContiguousPartsSet<TPart>> SearchSetsFrom(TPart searchOrigin, int maxSearchIterations = int.MaxValue)
		{
			if (searchOrigin == null)
				throw new ArgumentNullException("searchOrigin");

			TSet set;
			return _setsByPart.TryGetValue(searchOrigin, out set) ?
				SearchSetsFrom(set, maxSearchIterations) :
				Enumerable.Empty<ContiguousPartsSet<TPart>>();
		}
		/// <summary>
		/// Lazy breadth-first walk. The hash set stops a set from being yielded twice when several
		/// neighbours link to it.
		/// </summary>
		public IEnumerable<ContiguousPartsSet<TPart>> SearchSetsFrom(ContiguousPartsSet<TPart> searchOrigin, int maxSearchIterations = int.MaxValue)
		{
			if (searchOrigin == null)
				throw new ArgumentNullException("searchOrigin");

			var tempSetsHash = new HashSet<ContiguousPartsSet<TPart>>();
			tempSetsHash.Add(searchOrigin);
			var tempSetsQueue = new Queue<ContiguousPartsSet<TPart>>();
			tempSetsQueue.Enqueue(searchOrigin);
			while (tempSetsQueue.Count > 0)
			{
				var set = tempSetsQueue.Dequeue();
				yield return set;

				foreach (var adjSet in set.AdjacentSets)
				{
					if (!tempSetsHash.Contains(adjSet))
					{
						tempSetsHash.Add(adjSet);
						tempSetsQueue.Enqueue(adjSet);
					}
				}
			}
		}
		/// <summary>
		/// Answers whether removing the part would split its side neighbours from one another. With
		/// fewer than two neighbours, nothing can split. Otherwise a search starts at the first
		/// neighbour with the part itself pre-marked as searched, and it succeeds once every other
		/// neighbour has been reached. For neighbours A, B and C, the search starts at A and
		/// returns true only after reaching both B and C.
		/// </summary>
		public bool CheckContiguityForHypotheticalRemoval(TPart part)
		{
			if (part == null)
				throw new ArgumentNullException("part");

			var adjacentParts = new List<TPart>(_partsManager.GetAdjacentParts(part.PhysicalRect, PartRectType.Physical, AdjacencyFlags.Sides));
			if (adjacentParts.Count < 2)
				return true;

			var searchedParts = new HashSet<TPart>();
			searchedParts.Add(part);
			var partsToSearch = new Queue<TPart>();

			part = adjacentParts[0];
			adjacentParts.RemoveAt(0);
			searchedParts.Add(part);
			partsToSearch.Enqueue(part);

			while (partsToSearch.Count > 0)
			{
				part = partsToSearch.Dequeue();
				foreach (var adjPart in _partsManager.GetAdjacentParts(part.PhysicalRect, PartRectType.Physical, AdjacencyFlags.Sides))
				{
					if (searchedParts.Add(adjPart))
					{
						adjacentParts.Remove(adjPart);
						if (adjacentParts.Count == 0)
							return true;
						partsToSearch.Enqueue(adjPart);
					}
				}
			}
			// The search ran out of parts before reaching every neighbour, so removal would
			// disconnect them.
			return false;
		}

		private void OnPartAdded(TPart part)
		{
			// Only the first part added whose rules flag it as an origin becomes the origin, while
			// the origin slot is empty.
			if (ContiguityOrigin == null && part.Rules.IsContiguityOrigin)
				ContiguityOrigin = part;

			_partsNeedingSets.Add(part);
			_checkContiguity = true;
		}
		/// <summary>
		/// The removed part's whole set is dissolved, because removing it may split that set. Its
		/// other members are queued to be regrouped on the next update, and neighbouring sets drop
		/// their links to it.
		/// </summary>
		private void OnPartRemoving(TPart part)
		{
			TSet set;
			if (_setsByPart.TryGetValue(part, out set))
			{
				foreach (var removedPart in set)
				{
					_setsByPart.Remove(removedPart);
					if (removedPart != part)
						_partsNeedingSets.Add(removedPart);
				}

				foreach (var adjSet in set.AdjacentSets)
				{
					var adjSetCast = (TSet)adjSet;
					((IHiddenContiguousPartsSetMethods)adjSetCast).RemoveAdjacentSet(set);
				}
				_contiguitySets.Remove(set);

				((IHiddenContiguousPartsSetMethods)set).ClearParts();
			}
			else
				_partsNeedingSets.Remove(part);

			if (ContiguityOrigin == part)
				ContiguityOrigin = null;

			_checkContiguity = true;
		}

		protected override void Update(SceneRoot root)
		{
			if (!Game.Clock.Paused)
			{
				UpdateContiguity();
				if (!IsContiguous)
					HandleDiscontiguity();
			}
		}

		protected virtual void HandleDiscontiguity()
		{
		}

		/// <summary>
		/// Lets a subclass declare the ship contiguous and cancel the pending recheck.
		/// </summary>
		protected void MarkAsContiguous()
		{
			IsContiguous = true;
			_checkContiguity = false;
		}

		private void ProcessPartsNeedingSets()
		{
			foreach (var part in _partsNeedingSets)
			{
				using (var adjSets = TempHashSet<TSet>.Alloc())
				{
					foreach (var cell in part.GetAdjacentCells(PartRectType.Physical, AdjacencyFlags.Sides))
					{
						var adjacentPart = _partsManager[cell, PartRectType.Physical];
						TSet adjacentPartSet;
						if (adjacentPart != null &&
							_setsByPart.TryGetValue(adjacentPart, out adjacentPartSet))
							adjSets.Add(adjacentPartSet);
					}

					//1. Pick the smallest adjacent set (if any)
					TSet set = null;
					// ReSharper disable once LoopCanBeConvertedToQuery
					foreach (var adjSet in adjSets)
					{
						// The part is skipped for an adjacent set when that set is already at
						// least 10 wide and the part extends past its left or right edge. The same
						// rule applies vertically.
						var adjustedBounds = part.PhysicalRect;
						if (adjSet.Bounds.Width >= IDEAL_SET_WIDTH)
						{
							if (adjustedBounds.Left < adjSet.Bounds.Left)
								continue;
							if (adjustedBounds.Right > adjSet.Bounds.Right)
								continue;
						}
						if (adjSet.Bounds.Height >= IDEAL_SET_HEIGHT)
						{
							if (adjustedBounds.Top < adjSet.Bounds.Top)
								continue;
							if (adjustedBounds.Bottom > adjSet.Bounds.Bottom)
								continue;
						}

						// Among the acceptable sets, the one with the fewest parts wins.
						if (set == null || adjSet.Count < set.Count)
							set = adjSet;
					}
					if (set == null)
					{
						// No acceptable neighbour exists, so the part starts a new set of its own.
						set = CreateSet(ContiguityNumber, part);
						_contiguitySets.Add(set);
					}
					else
						((IHiddenContiguousPartsSetMethods)set).AddPart(part);
					_setsByPart.Add(part, set);

					//2. Update set connections if the set got bigger
					foreach (var adjSet in adjSets)
					{
						// Every other touching set is merged into the chosen set if their joint
						// bounds fit in 10×10. Otherwise the two sets are linked in both
						// directions.
						if (adjSet != set)
						{
							var combinedBounds = IntRect.BoundRects(set.Bounds, adjSet.Bounds);
							if (combinedBounds.Width <= IDEAL_SET_WIDTH && combinedBounds.Height <= IDEAL_SET_HEIGHT)
								CombineSets(set, adjSet);
							else
							{
								((IHiddenContiguousPartsSetMethods)adjSet).AddAdjacentSet(set);
								((IHiddenContiguousPartsSetMethods)set).AddAdjacentSet(adjSet);
							}
						}
					}
				}
			}
			_partsNeedingSets.Clear();
		}
		/// <summary>
		/// Moves set2's parts and its adjacency links into set1, then discards set2.
		/// </summary>
		private void CombineSets(TSet set1, TSet set2)
		{
			//1. Move all parts to set1
			foreach (var part in set2)
			{
				((IHiddenContiguousPartsSetMethods)set1).AddPart(part);
				_setsByPart[part] = set1;
			}

			//2. Remove all links to set2
			((IHiddenContiguousPartsSetMethods)set2).ClearParts();
			foreach (var adjSet in set2.AdjacentSets)
			{
				var adjSetCast = (TSet)adjSet;
				((IHiddenContiguousPartsSetMethods)set1).AddAdjacentSet(adjSetCast);
				((IHiddenContiguousPartsSetMethods)adjSetCast).AddAdjacentSet(set1);
				((IHiddenContiguousPartsSetMethods)adjSetCast).RemoveAdjacentSet(set2);
			}

			//3. Remove containing array
			_contiguitySets.Remove(set2);
		}

		protected abstract TSet CreateSet(int contiguityNum, TPart firstPart);

		/// <summary>
		/// Mutators for sets, used only by this manager to keep parts, links and stamps consistent
		/// with its own maps.
		/// </summary>
		public interface IHiddenContiguousPartsSetMethods
		{
			void AddPart(TPart part);
			void ClearParts();

			void AddAdjacentSet(ContiguousPartsSet<TPart> set);
			void RemoveAdjacentSet(ContiguousPartsSet<TPart> set);
			void SetContiguityNumber(int contiguityNum);
		}
	}
}
