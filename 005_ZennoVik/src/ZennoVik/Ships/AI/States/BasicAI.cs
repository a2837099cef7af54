/*
 * Drives a ship that patrols, chases the nearest enemy and flees when a script says so. Each
 * Update runs four steps in order: set the patrol origin, drop a lost target, find a new one, then
 * act. With a target, the flee script picks between moving to a random point around the target and
 * keeping an attack command. With no target, the ship wanders within PatrolRadius of where it
 * first updated. Target and patrol origin are serialized, so a loaded AI resumes the same state.
 */
using System.Linq;
using Halfling;
using Halfling.Geometry;
using Halfling.Pooling;
using Halfling.Serialization;
using Microsoft.Scripting.Hosting;
using ZennoVik.Ships.Commands;

namespace ZennoVik.Ships.AI.States
{
	[ReflectiveSerializable(Explicit = true)]
	class BasicAI : ShipAI
	{
		[SerialAttribute(Alias = "Target",
			Optional = true)]
		private Ship _target;

		[SerialAttribute(Alias = "PatrolOrigin",
			Optional = true)]
		private Vector2D? _patrolOrigin;

		private readonly ScriptScope _fleeConditionScope;

		public BasicAIRules Rules
		{
			get { return (BasicAIRules)base.Rules; }
		}

		public BasicAI(BasicAIRules rules)
			: base(rules)
		{
			_fleeConditionScope = App.Scripts.CreateScope(rules.FleeCondition);
		}

		protected override void Update()
		{
			// The origin is fixed at the ship's centre on the first update and kept from then on.
			if (_patrolOrigin == null)
				_patrolOrigin = Ship.WorldCenter;

			// A target that no longer exists, or is at least TargetAbandonRange away, is dropped.
			// It can then be replaced in the same update.
			if (_target != null && (!_target.Exists || _target.Location.DistanceTo(Ship.Location) >= Rules.TargetAbandonRange))
				_target = null;

			if (_target == null) _target = FindClosestTarget();

			if (_target != null)
			{
				if (ShouldFlee())
				{
					// A new flee point is chosen only when there is no move underway or the
					// current one is done. It is also chosen at random with probability
					// FleeDestinationChangeChance, so the ship does not pick a fresh point every
					// tick.
					if (Ship.Commands.CommandCount == 0 || !(Ship.Commands.CurrentCommand is MoveCommand) || Ship.Commands.CurrentCommand.IsSatisfied() ||
						App.Rand.Single() < Rules.FleeDestinationChangeChance)
					{
						var range = new Circle(_target.WorldCenter, Rules.FleeRadius);
						var point = App.Rand.PointInCircle(range);

						Ship.Commands.GiveCommand(new MoveCommand(Ship, point, null), false, false);
					}
				}
				else
				{
					var command = Ship.Commands.CurrentCommand as AttackCommand;
					if (command == null)
					{
						Ship.Commands.GiveCommand(new AttackCommand(Ship, _target), false, false);
					}
					else
					{
						// While attacking, the approach angle is rerolled now and then. The best
						// rotation is then recomputed each update.
						if (App.Rand.Single() < Rules.AttackAngleChangeChance)
							command.AttackAngle = App.Rand.Direction();

						command.SetBestAttackRotation(false);
					}
				}
			}
			else if (Ship.Commands.CommandCount == 0 || !(Ship.Commands.CurrentCommand is MoveCommand) || Ship.Commands.CurrentCommand.IsSatisfied() ||
				App.Rand.Single() < Rules.PatrolDestinationChangeChance)
			{
				var range = new Circle(_patrolOrigin.Value, Rules.PatrolRadius);
				var point = App.Rand.PointInCircle(range);

				Ship.Commands.GiveCommand(new MoveCommand(Ship, point, null), false, false);
			}
		}

		private Ship FindClosestTarget()
		{
			Ship target = null;
			var distance = float.MaxValue;

			var targetingRange = new Circle(Ship.Location, Rules.TargetAcquireRange);

			using (var nearShips = TempList<Ship>.Alloc())
			{
				Game.Ships.FindIntersectingWith(targetingRange, nearShips, true);

				foreach (var otherShip in nearShips)
				{
					if (!Ship.IsEnemiesWith(otherShip))
						continue;

					// Squared distances are compared, which gives the same order as true distance
					// without a square root. On equal distances the ship found first is kept.
					var otherDistance = Ship.Location.DistanceSquaredTo(otherShip.Location);
					if (otherDistance < distance)
					{
						target = otherShip;
						distance = otherDistance;
					}
				}
			}

			return target;
		}

		private bool ShouldFlee()
		{
			// Only the ship's script-access object is rebound before each evaluation.
			_fleeConditionScope.SetVariable("ship", Ship.ScriptAccess);

			return Rules.FleeCondition.Execute(_fleeConditionScope);
		}
	}
}
