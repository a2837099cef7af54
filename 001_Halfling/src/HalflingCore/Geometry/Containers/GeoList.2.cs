using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Geometry.Containers
{
    /// <summary>
    /// A specialized list for storing objects and their positions in space.
    /// </summary>
    /// <typeparam name="TObj">The object type.</typeparam>
    /// <typeparam name="TPos">The object position type.</typeparam>
    public partial class GeoList<TObj, TPos> : List<Geo<TObj, TPos>>, ICollection<Geo<TObj, TPos>>, IEnumerable where TPos : IShape
    {
        bool ICollection<Geo<TObj, TPos>>.IsReadOnly => false;

        /// <summary>
        /// Retrieves an enumerable for enumerating the objects stored inside this collection.
        /// </summary>
        public IEnumerable<TObj> Objects => this.GetObjects();

        /// <summary>
        /// Retrieves an enumerable for enumerating the object positions stored inside this collection.
        /// </summary>
        public IEnumerable<TPos> Positions => this.GetPositions();


        /// <summary>
        /// Initializes a new <see cref="GeoList{TObj,TPos}"/> using the default tester.
        /// </summary>
        public GeoList()
        {
            this._tester = ShapeTester<IShape, TPos>.Default;
        }

        /// <summary>
        /// Initializes a new <see cref="GeoList{TObj,TPos}"/>
        /// with the specified collection using the default tester.
        /// </summary>
        public GeoList(IEnumerable<Geo<TObj, TPos>> collection) : base(collection)
        {
            this._tester = ShapeTester<IShape, TPos>.Default;
        }

        /// <summary>
        /// Initializes a new <see cref="GeoList{TObj,TPos}"/> with the specified
        /// initial capacity using the default tester.
        /// </summary>
        public GeoList(int capacity) : base(capacity)
        {
            this._tester = ShapeTester<IShape, TPos>.Default;
        }

        /// <summary>
        /// Initializes a new <see cref="GeoList{TObj,TPos}"/> using the specified tester.
        /// </summary>
        public GeoList(IShapeTester<IShape, TPos> tester)
        {
            if (tester is null)
                throw new ArgumentNullException(nameof(tester));

            this._tester = tester;
        }

        /// <summary>
        /// Initializes a new <see cref="GeoList{TObj,TPos}"/> with the specified
        /// collction using the specified tester.
        /// </summary>
        public GeoList(IEnumerable<Geo<TObj, TPos>> collection, IShapeTester<IShape, TPos> tester) : base(collection)
        {
            if (tester is null)
                throw new ArgumentNullException(nameof(tester));

            this._tester = tester;
        }

        /// <summary>
        /// Initializes a new <see cref="GeoList{TObj,TPos}"/> with the specified initial capacity
        /// using the specified tester.
        /// </summary>
        public GeoList(int capacity, IShapeTester<IShape, TPos> tester) : base(capacity)
        {
            if (tester is null)
                throw new ArgumentNullException(nameof(tester));

            this._tester = tester;
        }

        /// <summary>
        /// Adds a new object and its position to this list.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="pos">The object position.</param>
        /// <param name="layer">
        /// The object's layer
        /// (<paramref name="layer"/> must be in the exclusive range of 0 and <c>32</c>).
        /// </param>
        public void Add(TObj obj, TPos pos, int layer = 0) => Add(new Geo<TObj, TPos>(obj, pos, layer));

        /// <summary>
        /// Inserts a new object and its position into this list at the specified index.
        /// </summary>
        /// <param name="index">The index to insert at.</param>
        /// <param name="obj">The object.</param>
        /// <param name="pos">The object position.</param>
        /// <param name="layer">
        /// The object's layer
        /// (<paramref name="layer"/> must be in the exclusive range of 0 and <c>32</c>).
        /// </param>
        public void Insert(int index, TObj obj, TPos pos, int layer = 0) =>
            Insert(index, new Geo<TObj, TPos>(obj, pos, layer));

        /// <summary>
        /// Removes the first matching object from this list.
        /// </summary>
        /// <param name="obj">The object to remove.</param>
        /// <param name="pos">The object's position.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns><c>true</c> if the first matching object was removed; otherwise, <c>false</c>.</returns>
        public bool Remove(TObj obj, TPos pos, uint layerMask = ~0u)
        {
            int i = IndexOf(obj, pos, layerMask);
            if (i >= 0)
            {
                RemoveAt(i);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the first matching object from this list.
        /// </summary>
        /// <param name="obj">The object to remove.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns><c>true</c> if the first matching object was removed; otherwise, <c>false</c>.</returns>
        public bool RemoveObject(TObj obj, uint layerMask = ~0u)
        {
            int i = IndexOfObject(obj, layerMask);
            if (i >= 0)
            {
                RemoveAt(i);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Removes the first matching position from this list.
        /// </summary>
        /// <param name="pos">The object's position to remove.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns><c>true</c> if the first matching position was removed; otherwise, <c>false</c>.</returns>
        public bool RemovePosition(TPos pos, uint layerMask = ~0u)
        {
            int i = IndexOfPosition(pos, layerMask);
            if (i >= 0)
            {
                RemoveAt(i);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks if this collection contains the specified object and its position.
        /// </summary>
        /// <param name="obj">The object to search.</param>
        /// <param name="pos">The position of the object to match.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns><c>true</c> if the collection has the specified object and its position; otherwise, <c>false</c>.</returns>
        public bool Contains(TObj obj, TPos pos, uint layerMask = ~0u) => IndexOf(obj, pos, layerMask) >= 0;

        /// <summary>
        /// Checks if this collection contains the specified object.
        /// </summary>
        /// <param name="obj">The object to search.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns><c>true</c> if the collection contains the specified object; otherwise, <c>false</c>.</returns>
        public bool ContainsObject(TObj obj, uint layerMask = ~0u) => IndexOfObject(obj, layerMask) >= 0;

        /// <summary>
        /// Checks if this collection contains the specified position.
        /// </summary>
        /// <param name="pos">The position of the object to match.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns><c>true</c> if the collection contains the specified position; otherwise, <c>false</c>.</returns>
        public bool ContainsPosition(TPos pos, uint layerMask = ~0u) => IndexOfPosition(pos, layerMask) >= 0;

        /// <summary>
        /// Searches for the object and its position and returns the zero-based index of the first
        /// matching object and position within the entire collection.
        /// </summary>
        /// <param name="obj">The object to search.</param>
        /// <param name="pos">The position of the object to match.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns>
        /// The zero-based index of the first matching object or position within the entire collection,
        /// if found; otherwise, <c>-1</c>.
        /// </returns>
        public int IndexOf(TObj obj, TPos pos, uint layerMask = ~0u)
        {
            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask) &&
                    geo.Object.Equals(obj) && geo.Position.Equals(pos))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Searches for the object and returns the zero-based index of the first
        /// matching object within the entire collection.
        /// </summary>
        /// <param name="obj">The object to search.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns>
        /// The zero-based index of the first matching object within the entire collection,
        /// if found; otherwise, <c>-1</c>.
        /// </returns>
        public int IndexOfObject(TObj obj, uint layerMask = ~0u)
        {
            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && geo.Object.Equals(obj))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Searches for the position and returns the zero-based index of the first
        /// matching position within the entire collection.
        /// </summary>
        /// <param name="pos">The position of the object to match.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns>
        /// The zero-based index of the first matching position within the entire collection,
        /// if found; otherwise, <c>-1</c>.
        /// </returns>
        public int IndexOfPosition(TPos pos, uint layerMask = ~0u)
        {
            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && geo.Position.Equals(pos))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Retrieves the geometric containers contained in this collection.
        /// </summary>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns>An enumerable of geometric containers.</returns>
        public IEnumerable<Geo<TObj, TPos>> GetGeos(uint layerMask = ~0u)
        {
            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask))
                    yield return geo;
            }
        }

        /// <summary>
        /// Retrieves the geometric containers contained in this collection.
        /// </summary>
        /// <param name="geos">
        /// The target collection to add the geometric containers to. This method does not clear
        /// the contents of this collection before adding the geometric containers.
        /// </param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        public void GetGeos(ICollection<Geo<TObj, TPos>> geos, uint layerMask = ~0u)
        {
            if (geos is null)
                throw new ArgumentNullException(nameof(geos));

            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask))
                    geos.Add(geo);
            }
        }

        /// <summary>
        /// Retrieves the objects contained in this collection.
        /// </summary>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns>An enumerable of objects.</returns>
        public IEnumerable<TObj> GetObjects(uint layerMask = ~0u)
        {
            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask))
                    yield return geo.Object;
            }
        }

        /// <summary>
        /// Retrieves the objects contained in this collection.
        /// </summary>
        /// <param name="objects">
        /// The target collection to add the objects to. This method does not clear
        /// the contents of this collection before adding the objects.
        /// </param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        public void GetObjects(ICollection<TObj> objects, uint layerMask = ~0u)
        {
            if (objects is null)
                throw new ArgumentNullException(nameof(objects));

            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask))
                    objects.Add(geo.Object);
            }
        }

        /// <summary>
        /// Retrieves the object positions contained in this collection.
        /// </summary>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns>An enumerable of object positions.</returns>
        public IEnumerable<TPos> GetPositions(uint layerMask = ~0u)
        {
            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask))
                    yield return geo.Position;
            }
        }

        /// <summary>
        /// Retrieves the object positions contained in this collection.
        /// </summary>
        /// <param name="positions">
        /// The target collection to add the object positions to. This method does not clear
        /// the contents of this collection before adding the object positions.
        /// </param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        public void GetPositions(ICollection<TPos> positions, uint layerMask = ~0u)
        {
            if (positions is null)
                throw new ArgumentNullException(nameof(positions));

            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask))
                    positions.Add(geo.Position);
            }
        }


        /// <summary>
        /// Attempts to find collection elements matching the exact search.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns>An enumerable of found objects.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindAt(IShape search, uint layerMask = ~0u) =>
            from geo in this where geo.MatchesLayerMask(layerMask) && this._tester.SearchEqualsPos(search, geo.Position) select geo;

        /// <summary>
        /// Attempts to find collection elements matching the exact search.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <param name="found">The target collection to add the found geometric containers to.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        public void FindAt(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = ~0u)
        {
            if (found is null)
                throw new ArgumentNullException(nameof(found));

            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && this._tester.SearchEqualsPos(search, geo.Position))
                    found.Add(geo);
            }
        }

        /// <summary>
        /// Indicates whether this collection has an exact match.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns><c>true</c> if the collection has an exact match; otherwise, <c>false</c>.</returns>
        public bool HasAt(IShape search, uint layerMask = ~0u)
        {
            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && this._tester.SearchEqualsPos(search, geo.Position))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Attempts to find collection elements that are contained inside the search.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns>An enumerable of found objects.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindWithin(IShape search, uint layerMask = ~0u) =>
            from geo in this where geo.MatchesLayerMask(layerMask) && this._tester.SearchContainsPos(search, geo.Position) select geo;

        /// <summary>
        /// Attempts to find collection elements that are contained inside the search.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <param name="found">The target collection to add the found geometric containers to.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        public void FindWithin(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = ~0u)
        {
            if (found is null)
                throw new ArgumentNullException(nameof(found));

            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && this._tester.SearchContainsPos(search, geo.Position))
                    found.Add(geo);
            }
        }

        /// <summary>
        /// Indicates whether this collection has any contained within the search.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns><c>true</c> if the search contains any in the collection; otherwise, <c>false</c>.</returns>
        public bool HasWithin(IShape search, uint layerMask = ~0u)
        {
            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && this._tester.SearchContainsPos(search, geo.Position))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Attempts to find collection elements that have a position that contains the search.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns>An enumerable of found objects.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindContains(IShape search, uint layerMask = ~0u) =>
            from geo in this where geo.MatchesLayerMask(layerMask) && this._tester.PosContainsSearch(geo.Position, search) select geo;

        /// <summary>
        /// Attempts to find collection elements that have a position that contains the search.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <param name="found">The target collection to add the found geometric containers to.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        public void FindContains(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = ~0u)
        {
            if (found is null)
                throw new ArgumentNullException(nameof(found));

            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && this._tester.PosContainsSearch(geo.Position, search))
                    found.Add(geo);
            }
        }

        /// <summary>
        /// Indicates whether this collection has any positions that contain the search.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns><c>true</c> if any position contains the search; otherwise, <c>false</c>.</returns>
        public bool HasContains(IShape search, uint layerMask = ~0u)
        {
            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && this._tester.PosContainsSearch(geo.Position, search))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Attempts to find collection elements that have a position that intersects the search.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns>An enumerable of found objects.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindIntersectsWith(IShape search, uint layerMask = ~0u) =>
            from geo in this where geo.MatchesLayerMask(layerMask) && this._tester.SearchIntersectsWithPos(search, geo.Position) select geo;

        /// <summary>
        /// Attempts to find collection elements that have a position that intersects the search.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <param name="found">The target collection to add the found geometric containers to.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        public void FindIntersectsWith(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = ~0u)
        {
            if (found is null)
                throw new ArgumentNullException(nameof(found));

            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && this._tester.SearchIntersectsWithPos(search, geo.Position))
                    found.Add(geo);
            }
        }

        /// <summary>
        /// Indicates whether this collection has any positions that intersect the search.
        /// </summary>
        /// <param name="search">The search.</param>
        /// <param name="layerMask">Optionally specify a layer or mask of layers to search.</param>
        /// <returns>
        /// <c>true</c> if the search has intersections with any of the positions
        /// in the collection; otherwise, <c>false</c>.
        /// </returns>
        public bool HasIntersectsWith(IShape search, uint layerMask = ~0u)
        {
            for (int i = 0; i < Count; i++)
            {
                var geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && this._tester.SearchIntersectsWithPos(search, geo.Position))
                    return true;
            }

            return false;
        }
    }
}
