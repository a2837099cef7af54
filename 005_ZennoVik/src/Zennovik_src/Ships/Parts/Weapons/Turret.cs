using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Halfling;
using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Network.Rpc;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Bullets;
using ZennoVik.Game;
using ZennoVik.Ships.Commands;

namespace ZennoVik.Ships.Parts.Weapons
{
	/// <summary>
	/// Logic for a turret weapon on a <see cref="Part"/>.
	/// </summary>
	internal class Turret : WeaponBase
	{
		[ThreadStatic]
		private static List<Part> _threadTargetList;
		[Serial(Alias = "ShipRelativeRotation", ForceReflective = true)]
		private readonly Wrapper<Direction> _shipRelativeRot = new Wrapper<Direction>();
		private Direction _desiredShipRelativeRot;
		private ITarget _target;
		private float _curSearchRange;
		[RpcInvoker("SpawnBulletRpc")]
		private RpcActionInvoker<Vector2D, Direction> _spawnBulletRpc;


		public TurretRules Rules { get; private set; }

		public override Direction Rotation
		{
			get
			{
				return (Direction)_shipRelativeRot;
			}
		}


		public Turret(Part part, TurretRules rules)
			:
			base(part, rules, true)
		{
			Rules = rules;

			_shipRelativeRot.Value = base.Rotation;
			_shipRelativeRot.ValueChanged += (_, __) => InvokeRotationChanged();
			_desiredShipRelativeRot = _shipRelativeRot.Value;
		}


		#region IWeaponImplementation Members

		public override bool IsInCoverage(Vector2D localPoint, bool checkLOS)
		{
			if (!GetLocalSector().Contains(localPoint))
				return false;

			if (checkLOS)
			{
				var visPoly = new Segment(GetLocalSpawnLoc(), localPoint);
				return !Ship.Parts.IntersectsWithLocalShape(visPoly);
			}

			return true;
		}

		public override bool IsInCoverage(Circle localCircle, bool checkLOS)
		{
			var sector = GetLocalSector();
			if (!sector.IntersectsWith(localCircle))
				return false;

			if (checkLOS)
			{
				Vector2D sourcePos = GetLocalSpawnLoc();
				Direction rayDir = sector.Arc.ClampDirection(sourcePos.DirectionTo(localCircle.Center));
				Vector2D intersectPos = localCircle.FindPointAtDirection((float)rayDir.Opposite());
				var visPoly = new Segment(sourcePos, intersectPos);
				return !Ship.Parts.IntersectsWithLocalShape(visPoly);
			}

			return true;
		}

		public override void AcquireTarget()
		{
			// First search the ship's PartTargetMicroCommands for any valid targets.
			foreach (MicroCommand command in Ship.Commands.MicroCommandsInOrder)
			{
				var ptmc = command as PartTargetMicroCommand;
				if (ptmc != null && IsTargetValid(ptmc.Target))
				{
					_target = ptmc.Target;
					return;
				}
			}

			// If the last found target is still valid, use that.
			if (IsTargetValid(_target))
				return;

			Sector searchSector = GetTargetSearchSector();

			// If the first command is a valid attack command and its target is within acquisition range, then immediately
			// acquire that as the target.
			var acmc = Ship.Commands.CommandsInOrder.FirstOrDefault() as AttackCommand;
			if (acmc != null && acmc.IsValid())
			{
				var shape = new Circle(acmc.Target.Center, acmc.Target.Parts.BoundingRadius);
				if (searchSector.IntersectsWith(shape))
				{
					_target = AcquireTargetFromShips(new SingleEnumerable<Ship>(acmc.Target), searchSector);
					if (_target != null)
						return;
				}
			}

			// Otherwise, search for potential targets (namely enemy parts) in our firing range and start firing at
			// the first valid target. But the parts are cached in a subset of their ships and we have to query each
			// ship. However, parts at a certain distance away from the searching part should have less impact on targeting
			// decisions since they would be harder to aim at until later (when they become less distant).
			_target = AcquireTargetFromShips(GameRoot.FindShipsIntersectingWith(searchSector, true, s => s.IsEnemiesWith(Ship)), searchSector);

			// Increase the search range if we didn't find a target.
			float maxInc = Ship.Rules.TargetSearchRangeIncreasePerFailure;
			if (_target != null)
				_curSearchRange = Math.Min(maxInc, Rules.Bullet.Range);
			else
				_curSearchRange = Math.Min(_curSearchRange + maxInc, Rules.Bullet.Range);
		}

		public override void AdjustAim()
		{
			if (Part.IsOwned)
			{
				// Calculate our desired ship-relative rotation.
				_desiredShipRelativeRot = GetDesiredRotation();
			}

			// Interpolate from current to desired rotation and clamp the result to our firing arc.
			var curRot = (Direction)_shipRelativeRot;
			var newRot = curRot.RotateToward(_desiredShipRelativeRot, (float)((float)Rules.RotateSpeed * Ship.GameRoot.Clock.DeltaTime));
			newRot = newRot.Clamp(GetLocalArc());

			// Assign the new rotation if it changed.
			if (newRot != curRot)
				_shipRelativeRot.Value = newRot;
		}

		public override void DrawCoverageArea(Vector2D shipLoc, Direction shipRot, Color colorFactor)
		{
			Vector2D relativeSectorPos = Ship.Parts.BoundingCircle.Value.Center;
			Sector worldSector = GetLocalSector();
			worldSector.Circle.Center = (worldSector.Circle.Center - relativeSectorPos).Rotate(shipRot) + shipLoc;
			worldSector.Arc.NearEdge += (Angle)shipRot;
			ISprite sprite = Rules.CoverageSectorSprite;
			var circle = new Circ(worldSector.Circle, 32, (Angle)worldSector.Arc.NearEdge, sprite.VertexColor * colorFactor, sprite.UVRect)
				{ AngularWidth = worldSector.Arc.Width };
			App.Renderer.SetToMaterial(sprite);
			circle.Draw(App.Renderer);
		}

		public override void DrawDebugTargetLine()
		{
			if (_target == null || !_target.IsAlive)
				return;

			Vector2D localLoc = Location;
			Vector2D worldLoc = Ship.TransformPointToWorld(localLoc);
			Vector2D targetLoc = _target.WorldCenter;

			var line = new Seg(new Segment(worldLoc, targetLoc), Color.Red);
			App.Renderer.Draw(ref line);
		}

		public override void DrawDebugFiringRange()
		{
			Sector searchSector = GetTargetSearchSector();

			var color = new Color(1f, 0f, 0f, 0.2f);
			var circle = new Circ(searchSector.Circle, 16, (Angle)searchSector.Arc.NearEdge, color)
				{ AngularWidth = searchSector.Arc.Width };
			circle.Draw(App.Renderer);
		}

		#endregion


		#region ISerializable Members

		public override void ReadFrom(GenericSerialReader reader)
		{
			base.ReadFrom(reader);

			InvokeRotationChanged();
		}

		#endregion


		#region ISynchronizable Members

		public override void WriteState(BinaryWriter writer)
		{
			writer.Write(_desiredShipRelativeRot.ToUInt16());
		}

		public override void ReadState(BinaryReader reader)
		{
			_desiredShipRelativeRot = Direction.FromUInt16(reader.ReadUInt16());
		}

		#endregion


		/// <summary>
		/// Chooses a new target from the ships in the specified enumerable. Returns null if no targets were found.
		/// Targets are scanned at random up to the ship rules' <see cref="ShipRules.TargetsCheckedPerAcquisition"/>
		/// value.
		/// </summary>
		private ITarget AcquireTargetFromShips(IEnumerable<Ship> ships, Sector worldSector)
		{
			// We scan all parts potentially intersecting the enemy part within our search sector.
			List<Part> enemyParts = GetTargetList();
			foreach (Ship ship in ships)
				ship.Parts.FindIntersectsWithWorldShape(worldSector, enemyParts);

			// Now we potentially narrow down on valid targets, checking each potential target
			// with random selection until we find a valid target.
			ITarget target = null;
			int times = Math.Min(Ship.Rules.TargetsCheckedPerAcquisition, enemyParts.Count);
			for (int i = 0; i < times; ++i)
			{
				int index;
				lock (App.Rand)
					index = App.Rand.Int32(0, enemyParts.Count - 1 - i);
				Part part = enemyParts[index];

				if (IsTargetValid(part))
				{
					target = part;
					break;
				}

				enemyParts[index] = enemyParts[enemyParts.Count - 1 - i];
				enemyParts[enemyParts.Count - 1 - i] = part;
			}

			enemyParts.Clear();
			return target;
		}

		/// <summary>
		/// Returns the weapon's local sector for finding targets.
		/// </summary>
		private Sector GetTargetSearchSector()
		{
			Vector2D localLoc = Location;
			float radius = Math.Min(_curSearchRange, Rules.Bullet.Range);
			var circle = new Circle(localLoc, radius);
			Arc arc = GetLocalArc();
			var sector = new Sector(circle, arc);
			return (Sector)Ship.TransformShapeToWorld(sector);
		}

		protected override bool IsReadyToFire()
		{
			// If our ship permits autonomous firing, just fire whether or not we are aiming at a target.
			if (Ship.Weapons.AutoFire)
				return base.IsReadyToFire();

			// Otherwise, our weapon first needs to be aiming at a valid living target.
			if (_target == null || !_target.IsAlive)
				return false;

			// Finally if our weapon is aiming at our current target, we can fire.
			Vector2D localTargetLoc = GetCorrectedLocalTargetLoc(_target);
			return base.IsReadyToFire() && IsAimingAtTarget(localTargetLoc);
		}

		protected override void SpawnBullet()
		{
			_spawnBulletRpc.Invoke(GetWorldSpawnLoc(), GetWorldSpawnDir());
		}

		protected virtual Vector2D GetLocalSpawnLoc()
		{
			return Location + Rules.SpawnLoc.Rotate(Rotation);
		}

		protected virtual Vector2D GetWorldSpawnLoc()
		{
			return Ship.TransformPointToWorld(GetLocalSpawnLoc());
		}

		protected virtual Direction GetWorldSpawnDir()
		{
			return Ship.TransformRotationToWorld(Rotation);
		}

		protected Direction GetDesiredRotation()
		{
			if (_target != null && _target.IsAlive)
				return Location.DirectionTo(GetCorrectedLocalTargetLoc(_target));

			return base.Rotation;
		}

		protected Arc GetLocalArc()
		{
			return new Arc(base.Rotation - (float)Rules.FiringArc / 2, Rules.FiringArc);
		}

		private Sector GetLocalSector()
		{
			Vector2D localLoc = Location;
			float radius = Rules.Bullet.Range;
			var circle = new Circle(localLoc, radius);
			Arc arc = GetLocalArc();
			return new Sector(circle, arc);
		}

		/// <summary>
		/// Returns whether the specified target is currently in range and line-of-sight.
		/// </summary>
		private bool IsTargetValid(ITarget target)
		{
			if (target == null || !target.IsAlive)
				return false;

			Vector2D worldTargetLoc = GetCorrectedWorldTargetLoc(target);
			Vector2D localTargetLoc = Ship.TransformPointFromWorld(worldTargetLoc);
			return IsTargetValid(target, worldTargetLoc, localTargetLoc);
		}

		private bool IsTargetValid(ITarget target, Vector2D precalcedWorldTargetLoc, Vector2D precalcedLocalTargetLoc)
		{
			return target.IsAlive &&
				IsTargetInRange(precalcedLocalTargetLoc) &&
				IsTargetInArc(precalcedLocalTargetLoc) &&
				!IsPathToTargetBlocked(precalcedWorldTargetLoc);
		}

		private bool IsTargetInRange(Vector2D localTargetLoc)
		{
			float targetRangeSquared = Rules.Bullet.Range * Rules.Bullet.Range;
			Vector2D localLoc = Location;
			return localTargetLoc.DistanceSquaredTo(localLoc) <= targetRangeSquared;
		}

		private bool IsTargetInArc(Vector2D localTargetLoc)
		{
			Vector2D localLoc = Location;
			Direction targetDir = localLoc.DirectionTo(localTargetLoc);
			return GetLocalArc().Contains(targetDir);
		}

		private bool IsPathToTargetBlocked(Vector2D worldTargetLoc)
		{
			// Query the friendly ships for a collision along the line of fire.
			Vector2D worldBulletSpawnLoc = GetWorldSpawnLoc();
			var visPoly = new Segment(worldBulletSpawnLoc, worldTargetLoc);
			return GameRoot.FindShipsIntersectingWith(visPoly, false, s => !s.IsEnemiesWith(Ship)).Any();
		}

		private bool IsAimingAtTarget(Vector2D localTargetLoc)
		{
			Vector2D localLoc = Location;
			Direction targetDir = localLoc.DirectionTo(localTargetLoc);
			return ((Direction)_shipRelativeRot).AngularDistanceTo(targetDir) <= Rules.FireThresholdAngle;
		}

		private Vector2D GetCorrectedWorldTargetLoc(ITarget target)
		{
			return target.GetCorrectedWorldCenter(Ship.TransformPointToWorld(Location), Vector2D.Zero,
				Rules.Bullet.Speed, Rules.SpawnLoc.Magnitude);
		}

		private Vector2D GetCorrectedLocalTargetLoc(ITarget target)
		{
			Vector2D worldTargetLoc = GetCorrectedWorldTargetLoc(target);
			return Ship.TransformPointFromWorld(worldTargetLoc);
		}

		private static List<Part> GetTargetList()
		{
			return _threadTargetList ?? (_threadTargetList = new List<Part>());
		}

		[Rpc(Accessibility = RpcAccessibility.Authority)]
		private void SpawnBulletRpc(Vector2D worldLoc, Direction worldDir)
		{
			var bullet = new BulletN(Rules.Bullet, Ship.Metadata.PlayerIndex.Value, worldLoc, worldDir);
			GameRoot.AddBullet(bullet);
		}
	}
}
