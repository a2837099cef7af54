/*
 * Groups ship parts into one set, keeping the union of their rectangles, the crew standing on
 * them, the ammo-supplying storage they hold, links to neighbouring sets and a contiguity number.
 * Every change goes through explicitly implemented
 * PathContiguityManager.IHiddenContiguousPathSetMethods members, so only code holding the set
 * through that interface can add or clear parts, link sets or renumber. The crew list stays
 * current because AddPart subscribes to each part's enter and leave events and ClearParts
 * unsubscribes them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Halfling.Geometry;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Ammo;

namespace ZennoVik.Ships.Crew.Pathing
{
    internal class ContiguousPathSet : IEnumerable<Part>, PathContiguityManager.IHiddenContiguousPathSetMethods
    {
        private readonly List<Part> _parts = new List<Part>();

        /// <summary>
        /// A HashSet, so linking the same neighbour twice keeps one entry and removing an unlinked
        /// one does nothing.
        /// </summary>
        private readonly HashSet<ContiguousPathSet> _adjacent = new HashSet<ContiguousPathSet>();

        private int _contiguityNum;
        private IntRect _bounds;

        private readonly List<Crewman> _crewPresent = new List<Crewman>();
        private readonly List<AmmoStorage> _ammoSuppliers = new List<AmmoStorage>();

        public int Count
        {
            get
            {
                return (_parts.Count);
            }
        }

        /// <summary>
        /// Yields through an iterator so callers can read the neighbours but never reach the
        /// HashSet itself; changing links while a caller is still enumerating makes the HashSet
        /// enumerator throw.
        /// </summary>
        public IEnumerable<ContiguousPathSet> AdjacentSets
        {
            get
            {
                foreach (ContiguousPathSet set in _adjacent)
                {
                    yield return (set);
                }
            }
        }

        public int ContiguityNumber
        {
            get
            {
                return (_contiguityNum);
            }
        }

        public IntRect Bounds
        {
            get
            {
                return (_bounds);
            }
        }

        /// <summary>
        /// A list of all crewmen located on parts in this set.
        /// </summary>
        public ReadOnlyCollection<Crewman> CrewPresent
        { get; private set; }

        /// <summary>
        /// Filled only in AddPart, and only with storage whose rules have SuppliesAmmo set.
        /// </summary>
        public ReadOnlyCollection<AmmoStorage> AmmoSuppliers
        { get; private set; }

        public ContiguousPathSet(int contiguityNum, Part firstPart)
        {
            this.CrewPresent = _crewPresent.AsReadOnly();
            this.AmmoSuppliers = _ammoSuppliers.AsReadOnly();
            this._contiguityNum = contiguityNum;
            // Bounds start at the first part's rectangle before AddPart runs, so the union there
            // begins from that rectangle rather than from the field's default value.
            this._bounds = firstPart.Rect;
            ((PathContiguityManager.IHiddenContiguousPathSetMethods)this).AddPart(firstPart);
        }


        IEnumerator IEnumerable.GetEnumerator()
        {
            return (GetEnumerator());
        }

        public IEnumerator<Part> GetEnumerator()
        {
            return (_parts.GetEnumerator());
        }

        /// <summary>
        /// Crew already on the part are copied in once; after that the subscribed handlers add and
        /// remove crewmen as they move.
        /// </summary>
        void PathContiguityManager.IHiddenContiguousPathSetMethods.AddPart(Part part)
        {
            if (part == null)
            {
                throw new ArgumentNullException("part");
            }
            _parts.Add(part);
            this._bounds = this._bounds.Union(part.Rect);
            _crewPresent.AddRange(part.CrewPresent);
            _ammoSuppliers.AddRange(part.GetComponents<AmmoStorage>().Where(c => c.Rules.SuppliesAmmo));

            part.CrewmanEntered += OnCrewmanEntered;
            part.CrewmanLeft += OnCrewmanLeft;
        }

        void PathContiguityManager.IHiddenContiguousPathSetMethods.ClearParts()
        {
            // Handlers are detached while _parts still lists the parts; clearing it first would
            // leave those parts calling into this set.
            foreach (Part part in this)
            {
                part.CrewmanEntered -= OnCrewmanEntered;
                part.CrewmanLeft -= OnCrewmanLeft;
            }

            _crewPresent.Clear();
            _ammoSuppliers.Clear();
            _parts.Clear();
        }

        void PathContiguityManager.IHiddenContiguousPathSetMethods.AddAdjacentSet(ContiguousPathSet set)
        {
            if (set == null)
            {
                throw new ArgumentNullException("set");
            }
            _adjacent.Add(set);
        }

        void PathContiguityManager.IHiddenContiguousPathSetMethods.RemoveAdjacentSet(ContiguousPathSet set)
        {
            if (set == null)
            {
                throw new ArgumentNullException("set");
            }
            _adjacent.Remove(set);
        }

        void PathContiguityManager.IHiddenContiguousPathSetMethods.SetContiguityNumber(int num)
        {
            this._contiguityNum = num;
        }

        private void OnCrewmanEntered(Crewman c)
        {
            _crewPresent.Add(c);
        }

        private void OnCrewmanLeft(Crewman c)
        {
            // List.Remove drops only the first matching entry and ignores a crewman that is not
            // listed.
            _crewPresent.Remove(c);
        }
    }
}
