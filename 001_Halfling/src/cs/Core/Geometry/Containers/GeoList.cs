using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Geometry.Containers
{
    /// <summary>
    /// A <see cref="List{T}"/> with extended utility for <see cref="Geo{TObj, TPos}"/> objects.
    /// </summary>
    /// <typeparam name="TObj">The type of the object to store.</typeparam>
    /// <typeparam name="TPos">The type of position for the object to store.</typeparam>
    /// <remarks>Provides utility for adding multiple <see cref="Geo{TObj, TPos}"/> objects to a collection, and querying
    /// types of positonned geo containers.</remarks>
    public partial class GeoList<TObj, TPos> : List<Geo<TObj, TPos>>, ICollection<Geo<TObj, TPos>> where TPos : IShape
    {
        /// <summary>
        /// Gets whether or not this list is read only.
        /// </summary>
        bool ICollection<Geo<TObj, TPos>>.IsReadOnly => false;

        /// <summary>
        /// Gets an enumerator which iterates over all the object of this geo list.
        /// </summary>
        public IEnumerable<TObj> Objects => GetObjects();

        /// <summary>
        /// Gets an enumerator which iterates over all the positions of this geo list.
        /// </summary>
        public IEnumerable<TPos> Positions => GetPositions();

        public GeoList() : base()
        {
            _tester = ShapeTester<IShape, TPos>.Default;
        }

        public GeoList(IEnumerable<Geo<TObj, TPos>> collection) : base(collection)
        {
            _tester = ShapeTester<IShape, TPos>.Default;
        }

        public GeoList(int capacity) : base(capacity)
        {
            _tester = ShapeTester<IShape, TPos>.Default;
        }

        public GeoList(IShapeTester<IShape, TPos> tester) : base()
        {
            if (tester is null)
                throw new ArgumentNullException(nameof(tester));
            _tester = tester;
        }

        public GeoList(IEnumerable<Geo<TObj, TPos>> collection, IShapeTester<IShape, TPos> tester) : base(collection)
        {
            if (tester is null)
                throw new ArgumentNullException(nameof(tester));
            _tester = tester;
        }

        public GeoList(int capacity, IShapeTester<IShape, TPos> tester) : base(capacity)
        {
            if (tester is null)
                throw new ArgumentNullException(nameof(tester));
            _tester = tester;
        }

        #region Element manipulation

        /// <summary>
        /// Adds a <see cref="Geo{TObj, TPos}"/> to this list, constructing it from the specified
        /// object and position.
        /// </summary>
        /// <param name="obj">The object to add to this list.</param>
        /// <param name="pos">The positional shape containing the object.</param>
        /// <param name="layer">An integer between 0 and 31, inclusive, indicating what layer the geo resides in.</param>
        public void Add(TObj obj, TPos pos, int layer = 0) => Add(new Geo<TObj, TPos>(obj, pos, layer));

        /// <summary>
        /// Inserts a <see cref="Geo{TObj, TPos}"/> into this list at the given index constructing it from the specified
        /// object and position.
        /// </summary>
        /// <param name="index">The index to insert the <see cref="Geo{TObj, TPos}"/> at.</param>
        /// <param name="obj">The object to add to this list.</param>
        /// <param name="pos">The positional shape containing the object.</param>
        /// <param name="layer">An integer between 0 and 31, inclusive, indicating what layer the geo resides in.</param>
        public void Insert(int index, TObj obj, TPos pos, int layer = 0) => Insert(index, new Geo<TObj, TPos>(obj, pos, layer));

        /// <summary>
        /// Removes the <see cref="Geo{TObj, TPos}"/> with the given object and position
        /// from this lis if it exists.
        /// </summary>
        /// <param name="obj">The object to remove.</param>
        /// <param name="pos">The position fo the object to remove.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for the item to remove.</param>
        /// <returns>True if the value was found and removed, false otherwise.</returns>
        public bool Remove(TObj obj, TPos pos, uint layerMask = 0xFFFFFFFFU)
        {
            int index = IndexOf(obj, pos, layerMask);
            if (index >= 0)
            {
                RemoveAt(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the first occurance of the given object from
        /// this list, if it exists.
        /// </summary>
        /// <param name="obj">The object to remove.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for the item to remove.</param>
        /// <returns>True if the value was found and removed, false otherwise.</returns>
        public bool RemoveObject(TObj obj, uint layerMask = 0xFFFFFFFFU)
        {
            int index = IndexOfObject(obj, layerMask);
            if (index >= 0)
            {
                RemoveAt(index);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Removes the first occurance of the given position from
        /// this list, if it exists.
        /// </summary>
        /// <param name="pos">The position to remove.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for the item to remove.</param>
        /// <returns>True if the value was found and removed, false otherwise.</returns>
        public bool RemovePosition(TPos pos, uint layerMask = 0xFFFFFFFFU)
        {
            int index = IndexOfPosition(pos, layerMask);
            if (index >= 0)
            {
                RemoveAt(index);
                return true;
            }
            return false;
        }

        #endregion

        #region Utility functions

        /// <summary>
        /// Determines whether the <see cref="Geo{TObj, TPos}"/> container with
        /// the given object and position is in this list.
        /// </summary>
        /// <param name="obj">The object to search for.</param>
        /// <param name="pos">The position of the object to search for.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for the item to determine if the item is contained.</param>
        /// <returns>True if the Geo item with the give object and position 
        /// is contained in this GeoList, false otherwise.</returns>
        public bool Contains(TObj obj, TPos pos, uint layerMask = 0xFFFFFFFFU) => IndexOf(obj, pos, layerMask) >= 0;
        
        /// <summary>
        /// Determines whether according to an object the <see cref="Geo{TObj, TPos}"/> container
        /// with the given object is in this list.
        /// </summary>
        /// <param name="obj">The object to search for.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for the item to determine if the item is contained.</param>
        /// <returns>True if the Geo item with the given object is contained in 
        /// this GeoList, false otherwise.</returns>
        public bool ContainsObject(TObj obj, uint layerMask = 0xFFFFFFFFU) => IndexOfObject(obj, layerMask) >= 0;
        
        /// <summary>
        /// Determines whether according to a position the <see cref="Geo{TObj, TPos}"/>
        /// container with the given position is in this list.
        /// </summary>
        /// <param name="pos">The position to search for.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for the item to determine if the item is contained.</param>
        /// <returns>True if the Geo item with the given position is contained
        /// in this GeoList, false otherwise.</returns>
        public bool ContainsPosition(TPos pos, uint layerMask = 0xFFFFFFFFU) => IndexOfPosition(pos, layerMask) >= 0;
        
        /// <summary>
        /// Determines the index of the <see cref="Geo{TObj, TPos}"/> container with 
        /// the given object and position is in this list.
        /// </summary>
        /// <param name="obj">The object to search for.</param>
        /// <param name="pos">The position of the object to search for.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for the item to determine the index of.</param>
        /// <returns>The index of the Geo item with the given object and position, or -1 if
        /// no such item exists in this GeoList.</returns>
        public int IndexOf(TObj obj, TPos pos, uint layerMask = 0xFFFFFFFFU)
        {
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask))
                {
                    if (geo.Object.Equals(obj))
                    {
                        if (geo.Position.Equals(pos))
                        {
                            return i;
                        }
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Determines the index of the first occurrence of an object in this GeoList.
        /// </summary>
        /// <param name="obj">The object to search for.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for the item to determine the index of.</param>
        /// <returns>The index of the first Geo item with the given object, or -1 if
        /// no such item exists in this GeoList.</returns>
        public int IndexOfObject(TObj obj, uint layerMask = 0xFFFFFFFFU)
        {
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask))
                {
                    if (geo.Object.Equals(obj))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Determines the index of the first occurrence of a position in this GeoList.
        /// </summary>
        /// <param name="pos">The position to search for.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for the item to determine the index of.</param>
        /// <returns>The index of the first Geo item with the given position, or -1 if
        /// no such item exists in this GeoList.</returns>
        public int IndexOfPosition(TPos pos, uint layerMask = 0xFFFFFFFFU)
        {
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask))
                {
                    if (geo.Position.Equals(pos))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Determinnes all geo objects in this list.
        /// </summary>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for the items to retrieve.</param>
        /// <returns>An aggregate enumerator of Geos retrieved from the list.</returns>
        public IEnumerable<Geo<TObj, TPos>> GetGeos(uint layerMask = 0xFFFFFFFFU)
        {
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask))
                {
                    yield return geo;
                }
            }
        }

        /// <summary>
        /// Gets the geos in this list and adds them to the given collection.
        /// </summary>
        /// <param name="geos">The collection to add the geo objects to.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for the items to retrieve.</param>
        public void GetGeos(ICollection<Geo<TObj, TPos>> geos, uint layerMask = 0xFFFFFFFFU)
        {
            if (geos is null)
                throw new ArgumentNullException(nameof(geos));
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask))
                {
                    geos.Add(geo);
                }
            }
        }

        /// <summary>
        /// Gets an aggregate enumerator of objects in this list.
        /// </summary>
        /// <returns>The aggregate enumerator of objects in this list.</returns>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for the items to retrieve.</param>
        public IEnumerable<TObj> GetObjects(uint layerMask = 0xFFFFFFFFU)
        {
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask))
                {
                    yield return geo.Object;
                }
            }
        }

        /// <summary>
        /// Gets the geo objects in this list and adds their objects to the given collection.
        /// </summary>
        /// <param name="objects">The collection to add the geo objects to.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for the items to retrieve.</param>
        public void GetObjects(ICollection<TObj> objects, uint layerMask = 0xFFFFFFFFU)
        {
            if (objects is null)
                throw new ArgumentNullException(nameof(objects));
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask))
                {
                    objects.Add(geo.Object);
                }
            }
        }

        /// <summary>
        /// Gets an aggregate enumerator of positions in this list.
        /// </summary>
        /// <returns>The aggregate enumerator of positions in this list.</returns>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for the items to retrieve.</param>
        public IEnumerable<TPos> GetPositions(uint layerMask = 0xFFFFFFFFU)
        {
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask))
                {
                    yield return geo.Position;
                }
            }
        }

        /// <summary>
        /// Gets the geo objects in this list and adds their positions to the given collection.
        /// </summary>
        /// <param name="positions">The collection to add the geo objects to.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for the items to retrieve.</param>
        public void GetPositions(ICollection<TPos> positions, uint layerMask = 0xFFFFFFFFU)
        {
            if (positions is null)
                throw new ArgumentNullException(nameof(positions));
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask))
                {
                    positions.Add(geo.Position);
                }
            }
        }

        #endregion

        #region Positions checking functions

        /// <summary>
        /// Finds and yields an aggregate enumerator of <see cref="Geo{TObj, TPos}"/> containers
        /// which are at the given <see cref="IShape"/> search parameter.
        /// </summary>
        /// <param name="search">The shape to search for.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for Geos at the given search.</param>
        /// <returns>An enumaerator of Geos which are at the given search shape.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindAt(IShape search, uint layerMask = 0xFFFFFFFFU)
        {
            return from geo in this where geo.MatchesLayerMask(layerMask) && _tester.SearchEqualsPos(search, geo.Position) select geo;
        }

        /// <summary>
        /// Finds and adds the <see cref="Geo{TObj, TPos}"/> containers in this GeoList
        /// which are at the given <see cref="IShape"/> search parameter.
        /// </summary>
        /// <param name="search">The shape to search for.</param>
        /// <param name="found">The collection in which to add the found <see cref="Geo{TObj, TPos}"/> containers.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for Geos at the given search.</param>
        public void FindAt(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = 0xFFFFFFFFU)
        {
            if (found is null)
                throw new ArgumentNullException(nameof(found));
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && _tester.SearchEqualsPos(search, geo.Position))
                {
                    found.Add(geo);
                }
            }
        }

        /// <summary>
        /// Determines if a <see cref="Geo{TObj, TPos}"/> container is at the given
        /// <see cref="IShape"/> search.
        /// </summary>
        /// <param name="search">The shape to search for.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for Geos at the given search.</param>
        /// <returns>True if a <see cref="Geo{TObj, TPos}"/> container is at the given shape search,
        /// false otherwise.</returns>
        public bool HasAt(IShape search, uint layerMask = 0xFFFFFFFFU)
        {
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && _tester.SearchEqualsPos(search, geo.Position))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds and yields an aggregate enumerator of <see cref="Geo{TObj, TPos}"/> containers
        /// which are within the boundaries of the given <see cref="IShape"/> search parameter.
        /// </summary>
        /// <param name="search">The shape to search within.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for Geos within the given search.</param>
        /// <returns>An enumaerator of Geos which are within the bounds of the given search shape.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindWithin(IShape search, uint layerMask = 0xFFFFFFFFU)
        {
            return from geo in this where geo.MatchesLayerMask(layerMask) && _tester.SearchContainsPos(search, geo.Position) select geo;
        }

        /// <summary>
        /// Finds and adds the <see cref="Geo{TObj, TPos}"/> containers in this GeoList
        /// which are within the boundaries of the given <see cref="IShape"/> search parameter.
        /// </summary>
        /// <param name="search">The shape to search within.</param>
        /// <param name="found">The collection in which to add the found <see cref="Geo{TObj, TPos}"/> containers.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for Geos within the given search.</param>
        public void FindWithin(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = 0xFFFFFFFFU)
        {
            if (found is null)
                throw new ArgumentNullException(nameof(found));
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && _tester.SearchContainsPos(search, geo.Position))
                {
                    found.Add(geo);
                }
            }
        }

        /// <summary>
        /// Determines if a <see cref="Geo{TObj, TPos}"/> container is within the boundaries of the given
        /// <see cref="IShape"/> search.
        /// </summary>
        /// <param name="search">The shape to search within.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for Geos within the given search.</param>
        /// <returns>True if a <see cref="Geo{TObj, TPos}"/> container is within the bounds of the given shape search,
        /// false otherwise.</returns>
        public bool HasWithin(IShape search, uint layerMask = 0xFFFFFFFFU)
        {
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && _tester.SearchContainsPos(search, geo.Position))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds and yields an aggregate enumerator of <see cref="Geo{TObj, TPos}"/> containers
        /// which contain the given <see cref="IShape"/> search parameter.
        /// </summary>
        /// <param name="search">The shape to search within.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for Geos within the given search.</param>
        /// <returns>An enumaerator of Geos which contain the given search shape.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindContains(IShape search, uint layerMask = 0xFFFFFFFFU)
        {
            return from geo in this where geo.MatchesLayerMask(layerMask) && _tester.PosContainsSearch(geo.Position, search) select geo;
        }

        /// <summary>
        /// Finds and adds the <see cref="Geo{TObj, TPos}"/> containers in this GeoList
        /// which contain the given <see cref="IShape"/> search parameter.
        /// </summary>
        /// <param name="search">The shape to search within.</param>
        /// <param name="found">The collection in which to add the found <see cref="Geo{TObj, TPos}"/> containers.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for Geos within the given search.</param>
        public void FindContains(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = 0xFFFFFFFFU)
        {
            if (found is null)
                throw new ArgumentNullException(nameof(found));
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && _tester.PosContainsSearch(geo.Position, search))
                {
                    found.Add(geo);
                }
            }
        }

        /// <summary>
        /// Determines if a <see cref="Geo{TObj, TPos}"/> container contains of the given
        /// <see cref="IShape"/> search.
        /// </summary>
        /// <param name="search">The shape to search within.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search the given search shape.</param>
        /// <returns>True if a <see cref="Geo{TObj, TPos}"/> container is contains the given shape search,
        /// false otherwise.</returns>
        public bool HasContains(IShape search, uint layerMask = 0xFFFFFFFFU)
        {
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && _tester.PosContainsSearch(geo.Position, search))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds and yields an aggregate enumerator of <see cref="Geo{TObj, TPos}"/> containers
        /// which overlap with the given <see cref="IShape"/> search parameter.
        /// </summary>
        /// <param name="search">The shape to search within.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for Geos which intersect the given search.</param>
        /// <returns>An enumaerator of Geos which are intersected by with the given search shape.</returns>
        public IEnumerable<Geo<TObj, TPos>> FindIntersectsWith(IShape search, uint layerMask = 0xFFFFFFFFU)
        {
            return from geo in this where geo.MatchesLayerMask(layerMask) && _tester.SearchIntersectsWithPos(search, geo.Position) select geo;
        }

        /// <summary>
        /// Finds and adds the <see cref="Geo{TObj, TPos}"/> containers in this GeoList
        /// which overlap with the given <see cref="IShape"/> search parameter.
        /// </summary>
        /// <param name="search">The shape to search within.</param>
        /// <param name="found">The collection in which to add the found <see cref="Geo{TObj, TPos}"/> containers.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for Geos which intersect the given search.</param>
        public void FindIntersectsWith(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = 0xFFFFFFFFU)
        {
            if (found is null)
                throw new ArgumentNullException(nameof(found));
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && _tester.SearchIntersectsWithPos(search, geo.Position))
                {
                    found.Add(geo);
                }
            }
        }

        /// <summary>
        /// Determines if a <see cref="Geo{TObj, TPos}"/> container intersects with of the given
        /// <see cref="IShape"/> search.
        /// </summary>
        /// <param name="search">The shape to search against.</param>
        /// <param name="layerMask">A 32-bit unsigned integer where each bit represents a layer.
        /// Indicates which layers to search for Geos which intersect the given search.</param>
        /// <returns>True if a <see cref="Geo{TObj, TPos}"/> container is intersected by the given shape search,
        /// false otherwise.</returns>
        public bool HasIntersectsWith(IShape search, uint layerMask = 0xFFFFFFFFU)
        {
            for (int i = 0; i < Count; ++i)
            {
                Geo<TObj, TPos> geo = this[i];
                if (geo.MatchesLayerMask(layerMask) && _tester.SearchIntersectsWithPos(search, geo.Position))
                {
                    return true;
                }
            }
            return false;
        }

        #endregion
    }
}
