namespace ZennoVik.Ships.Crew.Pathing {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Linq;
  using Halfling;
  using Halfling.Collections;
  using Halfling.Geometry;
  using Halfling.Graphics;
  using ZennoVik.Ships.Parts;
  using ZennoVik.Ships.Parts.Ammo;
  using ZennoVik.Ships.Parts.Doors;

  internal class PathContiguityManager : ShipComponent,
    IEnumerable<ContiguousPathSet> {
    private const int IDEAL_SET_WIDTH = 10;
    private const int IDEAL_SET_HEIGHT = 10;

    private bool _checkContiguity;

    private int _contiguityNum = Int32.MinValue;

    private readonly HashSet<ContiguousPathSet> _tempSetsHash     = new HashSet<ContiguousPathSet>();

    private readonly Queue<ContiguousPathSet>   _tempSetsQueue    = new Queue<ContiguousPathSet>();

    private readonly List<Part>                 _partsNeedingSets = new List<Part>();

    private readonly HashSet<ContiguousPathSet> _contiguitySets   = new HashSet<ContiguousPathSet>();

    private readonly Dictionary<Part, ContiguousPathSet> _setsByPart   = new Dictionary<Part, ContiguousPathSet>();

    public interface IHiddenContiguousPathSetMethods {
      void AddPart(Part part);

      void ClearParts();

      void AddAdjacentSet(ContiguousPathSet set);

      void RemoveAdjacentSet(ContiguousPathSet set);

      void SetContiguityNumber(int num);
    }

    public PathContiguityManager(Ship ship) : base(doProcessImpulses: false) {
      this.UpdateBucket = 8;
      ship.Parts.PartAdded += this.OnPartAdded;
      ship.Parts.PartRemoving += this.OnPartRemoving;
      ship.Doors.DoorAdded += this.OnDoorModified;
      ship.Doors.DoorRemoved += this.OnDoorModified;
    }

    public int SetCount {
      get {
        return _contiguitySets.Count;
      }
    }

    public ContiguousPathSet GetSet(Part part) {
      if (part == null) {
        throw new ArgumentNullException("part");
      }
      ContiguousPathSet set = null;
      _setsByPart.TryGetValue(part, out set);
      return set;
    }

    public bool ArePartsContiguous(Part part1, Part part2) {
      ContiguousPathSet set1, set2;
      if (!_setsByPart.TryGetValue(part1, out set1))
        return false;
      if (!_setsByPart.TryGetValue(part2, out set2))
        return false;
      return set1.ContiguityNumber == set2.ContiguityNumber;
    }

    public void UpdateContiguity() {
      if (_checkContiguity) {
        _checkContiguity = false;
        // Refresh contiguity
        ProcessPartsNeedingSets();
        // Add each set to the hash.
        foreach (var set in _setsByPart.Values)
          _tempSetsHash.Add(set);
        // Step by step, update or create new contiguity sets until all sets are updated.
        while (_tempSetsHash.Count > 0) {
          // Use a new contiguity number for each separate continuous area of sets.
          _contiguityNum++;
          // Search outward from a given set
          _tempSetsQueue.Enqueue(_tempSetsHash.First());
          while (_tempSetsQueue.Count > 0) {
            var pathSet = _tempSetsQueue.Dequeue();
            // Check if the path set has been updated yet - skip it if so.
            if (pathSet.ContiguityNumber != _contiguityNum) {
              _tempSetsHash.Remove(pathSet);
              ((IHiddenContiguousPathSetMethods) pathSet).SetContiguityNumber(_contiguityNum);
              // Add each adjacent set.
              foreach (var adjacentSet in pathSet.AdjacentSets) {
                _tempSetsQueue.Enqueue(adjacentSet);
              }
            }
          }
        }
      }
    }

    public void DrawContiguousSetOverlays() {
      var transform = App.Renderer.WorldTransform;
      App.Renderer.WorldTransform = this.Node.WorldTransform;
      var rand = new Halfling.Random.Rand(0uL);
      App.Renderer.SetToMaterial(null);
      foreach (var partSet in _contiguitySets) {
        var color = new Color(rand.Single(), rand.Single(), rand.Single(), 0.8f);
        foreach (var part in partSet) {
          var quad = new Quad(part.Rect, color);
          App.Renderer.Draw<Quad>(ref quad);
        }
      }
      App.Renderer.WorldTransform = transform;
    }

    public IEnumerator<ContiguousPathSet> GetEnumerator() {
      return _contiguitySets.GetEnumerator();
    }

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
      return this.GetEnumerator();
    }

    /// <summary>
    /// Searches outwards from a given cell origin, and returns an enumerable for all crew in
    /// any path set which can be reached. Each pathset's crew list will only be returned once, even
    /// if it is reachable in multiple ways.
    /// </summary>
    public IEnumerable<Crewman> SearchCrewFrom(IntVector2D searchOrigin, int maxSearchIterations = Int32.MaxValue) {
      var part = this.Ship.Parts[searchOrigin];
      if (part == null) {
        yield break;
      }
      foreach (var crewman in SearchCrewFrom(part, maxSearchIterations)) {
        yield return crewman;
      }
    }
    /// <summary>
    /// Searches outwards from a given part origin, and returns an enumerable for all crew in
    /// any path set which can be reached. Each pathset's crew list will only be returned once, even
    /// if it is reachable in multiple ways.
    /// </summary>
    public IEnumerable<Crewman> SearchCrewFrom(Part searchOrigin, int maxSearchIterations = Int32.MaxValue) {
      if (searchOrigin == null)
        throw new ArgumentNullException("searchOrigin");
      ContiguousPathSet pathSet = null;
      if (!_setsByPart.TryGetValue(searchOrigin, out pathSet)) {
        yield break;
      }
      foreach (var crewman in SearchCrewFrom(pathSet, maxSearchIterations)) {
        yield return crewman;
      }
    }
    /// <summary>
    /// Searches outwards from a given pathset origin, and returns an enumerable for all crew in
    /// any path set which can be reached. Each pathset's crew list will only be returned once, even
    /// if it is reachable in multiple ways.
    /// </summary>
    public IEnumerable<Crewman> SearchCrewFrom(ContiguousPathSet searchOrigin, int maxSearchIterations = Int32.MaxValue) {
      foreach (var pathSet in this.SearchSetsFrom(searchOrigin, maxSearchIterations)) {
        for (int i = 0; i < pathSet.CrewPresent.Count; ++i) {
          yield return pathSet.CrewPresent[i];
        }
      }
    }

    /// <summary>
    /// Searches outwards from a given cell origin, and returns an enumerable for all ammo suppliers in
    /// any path set which can be reached. Each pathset's ammo supplier list will only be returned once, even
    /// if it is reachable in multiple ways.
    /// </summary>
    public IEnumerable<AmmoStorage> SearchAmmoSuppliersFrom(IntVector2D searchOrigin, int maxSearchIterations = Int32.MaxValue) {
      var part = this.Ship.Parts[searchOrigin];
      if (part == null) {
        yield break;
      }
      foreach (var ammoStorage in SearchAmmoSuppliersFrom(part, maxSearchIterations)) {
        yield return ammoStorage;
      }
    }
    /// <summary>
    /// Searches outwards from a given part origin, and returns an enumerable for all ammo suppliers in
    /// any path set which can be reached. Each pathset's ammo supplier list will only be returned once, even
    /// if it is reachable in multiple ways.
    /// </summary>
    public IEnumerable<AmmoStorage> SearchAmmoSuppliersFrom(Part searchOrigin, int maxSearchIterations = Int32.MaxValue) {
      if (searchOrigin == null)
        throw new ArgumentNullException("searchOrigin");
      ContiguousPathSet pathSet = null;
      if (!_setsByPart.TryGetValue(searchOrigin, out pathSet)) {
        yield break;
      }
      foreach (var ammo in SearchAmmoSuppliersFrom(pathSet, maxSearchIterations)) {
        yield return ammo;
      }
    }
    /// <summary>
    /// Searches outwards from a given pathset origin, and returns an enumerable for all ammo suppliers in
    /// any path set which can be reached. Each pathset's ammo supplier list will only be returned once, even
    /// if it is reachable in multiple ways.
    /// </summary>
    public IEnumerable<AmmoStorage> SearchAmmoSuppliersFrom(ContiguousPathSet searchOrigin, int maxSearchIterations = Int32.MaxValue) {
      foreach (var pathSet in this.SearchSetsFrom(searchOrigin, maxSearchIterations)) {
        for (int i = 0; i < pathSet.AmmoSuppliers.Count; ++i) {
          yield return pathSet.AmmoSuppliers[i];
        }
      }
    }

    /// <summary>
    /// Searches outwards from a given cell location, and returns an enumerable for all parts in
    /// any path set which can be reached. Each pathset's part list will only be returned once, even
    /// if it is reachable in multiple ways.
    /// </summary>
    public IEnumerable<Part> SearchPartsFrom(IntVector2D searchOrigin, int maxSearchIterations = Int32.MaxValue) {
      var part = this.Ship.Parts[searchOrigin];
      if (part == null) {
        yield break;
      }
      foreach (var retPart in this.SearchPartsFrom(part, maxSearchIterations)) {
        yield return retPart;
      }
    }
    /// <summary>
    /// Searches outwards from a given part origin, and returns an enumerable for all parts in
    /// any path set which can be reached. Each pathset's part list will only be returned once, even
    /// if it is reachable in multiple ways.
    /// </summary>
    public IEnumerable<Part> SearchPartsFrom(Part searchOrigin, int maxSearchIterations = Int32.MaxValue) {
      if (searchOrigin == null)
        throw new ArgumentNullException("searchOrigin");
      ContiguousPathSet pathSet = null;
      if (!_setsByPart.TryGetValue(searchOrigin, out pathSet)) {
        yield break;
      }
      foreach (var part in this.SearchPartsFrom(pathSet, maxSearchIterations)) {
        yield return part;
      }
    }
    /// <summary>
    /// Searches outwards from a given pathset origin, and returns an enumerable for all parts in
    /// any path set which can be reached. Each pathset's part list will only be returned once, even
    /// if it is reachable in multiple ways.
    /// </summary>
    public IEnumerable<Part> SearchPartsFrom(ContiguousPathSet searchOrigin, int maxSearchIterations = Int32.MaxValue) {
      foreach (var pathSet in this.SearchSetsFrom(searchOrigin, maxSearchIterations)) {
        foreach (var part in pathSet) {
          yield return part;
        }
      }
    }

    /// <summary>
    /// Searches outwards from a given cell origin, and returns an enumerable for all
    /// path sets which can be reached. Each pathset will only be returned once, even
    /// if it is reachable in multiple ways.
    /// </summary>
    public IEnumerable<ContiguousPathSet> SearchSetsFrom(IntVector2D searchOrigin, int maxSearchIterations = Int32.MaxValue) {
      var part = this.Ship.Parts[searchOrigin];
      if (part == null) {
        yield break;
      }
      foreach (var pathSet in this.SearchSetsFrom(part, maxSearchIterations)) {
        yield return pathSet;
      }
    }
    /// <summary>
    /// Searches outwards from a given part origin, and returns an enumerable for all
    /// path sets which can be reached. Each pathset will only be returned once, even
    /// if it is reachable in multiple ways.
    /// </summary>
    public IEnumerable<ContiguousPathSet> SearchSetsFrom(Part searchOrigin, int maxSearchIterations = Int32.MaxValue) {
      if (searchOrigin == null)
        throw new ArgumentNullException("searchOrigin");
      ContiguousPathSet pathSet = null;
      if (!_setsByPart.TryGetValue(searchOrigin, out pathSet)) {
        yield break;
      }
      foreach (var retPathSet in this.SearchSetsFrom(pathSet, maxSearchIterations)) {
        yield return retPathSet;
      }
    }
    /// <summary>
    /// Searches outwards from a given pathset origin, and returns an enumerable for all
    /// path sets which can be reached. Each pathset will only be returned once, even
    /// if it is reachable in multiple ways.
    /// </summary>
    public IEnumerable<ContiguousPathSet> SearchSetsFrom(ContiguousPathSet searchOrigin, int maxSearchIterations = Int32.MaxValue) {
      if (searchOrigin == null)
        throw new ArgumentNullException("searchOrigin");
      var searchedSets = new HashSet<ContiguousPathSet>();
      searchedSets.Add(searchOrigin);
      var searchQueue = new Queue<ContiguousPathSet>();
      searchQueue.Enqueue(searchOrigin);

      ContiguousPathSet pathSet;
      while (searchQueue.Count > 0) {
        pathSet = searchQueue.Dequeue();
        yield return pathSet;
        foreach (var adjacentSet in pathSet.AdjacentSets) {
          if (!searchedSets.Contains(adjacentSet)) {
            searchedSets.Add(adjacentSet);
            searchQueue.Enqueue(adjacentSet);
          }
        }
      }
    }

    private void OnPartAdded(Part part) {
      if (part.GetCrewSpeedFactor(0f) > 0f) {
        _partsNeedingSets.Add(part);
        _checkContiguity = true;
      }
      part.OperationRevived += this.OnPartOperationalStatusChanged;
      part.OperationDestroyed += this.OnPartOperationalStatusChanged;
    }

    private void OnPartRemoving(Part part) {
      ContiguousPathSet set;
      if (_setsByPart.TryGetValue(part, out set)) {
        // Remove each cell from any path set it might be a part of.
        foreach (var cell in set) {
          _setsByPart.Remove(cell);
          if (cell != part) {
            // Set for the next phase to be put back into a new set or merged
            _partsNeedingSets.Add(cell);
          }
        }
        // Remove all references from this set left in other sets' adjacent set lists.
        foreach (var adjacentSet in set.AdjacentSets) {
          ((IHiddenContiguousPathSetMethods) adjacentSet).RemoveAdjacentSet(set);
        }
        _contiguitySets.Remove(set);
        ((IHiddenContiguousPathSetMethods) set).ClearParts();
        _checkContiguity = true;
      } else {
        _partsNeedingSets.Remove(part);
      }
      part.OperationRevived -= this.OnPartOperationalStatusChanged;
      part.OperationDestroyed -= this.OnPartOperationalStatusChanged;
    }

    private void OnPartOperationalStatusChanged(object sender, EventArgs e) {
      var part = (Part) sender;
      this.OnPartRemoving(part);
      this.OnPartAdded(part);
    }

    private void OnDoorModified(DoorLocation obj) {
      var doorPart = this.Ship.Parts[obj.Cell];
      var adjacentPart = this.Ship.Parts[obj.OppositeCell];
      if (doorPart != null)
        OnPartRemoving(doorPart);
      if (adjacentPart != null)
        OnPartRemoving(adjacentPart);
      if (doorPart != null)
        OnPartAdded(doorPart);
      if (adjacentPart != null)
        OnPartAdded(adjacentPart);
    }

    protected override void Update(Halfling.Scene.Dim2.SceneRoot root) {
      if (this.IsOwned && !GameRoot.Clock.Paused) {
        this.UpdateContiguity();
      }
    }

    private void ProcessPartsNeedingSets() {
      // New cells which need sets, or have just had walls or doors removed.
      foreach (var newPart in _partsNeedingSets) {
        // New sets adjacent to the new part
        foreach (var tryingCell in newPart.GetAdjacentCells(AdjacencyFlags.Sides)) {
          var otherPart = this.Ship.Parts[tryingCell];
          if (otherPart != null && !(newPart.IsWalledAgainst(otherPart, tryingCell)))
          // Only look up adjacent path sets when no wall separates the cells.
          {
            ContiguousPathSet set;
            if (_setsByPart.TryGetValue(otherPart, out set)) {
              _tempSetsHash.Add(set);
            }
          }
        }

        // How small is ideal for the set's rect?
        const int IDEAL_SET_WIDTH = 10;
        const int IDEAL_SET_HEIGHT = 10;

        ContiguousPathSet setToEnlargeBy = null;
        foreach (var set in _tempSetsHash) {
          // If the set is below ideal proportions in either dimension, check if this cell is 
          // adjacent in either dimension or one of the dimensions is already at max.
          if (set.Bounds.Width >= IDEAL_SET_WIDTH) {
            if (newPart.Rect.Left < set.Bounds.Left) {
              continue;
            }
            if (newPart.Rect.Right > set.Bounds.Right) {
              continue;
            }
          }
          if (set.Bounds.Height >= IDEAL_SET_HEIGHT) {
            if (newPart.Rect.Top < set.Bounds.Top) {
              continue;
            }
            if (newPart.Rect.Bottom > set.Bounds.Bottom) {
              continue;
            }
          }

          if (setToEnlargeBy == null || set.Count < setToEnlargeBy.Count) {
            setToEnlargeBy = set;
          }
        }

        if (setToEnlargeBy == null) {
          setToEnlargeBy = new ContiguousPathSet(_contiguityNum, newPart);
          _contiguitySets.Add(setToEnlargeBy);
        } else {
          ((IHiddenContiguousPathSetMethods) setToEnlargeBy).AddPart(newPart);
        }
        _setsByPart.Add(newPart, setToEnlargeBy);

        // Check for potential contiguity
        foreach (var otherSet in _tempSetsHash) {
          if (otherSet != setToEnlargeBy) {
            var unionBounds = setToEnlargeBy.Bounds.Union(otherSet.Bounds);
            if (unionBounds.Width <= IDEAL_SET_WIDTH && unionBounds.Height <= IDEAL_SET_HEIGHT) {
              CombineSets(setToEnlargeBy, otherSet);
            } else {
              ((IHiddenContiguousPathSetMethods) otherSet).AddAdjacentSet(setToEnlargeBy);
              ((IHiddenContiguousPathSetMethods) setToEnlargeBy).AddAdjacentSet(otherSet);
            }
          }
        }
        _tempSetsHash.Clear();
      }
      _partsNeedingSets.Clear();
    }

    private void CombineSets(ContiguousPathSet set1, ContiguousPathSet set2) {
      // Add all the parts
      foreach (var part in set2) {
        ((IHiddenContiguousPathSetMethods) set1).AddPart(part);
        _setsByPart[part] = set1;
      }
      ((IHiddenContiguousPathSetMethods) set2).ClearParts();
      // Add all the adjacent sets
      foreach (var adjacent in set2.AdjacentSets) {
        ((IHiddenContiguousPathSetMethods) set1).AddAdjacentSet(adjacent);
        ((IHiddenContiguousPathSetMethods) adjacent).AddAdjacentSet(set1);
        ((IHiddenContiguousPathSetMethods) adjacent).RemoveAdjacentSet(set2);
      }
      _contiguitySets.Remove(set2);
    }
  }
}
