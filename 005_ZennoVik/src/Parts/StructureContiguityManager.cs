/*
 * Splits a ship when its parts stop forming one connected structure. When the base detects that,
 * HandleDiscontiguity clones an empty ship and moves into it every part set whose contiguity
 * number differs from this manager's, along with doors, walls and the crew on those parts. It then
 * gives the new ship the old body's pose and motion. The part split and the crew move each run
 * locally and are sent to other peers by RPC. The new ship is checked again, so the loose parts
 * are split further if they themselves form several groups. Static scratch lists hold the working
 * data during a split.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Linq;
using ZennoVik.Ships.Crew;
using ZennoVik.Ships.Crew.Jobs;
using ZennoVik.Ships.Parts.Doors;
using Halfling.Network;
using Halfling.Network.Rpc;

#endregion

namespace ZennoVik.Ships.Parts
{
    /// <summary>
    /// Tracks the structural contiguity of a ship's parts and splits disconnected sections off into new ships.
    /// </summary>
    internal class StructureContiguityManager : CommonBaseContiguityManager<Part, ContiguousPartsSet<Part>>
    {
        #region Constructors

        public StructureContiguityManager(Ship ship)
            : base(ship.Parts, true)
        {
            UpdateBucket = UpdateBuckets.Earlier;
        }

        #endregion

        #region Events

        public event Action<Ship, Ship> ShipSplit;

        #endregion

        #region Methods

        /// <summary>
        /// The steps go in this order: the new ship is added before parts move, crew are gathered
        /// during the local split and transferred afterwards, and this ship is marked contiguous
        /// only at the end.
        /// </summary>
        protected override void HandleDiscontiguity()
        {
            // Split off all parts not in the same contiguity group as us.
            Ship newShip = Ship.CloneEmptyFrom(Ship);

            GameRoot.AddShip(newShip, true, false);

            var splittingCrew = new List<Crewman>();
            
            SplitIntoNewShip(newShip, splittingCrew);
            _splitIntoNewShipRpc.Invoke(newShip, RpcReceivers.Others);
            TransferCrewRpc(splittingCrew, newShip);
            _transferCrewRpc.Invoke(splittingCrew, newShip, RpcReceivers.Others);

            // Example: groups A (kept), B and C put B and C on the new ship; that ship is not
            // contiguous, so it splits again and C ends up on a third ship.
            newShip.StructureContiguity.UpdateContiguity();
            if (!newShip.StructureContiguity.IsContiguous)
                newShip.StructureContiguity.HandleDiscontiguity();

            MarkAsContiguous();
        }

        [Rpc(Accessibility = RpcAccessibility.ServerToClient)]
        private void SplitIntoNewShipRpc(Ship newShip)
        {
            // Other peers pass null, so crew are gathered only on the side that started the split
            // and moved by the separate crew RPC.
            SplitIntoNewShip(newShip, null);
        }

        private void SplitIntoNewShip(Ship newShip, IList<Crewman> crewToTransfer)
        {
            // Recomputes the sets first so the selection below reflects the current parts.
            UpdateContiguity();

            // Transfer walls
            newShip.ExternalWalls.CopyFrom(Ship.ExternalWalls);
            
            // Materialized before any part moves, so the lazy query is not being enumerated while
            // parts are removed.
            _tempSetsList.AddRange(GetAllSets().Where(set => set.ContiguityNumber != ContiguityNumber));
            foreach (var set in _tempSetsList)
            {
                // Copied into a list before its parts are removed from the ship.
                _tempPartsLst.AddRange(set);
                foreach (Part part in _tempPartsLst)
                {
                    _tempDoorsList.AddRange(part.GetDoors());
                    // Removed without deletion so the same Part object can be added to the new
                    // ship, where it is added as NotBuilt.
                    Ship.Parts.RemovePart(part, add:false, delete:false, removeExternalWalls:false, update:true);
                    newShip.Parts.AddPart(part, BuiltStatus.NotBuilt, true);

                    foreach (DoorLocation loc in _tempDoorsList)
                    {
                        // Skips locations already present, so a door reported by two moved parts
                        // is added once.
                        if (!newShip.Doors.HasDoorAt(loc))
                            newShip.Doors.AddDoor(loc, false, true);
                    }

                    _tempDoorsList.Clear();

                    if (crewToTransfer != null)
                    {
                        if (part.CrewPresent.Count > 0)
                        {
                            foreach (var crew in part.CrewPresent)
                                crewToTransfer.Add(crew);
                        }
                    }
                }
                _tempPartsLst.Clear();
            }
            _tempSetsList.Clear();

            // Update all the walls
            newShip.ExternalWalls.ReduceAll();

            newShip.Physics.ForceUpdateFixtures();
            var b = newShip.Physics.Body;
            var thisB = Ship.Physics.Body;
            b.Position = thisB.Position;
            b.Rotation = thisB.Rotation;
            // Uses the old body's velocity at the new body's centre, so a fragment of a spinning
            // ship keeps the speed that point had, including the rotational part.
            b.LinearVelocity = thisB.GetLinearVelocityFromWorldPoint(newShip.Physics.Body.WorldCenter);
            b.AngularVelocity = thisB.AngularVelocity;
            // Starts the new ship's interpolation from its current location and rotation at the
            // current clock time.
            newShip.Physics.PhysicsWrapper.SetInterpolatingFrom(newShip.Location, newShip.Rotation, newShip.Root.Clock.Time,
                newShip.Root.FixedUpdater.Interval);

            InvokeShipSplit(newShip);
        }

        [Rpc(Accessibility = RpcAccessibility.ServerToClient)]
        private void TransferCrewRpc(List<Crewman> crewmen, Ship toShip)
        {
            foreach (Crewman man in crewmen)
            {
                // The job is captured before removal and reassigned only if it belongs to the ship
                // the crewman is now on.
                Job previousJob = man.Job;
                man.Ship.Crew.RemoveCrewman(man, immediately: true);
                toShip.Crew.AddCrewman(man, immediately: true);
                if (previousJob != null && previousJob.Ship == man.Ship)
                {
                    previousJob.AssignCrewman(man, immediately:true);
                }
            }
        }

        private void InvokeShipSplit(Ship newShip)
        {
            if (ShipSplit != null) ShipSplit(Ship, newShip);
        }

        #endregion

        #region Variables

        /// <summary>
        /// Scratch lists shared by all instances and cleared after each use; the recursive split on
        /// a new ship runs only after they have been emptied.
        /// </summary>
        private static readonly List<ContiguousPartsSet<Part>> _tempSetsList = new List<ContiguousPartsSet<Part>>();
        private static readonly List<Part> _tempPartsLst = new List<Part>(); 
        private static readonly List<DoorLocation> _tempDoorsList = new List<DoorLocation>(); 

        /// <summary>
        /// Bound by method name to the RPC methods above and used to send each step to the other
        /// peers.
        /// </summary>
        [RpcInvoker("SplitIntoNewShipRpc")]
        private RpcActionInvoker<Ship> _splitIntoNewShipRpc;

        [RpcInvoker("TransferCrewRpc")]
        private RpcActionInvoker<List<Crewman>, Ship> _transferCrewRpc;

        #endregion

        #region Methods

        protected override ContiguousPartsSet<Part> CreateSet(int contiguityNum, Part firstPart)
        {
            return new ContiguousPartsSet<Part>(contiguityNum, firstPart);
        }

        #endregion
    }
}
