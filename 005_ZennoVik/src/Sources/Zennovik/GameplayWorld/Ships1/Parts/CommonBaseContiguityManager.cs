/*
 * Groups a ship's parts into sets of side-adjacent parts, links neighboring sets into a graph, and
 * uses that graph to decide whether every part is connected. Rules based on a 10-by-10 cell
 * bounding box limit how far each set grows. Parts-manager events queue added parts, dissolve the
 * set of a removed part and flag a recheck. Each update runs only while the component is owned and
 * the clock is unpaused; it places queued parts into sets, then floods the graph from the origin
 * part and stamps a new contiguity number on every set it reaches. Sets left with an older number
 * are discontiguous, and subclasses react through HandleDiscontiguity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Random;

namespace ZennoVik.Ships.Parts
{
    internal abstract class CommonBaseContiguityManager<TPart, TSet> : ShipComponent, IEnumerable<ContiguousPartsSet<TPart>> where TPart : CommonBasePart where TSet : ContiguousPartsSet<TPart>
    {
        #region Interface

        public int SetCount { get { return _contiguitySets.Count; } }

        public TPart ContiguityOrigin { get; private set; }

        public int ContiguityNumber { get; private set; }

        public bool IsContiguous { get; private set; }

        /// <summary>
        /// Yields the parts of every set the last flood did not reach. Parts still waiting for a
        /// set are not yielded, so the result is only current after UpdateContiguity has run since
        /// the last add or remove.
        /// </summary>
        public IEnumerable<TPart> DiscontiguousParts
        {
            get
            {
                foreach (TSet set in _contiguitySets)
                    if (set.ContiguityNumber != ContiguityNumber)
                        foreach (TPart part in set)
                            yield return part;
            }
        }

        #endregion

        protected abstract TSet CreateSet(int contiguityNum, TPart firstPart);
        #region Implementation

        private readonly CommonBasePartsManager<TPart> _partsManager;
        /// <summary>
        /// Parts that were added, or orphaned when their set was dissolved, and still need a set;
        /// ProcessPartsNeedingSets drains this list.
        /// </summary>
        private readonly List<TPart> _partsNeedingSets = new List<TPart>();
        /// <summary>
        /// Every live set; each processed part maps to one of these through _setsByPart.
        /// </summary>
        private readonly HashSet<TSet> _contiguitySets = new HashSet<TSet>();
        private readonly Dictionary<TPart, TSet> _setsByPart = new Dictionary<TPart, TSet>();

        #region FillSetsHash

        /// <summary>
        /// A set at least this wide, or tall, only accepts parts lying inside its current
        /// horizontal, or vertical, bounds. Two sets merge only when their union fits within both
        /// limits.
        /// </summary>
        private const int IDEAL_SET_WIDTH = 10, IDEAL_SET_HEIGHT = 10;
        /// <summary>
        /// Scratch collection of neighbor sets for the part being placed. Being static, it is
        /// shared by every manager with the same type arguments, and it is cleared after each part.
        /// </summary>
        private static readonly HashSet<TSet> _tempSetsHash = new HashSet<TSet>();

        #endregion
        /// <summary>
        /// Set by part additions and removals; cleared when UpdateContiguity runs the check or when
        /// MarkAsContiguous is called.
        /// </summary>
        private bool _checkContiguity;

        /// <summary>
        /// Returns null for a part that has no set yet, such as one added since the last update.
        /// </summary>
        public TSet GetSet(TPart part)
        {
            if (part == null)
                throw new ArgumentNullException("part");

            TSet result;
            _setsByPart.TryGetValue(part, out result);
            return result;
        }

        public IEnumerable<TSet> GetAllSets()
        {
            foreach (TSet set in _contiguitySets)
                yield return set;
        }

        /// <summary>
        /// A part with no set, whether pending or unknown, counts as contiguous; otherwise its
        /// set's stamp is compared with the current number.
        /// </summary>
        public bool IsPartContiguous(TPart part)
        {
            TSet set;
            return (!_setsByPart.TryGetValue(part, out set) || set.ContiguityNumber == ContiguityNumber);
        }

        #region Contiguity Testing

        private static readonly Queue<TSet> _tempSetsQueue = new Queue<TSet>();
        public void UpdateContiguity()
        {
            if (_checkContiguity)
            {
                _checkContiguity = false;
                // Pending parts must be placed before the flood, or the _setsByPart lookups below
                // for the origin or first part could fail.
                ProcessPartsNeedingSets();

                // Bumping the counter makes every old stamp stale at once. Sets created just above
                // carry the previous number; on the first check, for example, they hold
                // Int32.MinValue while the counter becomes MinValue+1, so they count as unreached
                // until the flood stamps them.
                ContiguityNumber++;
                // The flood starts from the origin part if one is set, else from the first part
                // the parts manager enumerates. With no parts nothing is queued and 0 equals Count
                // 0, so an empty ship is contiguous.
                if (ContiguityOrigin != null)
                    _tempSetsQueue.Enqueue(_setsByPart[ContiguityOrigin]);
                else if (_partsManager.Count > 0)
                    _tempSetsQueue.Enqueue(_setsByPart[_partsManager.First()]);

                int testedParts = 0;
                while (_tempSetsQueue.Count > 0)
                {
                    TSet set = _tempSetsQueue.Dequeue();
                    // A set can be queued once per neighbor; the stamp check turns later visits
                    // into no-ops, so each set's parts are counted once.
                    if (set.ContiguityNumber != ContiguityNumber)
                    {
                        ((IHiddenContiguousPartsSetMethods)set).SetContiguityNumber(ContiguityNumber);
                        testedParts += set.Count;
                        foreach (var adjacentSet in set.AdjacentSets)
                        {
                            TSet adjacentTSet = (TSet)adjacentSet;
                            _tempSetsQueue.Enqueue(adjacentTSet);
                        }
                    }
                }
                // For example, if 12 parts exist but the reached sets hold 9, IsContiguous becomes
                // false.
                IsContiguous = testedParts == _partsManager.Count;
            }
        }

        #endregion

        #region Drawing

        /// <summary>
        /// Draws each set as semi-transparent quads of one random color in the node's world space,
        /// then restores the previous transform. The fixed seed 0 repeats the same color sequence
        /// each call, as long as the sets enumerate in the same order.
        /// </summary>
        public void DrawContiguousSetOverlays()
        {
            Matrix lastTransform = App.Renderer.WorldTransform;
            App.Renderer.WorldTransform = Node.WorldTransform;
            Rand rand = new Rand(0);
            App.Renderer.SetToMaterial(null);
            Color overlayColor;
            foreach (ContiguousPartsSet<TPart> set in _contiguitySets)
            {
                overlayColor = new Color(rand.Single(), rand.Single(), rand.Single(), 0.8f);
                foreach (TPart part in set)
                {
                    Quad quad = new Quad(part.Rect, overlayColor);
                    App.Renderer.Draw(ref quad);
                }
            }
            App.Renderer.WorldTransform = lastTransform;
        }

        #endregion

        #endregion

        #region Implementation

        /// <summary>
        /// The counter starts at Int32.MinValue, and IsContiguous starts true before any part
        /// exists. The two event subscriptions keep the sets in step with the parts manager.
        /// </summary>
        protected CommonBaseContiguityManager(CommonBasePartsManager<TPart> partsManager, bool enableNetworking = false)
            : base(enableNetworking)
        {
            if (partsManager == null)
                throw new ArgumentNullException("partsManager");

            ContiguityNumber = Int32.MinValue;
            IsContiguous = true;
            _partsManager = partsManager;
            _partsManager.PartAdded += OnPartAdded;
            _partsManager.PartRemoving += OnPartRemoving;
        }

        /// <summary>
        /// An empty cell yields an empty sequence instead of an error.
        /// </summary>
        public IEnumerable<TPart> SearchPartsFrom(IntVector2D searchOrigin, int maxSearchIterations = Int32.MaxValue)
        {
            TPart cell = _partsManager[searchOrigin];
            if (cell == null)
                return Halfling.Collections.EmptyEnumerable<TPart>.Instance;

            return SearchPartsFrom(cell, maxSearchIterations);
        }
        /// <summary>
        /// A part without a set yet, such as one added since the last update, yields an empty
        /// sequence.
        /// </summary>
        public IEnumerable<TPart> SearchPartsFrom(TPart searchOrigin, int maxSearchIterations = Int32.MaxValue)
        {
            if (searchOrigin == null)
                throw new ArgumentNullException("searchOrigin");

            TSet set;
            if (!_setsByPart.TryGetValue(searchOrigin, out set))
                return Halfling.Collections.EmptyEnumerable<TPart>.Instance;

            return SearchPartsFrom(set, maxSearchIterations);
        }
        /// <summary>
        /// Flattens the breadth-first set walk into the parts of each set, in visit order.
        /// </summary>
        public IEnumerable<TPart> SearchPartsFrom(ContiguousPartsSet<TPart> searchOrigin, int maxSearchIterations = Int32.MaxValue)
        {
            foreach (TSet searchedSet in SearchSetsFrom(searchOrigin, maxSearchIterations))
                foreach (TPart part in searchedSet)
                    yield return part;
        }

        public IEnumerable<ContiguousPartsSet<TPart>> SearchSetsFrom(IntVector2D searchOrigin, int maxSearchIterations = Int32.MaxValue)
        {
            TPart cell = _partsManager[searchOrigin];
            if (cell == null)
                return Halfling.Collections.EmptyEnumerable<ContiguousPartsSet<TPart>>.Instance;

            return SearchSetsFrom(cell, maxSearchIterations);
        }
        public IEnumerable<ContiguousPartsSet<TPart>> SearchSetsFrom(TPart searchOrigin, int maxSearchIterations = Int32.MaxValue)
        {
            if (searchOrigin == null)
                throw new ArgumentNullException("searchOrigin");

            TSet set;
            if (!_setsByPart.TryGetValue(searchOrigin, out set))
                return Halfling.Collections.EmptyEnumerable<ContiguousPartsSet<TPart>>.Instance;

            return SearchSetsFrom(set, maxSearchIterations);
        }
        /// <summary>
        /// Breadth-first walk over the adjacency graph that yields the origin first. Sets are
        /// marked as searched when queued, so each is yielded once. Because this is an iterator,
        /// the null check only throws once enumeration starts.
        /// </summary>
        public IEnumerable<ContiguousPartsSet<TPart>> SearchSetsFrom(ContiguousPartsSet<TPart> searchOrigin, int maxSearchIterations = Int32.MaxValue)
        {
            if (searchOrigin == null)
                throw new ArgumentNullException("searchOrigin");

            HashSet<ContiguousPartsSet<TPart>> searched = new HashSet<ContiguousPartsSet<TPart>>();
            searched.Add(searchOrigin);
            Queue<ContiguousPartsSet<TPart>> searchQueue = new Queue<ContiguousPartsSet<TPart>>();
            searchQueue.Enqueue(searchOrigin);
            while (searchQueue.Count > 0)
            {
                ContiguousPartsSet<TPart> searchingSet = searchQueue.Dequeue();
                ContiguousPartsSet<TPart> returningSet = searchingSet;
                yield return returningSet;
                foreach (ContiguousPartsSet<TPart> adjacentSet in searchingSet.AdjacentSets)
                {
                    if (!searched.Contains(adjacentSet))
                    {
                        searched.Add(adjacentSet);
                        searchQueue.Enqueue(adjacentSet);
                    }
                }
            }
        }

        #region Part Addition/Removal

        /// <summary>
        /// The first added part whose rules mark it as a contiguity origin becomes the origin;
        /// later ones are ignored while an origin is set. The part waits in _partsNeedingSets until
        /// the next UpdateContiguity.
        /// </summary>
        private void OnPartAdded(TPart part)
        {
            if (ContiguityOrigin == null && part.Rules.IsContiguityOrigin)
                ContiguityOrigin = part;
            _partsNeedingSets.Add(part);
            _checkContiguity = true;
        }
        /// <summary>
        /// The removed part's whole set is dissolved rather than split. Every other member is
        /// requeued to be placed again, and the set is unlinked from its neighbors, dropped and
        /// emptied. A part removed before it got a set is just taken off the pending list.
        /// </summary>
        private void OnPartRemoving(TPart part)
        {
            TSet set;
            if (_setsByPart.TryGetValue(part, out set))
            {
                foreach (TPart curPart in set)
                {
                    _setsByPart.Remove(curPart);
                    if (curPart != part)
                        _partsNeedingSets.Add(curPart);
                }

                foreach (var adjacentSet in set.AdjacentSets)
                {
                    TSet adjacentTSet = (TSet)adjacentSet;
                    ((IHiddenContiguousPartsSetMethods)adjacentTSet).RemoveAdjacentSet(set);
                }
                _contiguitySets.Remove(set);
                ((IHiddenContiguousPartsSetMethods)set).ClearParts();
            }
            else
                _partsNeedingSets.Remove(part);

            // Without an origin, the next flood starts from the first remaining part.
            if (ContiguityOrigin == part)
                ContiguityOrigin = null;
            
            _checkContiguity = true;
        }
        #endregion

        /// <summary>
        /// While the parts stay disconnected, HandleDiscontiguity runs on every qualifying update,
        /// not once, unless a subclass calls MarkAsContiguous.
        /// </summary>
        protected override void Update(Halfling.Scene.Dim2.SceneRoot root)
        {
            if (IsOwned && !GameRoot.Clock.Paused)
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
        /// Forces the contiguous state and drops any pending recheck; parts still waiting for sets
        /// stay queued until a later change flags a check.
        /// </summary>
        protected void MarkAsContiguous()
        {
            IsContiguous = true;
            _checkContiguity = false;
        }

        /// <summary>
        /// Places pending parts one at a time in list order. For each part it collects the sets of
        /// its side neighbors, joins the smallest acceptable one or creates a new set, then merges
        /// or links the remaining neighbor sets with it.
        /// </summary>
        void ProcessPartsNeedingSets()
        {
            foreach (TPart curPart in _partsNeedingSets)
            {
                // Neighbors still pending have no set and are skipped here; they link to this
                // part's set when their own turn comes.
                foreach (IntVector2D adjacentCell in curPart.GetAdjacentCells(AdjacencyFlags.Sides))
                {
                    TPart cell = _partsManager[adjacentCell];
                    if (cell != null)
                    {
                        TSet set;
                        if (_setsByPart.TryGetValue(cell, out set))
                            _tempSetsHash.Add(set);
                    }
                }

                TSet combinedSet = default(TSet);
                foreach (TSet set in _tempSetsHash)
                {
                    // Wide sets do not widen further: a set 12 cells wide skips any part reaching
                    // past its left or right edge, and the same rule applies vertically below.
                    if (set.Bounds.Width >= IDEAL_SET_WIDTH)
                    {
                        IntRect curRec = curPart.Rect;
                        if (curRec.Left < set.Bounds.Left)
                            continue;
                        curRec = curPart.Rect;
                        if (curRec.Right > set.Bounds.Right)
                            continue;
                    }
                    if (set.Bounds.Height >= IDEAL_SET_HEIGHT)
                    {
                        IntRect curRec = curPart.Rect;
                        if (curRec.Top < set.Bounds.Top)
                            continue;
                        curRec = curPart.Rect;
                        if (curRec.Bottom > set.Bounds.Bottom)
                            continue;
                    }
                    // Among acceptable sets, the one with the fewest parts wins; ties keep
                    // whichever the hash set enumerates first.
                    if (combinedSet == null || set.Count < combinedSet.Count)
                        combinedSet = set;
                }
                // With no acceptable neighbor, the part starts a new set stamped with the current
                // number.
                if (combinedSet == null)
                {
                    combinedSet = CreateSet(ContiguityNumber, curPart);
                    _contiguitySets.Add(combinedSet);
                }
                else
                    ((IHiddenContiguousPartsSetMethods)combinedSet).AddPart(curPart);
                // Dictionary.Add throws if the part already has a set, so a part must not be
                // pending twice.
                _setsByPart.Add(curPart, combinedSet);

                foreach (TSet seenSet in _tempSetsHash)
                {
                    if (seenSet != combinedSet)
                    {
                        // For example, neighbor sets whose union is 9 by 6 are merged, while a
                        // union 11 by 4 only links the two sets as mutual neighbors so the flood
                        // can cross between them.
                        IntRect bounds = combinedSet.Bounds.Union(seenSet.Bounds);
                        if (bounds.Width <= IDEAL_SET_WIDTH && bounds.Height <= IDEAL_SET_HEIGHT)
                            CombineSets(combinedSet, seenSet);
                        else
                        {
                            ((IHiddenContiguousPartsSetMethods)seenSet).AddAdjacentSet(combinedSet);
                            ((IHiddenContiguousPartsSetMethods)combinedSet).AddAdjacentSet(seenSet);
                        }
                    }
                }
                // Emptied per part so the next part starts with a fresh neighbor collection.
                _tempSetsHash.Clear();
            }
            _partsNeedingSets.Clear();
        }
        /// <summary>
        /// Moves every part of set2 into set1 and repoints their lookups. It then hands set2's
        /// neighbors to set1, unlinks set2 from them, and drops it; set1 keeps its own stamp.
        /// </summary>
        void CombineSets(TSet set1, TSet set2)
        {
            foreach (TPart part in set2)
            {
                ((IHiddenContiguousPartsSetMethods)set1).AddPart(part);
                _setsByPart[part] = set1;
            }
            ((IHiddenContiguousPartsSetMethods)set2).ClearParts();

            foreach (var adjacentSet in set2.AdjacentSets)
            {
                TSet adjacentTSet = (TSet)adjacentSet;
                ((IHiddenContiguousPartsSetMethods)set1).AddAdjacentSet(adjacentTSet);
                ((IHiddenContiguousPartsSetMethods)adjacentTSet).AddAdjacentSet(set1);
                ((IHiddenContiguousPartsSetMethods)adjacentTSet).RemoveAdjacentSet(set2);
            }

            _contiguitySets.Remove(set2);
        }

        #endregion

        #region IEnumerable Implementation

        /// <summary>
        /// Enumerates the same live sets as GetAllSets.
        /// </summary>
        public System.Collections.Generic.IEnumerator<ContiguousPartsSet<TPart>> GetEnumerator()
        {
            return _contiguitySets.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region IHiddenContiguousPartsSetMethods

        /// <summary>
        /// Interface that designates methods to be available to only the CommonBaseContiguityManager class.
        /// </summary>
        public interface IHiddenContiguousPartsSetMethods
        {
            void AddPart(TPart part);
            void ClearParts();
            void AddAdjacentSet(ContiguousPartsSet<TPart> set);
            void RemoveAdjacentSet(ContiguousPartsSet<TPart> set);

            /// <summary>
            /// UpdateContiguity calls this to stamp each set reached by the flood.
            /// </summary>
            void SetContiguityNumber(int num);
        }

        #endregion
    }
}
