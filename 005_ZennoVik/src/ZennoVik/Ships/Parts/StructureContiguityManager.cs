namespace ZennoVik.Ships.Parts {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ZennoVik.Ships.Crew.Jobs;
	using Doors;
	using Halfling.Pooling;
	using ZennoVik.Ships.Crew;

	internal class StructureContiguityManager : CommonBaseContiguityManager<Part,
		ContiguousPartsSet<Part>> {
		#region Properties

		public event Action<Ship, Ship> ShipSplit;

		#endregion // Properties
		#region Methods
		#region Construction

		public StructureContiguityManager(Ship ship) : base(ship.Parts) {
			UpdateBucket = UpdateBuckets.SplitShips;
		}

		#endregion // Construction

		protected override void HandleDiscontiguity() {
			Ship newShip = Ship.CloneEmptyFrom(Ship);
			Game.Ships.Add(newShip);

			SplitIntoNewShip(newShip);

			// Newly moved lists won't be updated yet, so we update them here:
			newShip.StructureContiguity.UpdateContiguity();
			if(!newShip.StructureContiguity.IsContiguous) {
				// If we've split the old ship's parts list into three or more pieces,
				// then we know the new ship will be discontiguous as well.
				// Split it into a third ship before we finish up:
				newShip.StructureContiguity.HandleDiscontiguity();
			}

			MarkAsContiguous();
		}

		private void SplitIntoNewShip(Ship newShip) {
			using(var affectedSets = TempList<ContiguousPartsSet<Part>>.Alloc()) {
				using(var partsList = TempList<Part>.Alloc()) {
					using(var crewList = TempList<Crewman>.Alloc()) {
						using(var doorList = TempList<Door>.Alloc()) {
							affectedSets.AddRange(
								GetAllSets().Where(set => set.ContiguityNumber != ContiguityNumber)
							);
							foreach(var partSet in affectedSets) {
								partsList.AddRange(partSet);
								foreach(var part in partsList) {
									crewList.AddRange(part.CrewPresent);
									doorList.AddRange(part.GetDoors());

									Ship.Parts.RemovePart(
										part,
										announce: false,
										rebuildPhysics: false,
										replaceBlueprint: true,
										canMarkBlueprintContiguityNumbers: false
									);
									newShip.Parts.AddPart(part);

									foreach(var door in doorList) {
										Ship.Doors.RemoveDoor(door, destroyed: false);
										newShip.Doors.AddDoor(door);
									}
									doorList.Clear();

									foreach(var crewman in crewList) {
										Job job = crewman.Job;
										Ship.Crew.RemoveCrewman(
											crewman,
											killed: false
										);
										newShip.Crew.AddCrewman(crewman);

										if(job != null && job.Ship == newShip) {
											// If the crewman's job moved to the new ship along with him, keep him on it:
											job.AssignCrewman(crewman);
										}
									}
									crewList.Clear();
								}
								partsList.Clear();
							}
						}
					}
				}
			}

			newShip.MatchBlueprintsToPhysical(matchDestroyed: false);
			newShip.Physics.ForceUpdateFixtures();

			// Move the body so its center of mass matches that of the original part set:
			var newBody = newShip.Physics.Body;
			var oldBody = Ship.Physics.Body;

			newBody.Position = oldBody.Position;
			newBody.Rotation = oldBody.Rotation;
			newBody.LinearVelocity = oldBody.GetLinearVelocityFromWorldPoint(newShip.Physics.Body.WorldCenter);
			newBody.AngularVelocity = oldBody.AngularVelocity;

			newShip.Physics.PhysicsWrapper.SetInterpolatingFrom(
				newShip.Location,
				newShip.Rotation,
				newShip.Root.Clock.Time,
				newShip.Root.FixedUpdater.Interval
			);

			ShipSplit?.Invoke(Ship, newShip);
		}

		protected override ContiguousPartsSet<Part> CreateSet(int contiguityNum, Part firstPart) {
			return new ContiguousPartsSet<Part>(contiguityNum, firstPart);
		}
		#endregion // Methods
	}
}
