using System;
using System.Collections.Generic;
using Halfling.Geometry;

namespace ZennoVik.Ships.Parts
{
    /// <summary>
    /// A set of parts that are connected to each other in such a way
    /// that they can collide with each other.
    /// </summary>
    /// <remarks>
    /// Initializes a new instance of ContiguousPartsSet.
    /// </remarks>
    /// <param name="contiguityNum">Contiguity number of the parts collection.</param>
    /// <param name="firstPart">The first part in the set.</param>
    /// <exception cref="ArgumentNullException">
    /// <paramref name="firstPart"/> is null.
    /// </exception>
    internal class ContiguousPartsSet<TPart>
     : IEnumerable<TPart>,
        CommonBaseContiguityManager<TPart, ContiguousPartsSet<TPart>>.IHiddenContiguousPartsSetMethods
    where
        TPart : CommonBasePart
    {
        public ContiguousPartsSet(int contiguityNum, TPart firstPart)
        {
            _contiguityNum = contiguityNum;
            _bounds = firstPart.Rect;
            ((CommonBaseContiguityManager<TPart, ContiguousPartsSet<TPart>>.IHiddenContiguousPartsSetMethods)this).AddPart(firstPart);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }

        public IEnumerator<TPart> GetEnumerator()
        {
            return _parts.GetEnumerator();
        }

        /// <summary>
        /// Gets the number of parts in the set.
        /// </summary>
        public int Count { get { return _parts.Count; } }

        /// <summary>
        /// Gets the sets of parts that are adjacent to this one.
        /// </summary>
        public IEnumerable<ContiguousPartsSet<TPart>> AdjacentSets
        {
            get
            {
                foreach (ContiguousPartsSet<TPart> set in _adjacent)
                {
                    yield return set;
                }
            }
        }

        /// <summary>
        /// Gets the contiguity number of the set.
        /// </summary>
        public int ContiguityNumber { get { return _contiguityNum; } }

        /// <summary>
        /// Retrieves the area that all parts in the set occupy.
        /// </summary>
        public IntRect Bounds { get { return _bounds; } }

        #region IParts

        void
        CommonBaseContiguityManager<TPart, ContiguousPartsSet<TPart>>
        .IHiddenContiguousPartsSetMethods
        .AddPart(TPart part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }
            _parts.Add(part);
            _bounds = _bounds.Union(part.Rect);
        }

        void
        CommonBaseContiguityManager<TPart, ContiguousPartsSet<TPart>>
        .IHiddenContiguousPartsSetMethods
        .ClearParts()
        {
            _parts.Clear();
        }

        void
        CommonBaseContiguityManager<TPart, ContiguousPartsSet<TPart>>
        .IHiddenContiguousPartsSetMethods
        .AddAdjacentSet(ContiguousPartsSet<TPart> set)
        {
            if (set == null)
            {
                throw new ArgumentNullException("set");
            }
            _adjacent.Add(set);
        }

        void
        CommonBaseContiguityManager<TPart, ContiguousPartsSet<TPart>>
        .IHiddenContiguousPartsSetMethods
        .RemoveAdjacentSet(ContiguousPartsSet<TPart> set)
        {
            if (set == null)
            {
                throw new ArgumentNullException("set");
            }
            _adjacent.Remove(set);
        }

        void
        CommonBaseContiguityManager<TPart, ContiguousPartsSet<TPart>>
        .IHiddenContiguousPartsSetMethods
        .SetContiguityNumber(int num)
        {
            _contiguityNum = num;
        }

        #endregion

        private readonly List<TPart> _parts = new List<TPart>();
        private readonly HashSet<ContiguousPartsSet<TPart>> _adjacent
            = new HashSet<ContiguousPartsSet<TPart>>();
        private int _contiguityNum;
        private IntRect _bounds;
    }
}
