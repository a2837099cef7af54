/*
 * Keeps a ship's built doors in step with its blueprint doors and with other network peers. A set
 * of physical door locations that have no blueprint door is kept current by handlers on both the
 * physical and the blueprint door events, and MatchesBlueprints combines it with the blueprint
 * side's own unmatched set. AddDoor and RemoveDoor change the local doors, then, unless localOnly
 * is set, replay the change on other peers through RPCs whose handlers call back with localOnly
 * true. Reading a save re-adds each stored location the same local, unbuilt way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Network.Rpc;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships.Parts.Doors
{
  class DoorsManager : CommonBaseDoorsManager<Door, Part>
  {
    #region Events

    public event Action<DoorLocation> DoorBuilt;
    public event Action<DoorLocation> DoorUnbuilt;

    #endregion Events

    #region Properties

    public ICollection<DoorLocation> UnmatchedDoors { get; private set; }
    /// <summary>
    /// True only when every physical door has a blueprint door and every blueprint door has been
    /// built.
    /// </summary>
    public bool MatchesBlueprints { get { return _unmatchedDoors.Count == 0 && Ship.BlueprintDoors.UnmatchedDoors.Count == 0; } }

    #endregion Properties

    #region Construction

    public DoorsManager(Ship ship)
      : base(ship.Parts, doAutoUpdateBlockedData: true)
    {
      this.UnmatchedDoors = _unmatchedDoors.AsReadOnly();
      // Blueprint door events are hooked later, in OnShipComponentsCreated, once the ship raises
      // ComponentsCreated.
      ship.ComponentsCreated += OnShipComponentsCreated;
      base.DoorAdded += OnPhysicalDoorAdded;
      base.DoorRemoving += OnPhysicalDoorRemoving;
    }

    #endregion Construction
    #region Serialization

    public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
    {
      if(writer == null)
      {
        throw new ArgumentNullException("writer");
      }
      base.WriteTo(writer, pt);
      writer.Write("Doors", this.ToArray());
    }

    public override void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
    {
      if(reader == null)
      {
        throw new ArgumentNullException("reader");
      }
      base.ReadFrom(reader, pt);
      var array = reader.Read<DoorLocation[]>("Doors");
      foreach(var loc in array)
      {
        // Loaded doors skip the location check, the DoorBuilt event, the ownership check and the
        // RPC.
        AddDoor(loc, wasBuilt: false, localOnly: true);
      }
    }

    #endregion Serialization
    #region Operations

    /// <summary>
    /// Adds a door at the specified location.
    /// Set wasBuilt to true if the door is being built, which checks the location and raises DoorBuilt.
    /// </summary>
    public Door AddDoor(DoorLocation doorLoc, bool wasBuilt, bool localOnly = false)
    {
      if (!localOnly && !this.IsOwned)
      {
        throw new InvalidOperationException("Cannot add a door to a non-owned ship.");
      }
      // Only built doors are checked against CanAddDoorAt, and failing that check throws before
      // anything changes.
      if (wasBuilt && !this.CanAddDoorAt(doorLoc))
      {
        throw new InvalidOperationException("Attempting to build a door to a non-allowed location.");
      }

      var door = base.AddDoor(doorLoc, null);
      if (wasBuilt)
      {
        InvokeDoorBuilt(doorLoc);
      }

      // Network.
      if (!localOnly)
      {
        _addDoorRpc.Invoke(doorLoc, wasBuilt, RpcReceivers.Others);
      }
      return door;
    }

    /// <summary>
    /// Removes the door at the specified location.
    /// </summary>
    public void RemoveDoor(DoorLocation doorLoc, bool wasUnbuilt, bool localOnly = false)
    {
      if(!localOnly && !this.IsOwned)
      {
        throw new InvalidOperationException("Cannot remove a door from a non-owned ship.");
      }

      // DoorUnbuilt is raised from the callback handed to the base removal, not after it returns.
      base.RemoveDoor(doorLoc, () =>
      {
        if (wasUnbuilt)
        {
          InvokeDoorUnbuilt(doorLoc);
        }
      });
      if(!localOnly)
      {
        _removeDoorRpc.Invoke(doorLoc, wasUnbuilt, RpcReceivers.Others);
      }
    }

    /// <summary>
    /// Matches the doors onto the blueprint doors by removing doors that don't match the blueprint
    /// and building doors to cover blueprints.
    /// </summary>
    /// <param name="localOnly">If you just want this ship to match, not sync it.</param>
    public void MatchToBlueprints(bool localOnly = false)
    {
      // Both sets are copied first because removing and adding doors raises the events that edit
      // them, which would break enumeration of a live HashSet. Stray doors are removed before the
      // missing blueprint doors are built with wasBuilt true, so each build goes through
      // CanAddDoorAt.
      foreach (var unmatchedDoor in new List<DoorLocation>(_unmatchedDoors))
      {
        RemoveDoor(unmatchedDoor, true, localOnly);
      }
      foreach (var unmatchedDoor in new List<DoorLocation>(this.Ship.BlueprintDoors.UnmatchedDoors))
      {
        AddDoor(unmatchedDoor, true, localOnly);
      }
    }

    #endregion Operations
    #region Helper methods

    /// <summary>
    /// An enumeration of all the doors present in the specified rectangle.
    /// </summary>
    public static IEnumerable<DoorLocation> GetAllDoorLocationsFor(IntRect rect)
    {
      // Yields border door slots, not existing doors: for Left 0, Right 2, Top 0, Bottom 1 it
      // gives horizontal slots at (0,0), (0,1), (1,0) and (1,1) and vertical slots at (0,0) and
      // (2,0).
      for (int x = rect.Left; x < rect.Right; ++x)
      {
        yield return new DoorLocation(new IntVector2D(x, rect.Top), DoorOrientation.Horizontal);
        yield return new DoorLocation(new IntVector2D(x, rect.Bottom), DoorOrientation.Horizontal);
      }
      for (int y = rect.Top; y < rect.Bottom; ++y)
      {
        yield return new DoorLocation(new IntVector2D(rect.Left, y), DoorOrientation.Vertical);
        yield return new DoorLocation(new IntVector2D(rect.Right, y), DoorOrientation.Vertical);
      }
    }

    #endregion Helper methods
    #region Private methods

    private void OnShipComponentsCreated(object sender, EventArgs e)
    {
      Ship.BlueprintDoors.DoorAdded += OnBlueprintDoorAdded;
      Ship.BlueprintDoors.DoorRemoving += OnBlueprintDoorRemoving;
    }

    private void OnBlueprintDoorAdded(DoorLocation doorLoc)
    {
      _unmatchedDoors.Remove(doorLoc);
    }

    private void OnBlueprintDoorRemoving(DoorLocation doorLoc)
    {
      // A physical door left without its blueprint door becomes unmatched; if no door stands
      // there, nothing is added.
      if(HasDoorAt(doorLoc))
      {
        _unmatchedDoors.Add(doorLoc);
      }
    }

    private void OnPhysicalDoorAdded(DoorLocation doorLoc)
    {
      if(!Ship.BlueprintDoors.HasDoorAt(doorLoc))
      {
        _unmatchedDoors.Add(doorLoc);
      }
    }
    
    private void OnPhysicalDoorRemoving(DoorLocation doorLoc)
    {
      // Removing a physical door drops it from the set whether or not it was unmatched.
      _unmatchedDoors.Remove(doorLoc);
    }

    #endregion Private methods
    #region BaseDoorsManager coupling

    protected override Door CreateDoorObject(DoorLocation doorLoc)
    {
      return new Door(doorLoc, Ship);
    }

    #endregion BaseDoorsManager coupling
    #region RPC

    [Rpc(Accessibility = RpcAccessibility.AnyOwned)]
    private void AddDoorRpc(DoorLocation doorLoc, bool wasBuilt)
    {
      // Receivers apply the change with localOnly true, so they neither check ownership nor
      // broadcast again.
      AddDoor(doorLoc, wasBuilt, localOnly: true);
    }
    
    [Rpc(Accessibility = RpcAccessibility.AnyOwned)]
    private void RemoveDoorRpc(DoorLocation doorLoc, bool wasUnbuilt)
    {
      RemoveDoor(doorLoc, wasUnbuilt, localOnly: true);
    }

    #endregion RPC
    #region Invocations

    private void InvokeDoorBuilt(DoorLocation doorLoc)
    {
      if(DoorBuilt != null)
      {
        DoorBuilt(doorLoc);
      }
    }

    private void InvokeDoorUnbuilt(DoorLocation doorLoc)
    {
      if(DoorUnbuilt != null)
      {
        DoorUnbuilt(doorLoc);
      }
    }

    #endregion Invocations
    #region Private data

    /// <summary>
    /// Locations that hold a physical door but no blueprint door; only the four event handlers edit
    /// this set.
    /// </summary>
    private readonly HashSet<DoorLocation> _unmatchedDoors = new HashSet<DoorLocation>();

    #region RPC

    [RpcInvoker("AddDoorRpc")]
    private readonly RpcActionInvoker<DoorLocation, bool> _addDoorRpc;
    [RpcInvoker("RemoveDoorRpc")]
    private readonly RpcActionInvoker<DoorLocation, bool> _removeDoorRpc;

    #endregion RPC

    #endregion Private data
  }
}
