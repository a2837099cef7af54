/*
 * Stores objects paired with a shape position and a layer as Geo entries in a list, and answers
 * equality lookups and spatial queries over them. Equality lookups (IndexOf, Contains, Remove)
 * compare the stored object and position with Equals and return or act on the first match. Spatial
 * queries (Find*) delegate the shape test to the injected tester, so its rules decide what counts
 * as at, within, containing or intersecting. Every lookup also filters through the Geo's layer
 * mask test. Most queries come in pairs: a lazy enumerable, and an overload that appends into a
 * caller-supplied collection.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Halfling.Geometry.Containers {
  /// <summary>
  /// A containter for Geos.
  /// </summary>
  /// <typeparam name="TObj">The type of object to store</typeparam>
  /// <typeparam name="TPos">The type of position to store alongside</typeparam>
  public class GeoList<TObj, TPos> : List<Geo<TObj, TPos>>, IContainer<TObj, TPos> where TPos : IShape {
    /// <summary>
    /// Used only by the Find* methods; the constructors without a tester argument fall back to
    /// ShapeTester&lt;IShape, TPos&gt;.Default, and the others reject null.
    /// </summary>
    readonly IShapeTester<IShape, TPos> _tester;

    /// <summary>
    /// Implemented explicitly so the interface member is satisfied while the list stays writable
    /// through both List and ICollection.
    /// </summary>
    bool ICollection<Geo<TObj, TPos>>.IsReadOnly => false;

    /// <summary>
    /// Both properties call the lazy overloads with the default mask, so each enumeration walks the
    /// list again and sees its current contents.
    /// </summary>
    public IEnumerable<TObj> Objects => GetObjects();
    public IEnumerable<TPos> Positions => GetPositions();

    public GeoList() {
      _tester = ShapeTester<IShape, TPos>.Default;
    }

    public GeoList(IEnumerable<Geo<TObj, TPos>> collection) : base(collection) {
      _tester = ShapeTester<IShape, TPos>.Default;
    }

    public GeoList(int capacity) : base(capacity) {
      _tester = ShapeTester<IShape, TPos>.Default;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GeoList{TObj, TPos}"/> class.
    /// </summary>
    /// <param name="tester">Tester to use when searching for Geos.</param>
    public GeoList(IShapeTester<IShape, TPos> tester) {
      // Checked here because a null tester would only fail later, on the first Find* call.
      if (tester == null) {
        throw new ArgumentNullException("tester");
      }
      _tester = tester;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GeoList{TObj, TPos}"/> class.
    /// </summary>
    /// <param name="collection">Geos to store in the list.</param>
    /// <param name="tester">Tester to use when searching for Geos.</param>
    public GeoList(IEnumerable<Geo<TObj, TPos>> collection, IShapeTester<IShape, TPos> tester) : base(collection) {
      if (tester == null) {
        throw new ArgumentNullException("tester");
      }
      _tester = tester;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="GeoList{TObj, TPos}"/> class.
    /// </summary>
    /// <param name="capacity">Initial capacity of the list.</param>
    /// <param name="tester">Tester to use when searching for Geos.</param>
    public GeoList(int capacity, IShapeTester<IShape, TPos> tester) : base(capacity) {
      if (tester == null) {
        throw new ArgumentNullException("tester");
      }
      _tester = tester;
    }

    /// <summary>
    /// Both helpers wrap the values in a new Geo, putting it on layer 0 unless told otherwise.
    /// </summary>
    public void Add(TObj obj, TPos pos, int layer = 0) => Add(new Geo<TObj, TPos>(obj, pos, layer));

    public void Insert(int index, TObj obj, TPos pos, int layer = 0) => Insert(index, new Geo<TObj, TPos>(obj, pos, layer));

    /// <summary>
    /// Removes only the first Geo matching both object and position under the mask; later
    /// duplicates stay in the list.
    /// </summary>
    public bool Remove(TObj obj, TPos pos, uint layerMask = uint.MaxValue) {
      int index = IndexOf(obj, pos, layerMask);
      if (index >= 0) {
        RemoveAt(index);
        return true;
      }
      return false;
    }

    /// <summary>
    /// Same first-match rule as Remove, with the position ignored.
    /// </summary>
    public bool RemoveObject(TObj obj, uint layerMask = uint.MaxValue) {
      int index = IndexOfObject(obj, layerMask);
      if (index >= 0) {
        RemoveAt(index);
        return true;
      }
      return false;
    }

    public bool RemovePosition(TPos pos, uint layerMask = uint.MaxValue) {
      int index = IndexOfPosition(pos, layerMask);
      if (index >= 0) {
        RemoveAt(index);
        return true;
      }
      return false;
    }

    /// <summary>
    /// The Contains helpers are just the IndexOf scans tested for a non-negative result.
    /// </summary>
    public bool Contains(TObj obj, TPos pos, uint layerMask = uint.MaxValue) => IndexOf(obj, pos, layerMask) >= 0;

    public bool ContainsObject(TObj obj, uint layerMask = uint.MaxValue) => IndexOfObject(obj, layerMask) >= 0;

    public bool ContainsPosition(TPos pos, uint layerMask = uint.MaxValue) => IndexOfPosition(pos, layerMask) >= 0;

    /// <summary>
    /// Linear scan from index 0, so the lowest matching index wins and the cost grows with Count;
    /// returns -1 when nothing matches, including on an empty list.
    /// </summary>
    public int IndexOf(TObj obj, TPos pos, uint layerMask = uint.MaxValue) {
      for (int i = 0; i < Count; i++) {
        var geo = this[i];
        if (geo.MatchesLayerMask(layerMask) && geo.Object.Equals(obj) && geo.Position.Equals(pos)) {
          return i;
        }
      }
      return -1;
    }

    public int IndexOfObject(TObj obj, uint layerMask = uint.MaxValue) {
      for (int i = 0; i < Count; i++) {
        var geo = this[i];
        if (geo.MatchesLayerMask(layerMask) && geo.Object.Equals(obj)) {
          return i;
        }
      }
      return -1;
    }

    public int IndexOfPosition(TPos pos, uint layerMask = uint.MaxValue) {
      for (int i = 0; i < Count; i++) {
        var geo = this[i];
        if (geo.MatchesLayerMask(layerMask) && geo.Position.Equals(pos)) {
          return i;
        }
      }
      return -1;
    }

    /// <summary>
    /// A yield iterator that reads this[i] and Count on each step instead of using the List
    /// enumerator, so it does not throw if the list changes while it is being enumerated.
    /// </summary>
    public IEnumerable<Geo<TObj, TPos>> GetGeos(uint layerMask = uint.MaxValue) {
      for (int i = 0; i < Count; i++) {
        var geo = this[i];
        if (geo.MatchesLayerMask(layerMask)) {
          yield return geo;
        }
      }
    }

    /// <summary>
    /// Appends to the given collection without clearing it, letting callers reuse or merge buffers
    /// across calls.
    /// </summary>
    public void GetGeos(ICollection<Geo<TObj, TPos>> geos, uint layerMask = uint.MaxValue) {
      if (geos == null) {
        throw new ArgumentNullException("geos");
      }
      for (int i = 0; i < Count; i++) {
        var geo = this[i];
        if (geo.MatchesLayerMask(layerMask)) {
          geos.Add(geo);
        }
      }
    }

    /// <summary>
    /// Same indexed iteration as GetGeos, yielding only the stored object of each matching Geo.
    /// </summary>
    public IEnumerable<TObj> GetObjects(uint layerMask = uint.MaxValue) {
      for (int i = 0; i < Count; i++) {
        var geo = this[i];
        if (geo.MatchesLayerMask(layerMask)) {
          yield return geo.Object;
        }
      }
    }

    public void GetObjects(ICollection<TObj> objects, uint layerMask = uint.MaxValue) {
      if (objects == null) {
        throw new ArgumentNullException("objects");
      }
      for (int i = 0; i < Count; i++) {
        var geo = this[i];
        if (geo.MatchesLayerMask(layerMask)) {
          objects.Add(geo.Object);
        }
      }
    }

    /// <summary>
    /// Same pattern again, yielding only the position.
    /// </summary>
    public IEnumerable<TPos> GetPositions(uint layerMask = uint.MaxValue) {
      for (int i = 0; i < Count; i++) {
        var geo = this[i];
        if (geo.MatchesLayerMask(layerMask)) {
          yield return geo.Position;
        }
      }
    }

    public void GetPositions(ICollection<TPos> positions, uint layerMask = uint.MaxValue) {
      if (positions == null) {
        throw new ArgumentNullException("positions");
      }
      for (int i = 0; i < Count; i++) {
        var geo = this[i];
        if (geo.MatchesLayerMask(layerMask)) {
          positions.Add(geo.Position);
        }
      }
    }

    /// <summary>
    /// Lazy LINQ filter over the List enumerator, so unlike GetGeos it throws
    /// InvalidOperationException if the list is modified mid-enumeration; the tester is asked
    /// whether the search shape equals the position.
    /// </summary>
    public IEnumerable<Geo<TObj, TPos>> FindAt(IShape search, uint layerMask = uint.MaxValue) => this.Where(geo => geo.MatchesLayerMask(layerMask) && _tester.SearchEqualsPos(search, geo.Position));

    /// <summary>
    /// Eager counterpart of FindAt; results are appended, and the search shape is passed to the
    /// tester unchecked.
    /// </summary>
    public void FindAt(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue) {
      if (found == null) {
        throw new ArgumentNullException("found");
      }
      for (int i = 0; i < Count; i++) {
        var geo = this[i];
        if (geo.MatchesLayerMask(layerMask) && _tester.SearchEqualsPos(search, geo.Position)) {
          found.Add(geo);
        }
      }
    }

    /// <summary>
    /// Matches Geos whose position the search shape contains, as decided by the tester.
    /// </summary>
    public IEnumerable<Geo<TObj, TPos>> FindWithin(IShape search, uint layerMask = uint.MaxValue) => this.Where(geo => geo.MatchesLayerMask(layerMask) && _tester.SearchContainsPos(search, geo.Position));

    public void FindWithin(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue) {
      if (found == null) {
        throw new ArgumentNullException("found");
      }
      for (int i = 0; i < Count; i++) {
        var geo = this[i];
        if (geo.MatchesLayerMask(layerMask) && _tester.SearchContainsPos(search, geo.Position)) {
          found.Add(geo);
        }
      }
    }

    /// <summary>
    /// The tester arguments are reversed compared with FindWithin: here the stored position must
    /// contain the search shape, e.g. a region that encloses a query point.
    /// </summary>
    public IEnumerable<Geo<TObj, TPos>> FindContains(IShape search, uint layerMask = uint.MaxValue) => this.Where(geo => geo.MatchesLayerMask(layerMask) && _tester.PosContainsSearch(geo.Position, search));

    public void FindContains(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue) {
      if (found == null) {
        throw new ArgumentNullException("found");
      }
      for (int i = 0; i < Count; i++) {
        var geo = this[i];
        if (geo.MatchesLayerMask(layerMask) && _tester.PosContainsSearch(geo.Position, search)) {
          found.Add(geo);
        }
      }
    }

    public IEnumerable<Geo<TObj, TPos>> FindIntersectsWith(IShape search, uint layerMask = uint.MaxValue) => this.Where(geo => geo.MatchesLayerMask(layerMask) && _tester.SearchIntersectsWithPos(search, geo.Position));

    /// <summary>
    /// Eager overload of the intersection query; matches are added in list order.
    /// </summary>
    public void FindIntersectsWith(IShape search, ICollection<Geo<TObj, TPos>> found, uint layerMask = uint.MaxValue) {
      if (found == null) {
        throw new ArgumentNullException("found");
      }
      for (int i = 0; i < Count; i++) {
        var geo = this[i];
        if (geo.MatchesLayerMask(layerMask) && _tester.SearchIntersectsWithPos(search, geo.Position)) {
          found.Add(geo);
        }
      }
    }
  }
}
