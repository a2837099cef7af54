/*
 * Steers a ship to a point on a circle around an enemy ship and holds a facing that puts the most
 * weapon firepower on it. On creation SetBestAttackRadiusAndRotation scans radii and four
 * ship-relative angles with EstimateFirepowerTowards to fill AttackRadius and AttackRotation.
 * GetDestination turns AttackRadius, AttackAngle and AttackRotation into a world location and
 * rotation, and the thruster logic, command chaining, drawing and widgets all read that result.
 * The mover and rotator widgets and RightClickAdjust rewrite those values; the widgets position
 * themselves from the AdjustmentCommand copy when there is one and write their drags into it. The
 * Target setter holds a ShipSplit subscription so the command can follow a target that breaks
 * apart.
 */
using System;
using System.Linq;
using Halfling.Geometry;
using Halfling.Graphics;
using ZennoVik.Ships.Parts.Weapons;
using Halfling;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Game;
using ZennoVik.Game.Overlays;

namespace ZennoVik.Ships.Commands {
	internal class AttackCommand:Command {
		
		#region Nested types

		#region MoverWidget
		/// <summary>
		/// Handle at the destination; dragging it sets the radius and angle from the mouse position
		/// relative to the target centre, as an explicit radius.
		/// </summary>
		private class MoverWidget:CommandWidget {
			private readonly AttackCommand _command;
			
			public MoverWidget(CommandWidgetRules rules, AttackCommand command):base(rules, command) {
				if(command==null)
					throw new ArgumentNullException("command");
				_command=command;
			}

			protected override Vector2D GetWorldLocation(Vector2D origin) {
				// Reads the pending adjustment copy when there is one, so the handle follows an
				// in-progress drag.
				AttackCommand command=(AttackCommand) (_command.AdjustmentCommand??_command);
				Vector2D loc;
				Direction? rot;
				command.GetDestination(origin, out loc, out rot);
				return loc;
			}
			
			protected override Direction GetWorldRotation(Vector2D origin) {
				return Direction.Zero;
			}

			protected override void OnDragging(Vector2D origin,
																			 Vector2D startWorldMouseLoc,
																			 Vector2D curWorldMouseLoc) {
				// Example: target at (0,0) and mouse at (30,40) give radius 50 along the direction
				// of (30,40).
				Vector2D about=curWorldMouseLoc-_command.Target.Center;
				AttackCommand adjustmentCommand=(AttackCommand) _command.AdjustmentCommand;
				adjustmentCommand.AttackRadius=about.Magnitude;
				adjustmentCommand.IsExplicitAttackRadius=true;
				adjustmentCommand.AttackAngle=about.Direction;
				// Records only the first moment of adjustment; the underlay fades in weapon
				// coverage from this time.
				if(!adjustmentCommand._adjustingSince.HasValue) {
					adjustmentCommand._adjustingSince=App.Clock.Time;
				}
			}

			protected override void OnRightClick(Vector2D origin, Vector2D worldMouseLoc, out bool delete) {
				// Right-clicking the handle asks for the command to be deleted.
				delete=true;
			}
		}
		#endregion
		
		#region RotatorWidget
		/// <summary>
		/// Four of these sit around the ghost ship, one per ship-relative side; dragging one turns
		/// the ship so that side points at the mouse.
		/// </summary>
		private class RotatorWidget:CommandWidget {
			private readonly Direction _shipRelativeDir;
			private readonly AttackCommand _command;

			public RotatorWidget(CommandWidgetRules rules, AttackCommand command, Direction shipRelativeDir):base(rules, command) {
				if(command==null)
					throw new ArgumentNullException("command");
				_command=command;
				_shipRelativeDir=shipRelativeDir;
			}

			protected override Vector2D GetWorldLocation(Vector2D origin) {
				AttackCommand command=(AttackCommand) (_command.AdjustmentCommand??_command);
				Vector2D loc;
				Direction? rot;
				command.GetDestination(origin, out loc, out rot);
				// Places the handle just outside the ship's bounding radius, along the handle's
				// world direction.
				float radius=command.Ship.Parts.BoundingRadius+1;
				Vector2D offset=new Vector2D(radius, 0).Rotate(GetWorldRotation(origin));
				return loc+offset;
			}

			protected override Direction GetWorldRotation(Vector2D origin) {
				AttackCommand command=(AttackCommand) (_command.AdjustmentCommand??_command);
				Vector2D loc;
				Direction? rot;
				command.GetDestination(origin, out loc, out rot);
				// Falls back to the ship's current rotation when no attack rotation is set.
				return _shipRelativeDir+(rot??command.Ship.Rotation);
			}
			
			protected override void OnDragging(Vector2D origin,
																			 Vector2D startWorldMouseLoc,
																			 Vector2D curWorldMouseLoc) {
				Vector2D loc;
				Direction? rot;
				_command.GetDestination(origin, out loc, out rot);
				Vector2D diff=curWorldMouseLoc-loc;
				// The ship facing that would put this handle's side toward the mouse.
				Direction relativeDir=diff.Direction-_shipRelativeDir;
				Vector2D target=_command.Target.Center;
				Direction phi=_command.AttackAngle??target.DirectionTo(_command.Ship.Center);
				AttackCommand adjustmentCommand=(AttackCommand) _command.AdjustmentCommand;
				// Inverse of the rot formula in GetDestination, rot = -AttackRotation + phi + π,
				// so this choice makes rot come out as relativeDir.
				adjustmentCommand.AttackRotation=-(float) relativeDir+phi+(float) Math.PI;
				if(!adjustmentCommand._adjustingSince.HasValue) {
					adjustmentCommand._adjustingSince=App.Clock.Time;
				}
			}
		}
		#endregion
		
		#endregion
		
		#region Constants
		/// <summary>
		/// Radius kept when no tested radius gives any firepower.
		/// </summary>
		private const float DEFAULT_ATTACK_RADIUS=100;
		/// <summary>
		/// Ship-relative angles tried per radius, evenly spaced: 4 gives 0, 90, 180 and 270
		/// degrees.
		/// </summary>
		private const int ANGLES_TO_CHECK=4;
		/// <summary>
		/// Step between tested radii, going from maximum weapon range down to the touching
		/// distance.
		/// </summary>
		private const float RADII_CHECK_INCREMENT=10;
		#endregion
		
		#region Fields
		/// <summary>
		/// Time of the first user adjustment. It is not serialized, so a loaded command draws no
		/// coverage areas until it is adjusted again.
		/// </summary>
		private Time? _adjustingSince;
		/// <summary>
		/// Latches true once the ship is within AttackRadius of the target, which switches steering
		/// to GetDestinationOrbitHack; it is also passed by ref to the base thruster routine.
		/// </summary>
		[Serial]
		private bool _adjustingPosition;
		
		private Ship p_target;
		#endregion
		
		#region Properties
		[Serial]
		public Ship Target {
			get { return p_target; }
			// Moves the ShipSplit subscription from the old target to the new one; assigning the
			// same ship returns early, so the handler is not added twice.
			private set {
				if(value==null)
					throw new ArgumentNullException("value");
				if(value==p_target)
					return;
				if(p_target!=null) {
					p_target.StructureContiguity.ShipSplit-=OnTargetShipSplit;
				}
				p_target=value;
				p_target.StructureContiguity.ShipSplit+=OnTargetShipSplit;
			}
		}
		
		/// <summary>
		/// Distance from the target centre to the destination; it acts as a ceiling unless
		/// IsExplicitAttackRadius is set.
		/// </summary>
		[Serial]
		public float AttackRadius { get; set; }
		
		[Serial(Optional=true)]
		public bool IsExplicitAttackRadius { get; set; }
		
		/// <summary>
		/// World direction from the target to the destination; null means the direction toward the
		/// ship.
		/// </summary>
		[Serial]
		public Direction? AttackAngle { get; set; }
		
		/// <summary>
		/// Ship-relative direction that should point at the target; null leaves the ship's rotation
		/// free.
		/// </summary>
		[Serial]
		public Direction? AttackRotation { get; set; }

		public AttackCommandRules Rules {
			get { return Ship.Rules.Commands.Attack; }
		}
		#endregion
		
		public AttackCommand(Ship ship, Ship target):base(ship) {
			if(target==null)
				throw new ArgumentNullException("target");
			// Target must be set first, because the search below reads its bounding radius.
			Target=target;
			
			SetBestAttackRadiusAndRotation();
			
			// Widgets
			AddWidgets();
		}

		/// <summary>
		/// Does not run the radius and rotation search that the other constructor runs.
		/// </summary>
		public AttackCommand(GenericSerialReader reader):base(reader) {
			AddWidgets();
		}

		public override bool IsValid() {
			// The command lapses once the target is insignificant or no longer hostile.
			return Target.IsSignificant&&Target.IsEnemiesWith(Ship);
		}

		/// <summary>
		/// A following command starts where this one ends.
		/// </summary>
		public override Vector2D GetNextCommandOrigin(Vector2D prevCommandOrigin) {
			Vector2D loc;
			Direction? rot;
			GetDestination(prevCommandOrigin, out loc, out rot);
			return loc;
		}
		
		public override void RightClickAdjust(Vector2D worldMouseLoc) {
			Vector2D target=Target.Center;
			float distance=worldMouseLoc.DistanceTo(target);
			// Clicks inside the target's bounding circle are ignored.
			if(distance>Target.Parts.BoundingRadius) {
				AttackRadius=distance;
				IsExplicitAttackRadius=true;
				AttackAngle=target.DirectionTo(worldMouseLoc);
				// Picks the facing again for the new radius, since coverage depends on distance.
				SetBestAttackRotation();
				if(!_adjustingSince.HasValue) {
					_adjustingSince=App.Clock.Time;
				}
			}
		}

		public override void SetThrusterActivations() {
			Vector2D targetLocation=Target.Center;
			float distanceSquaredToTargetLocation=Ship.Center.DistanceSquaredTo(targetLocation);
			// No need to recalculate every frame when you're almost where you need to be
			if(distanceSquaredToTargetLocation<AttackRadius*AttackRadius) {
				// Nothing in this method clears the flag; comparing squared distances avoids a
				// square root.
				_adjustingPosition=true;
			}
			Vector2D destLoc;
			Direction? destRot;
			if(_adjustingPosition) {
				GetDestinationOrbitHack(out destLoc, out destRot);
			} else {
				GetDestination(Ship.Center, out destLoc, out destRot);
				// This clamps the destination back on the circle, without
				// changing the direction of the ship
				Circle destCircle=new Circle(targetLocation, AttackRadius);
				Vector2D shipLoc=Ship.Center;
				// Takes the points where the circle crosses the segment from the destination to
				// the ship and keeps the one nearest the ship. The target rotation is dropped
				// until the ship reaches the circle.
				Segment? i=destCircle.FindIntersection(new Segment(destLoc, shipLoc));
				if(i!=null) {
					float d1=shipLoc.DistanceSquaredTo(i.Value.Point1);
					float d2=shipLoc.DistanceSquaredTo(i.Value.Point2);
					destLoc=(d1<=d2?i.Value.Point1:i.Value.Point2);
					destRot=null;
				}
			}
			
			// If our net velocity with respect to the target is generally away from the target,
			// We can go ahead and cut that off at the remote possibility that we're trying to avoid
			// something here. It's not likely that we'll be driven to collide anyway
			Vector2D targetVel=Target.Physics.PhysicsWrapper.LinearVelocity;
			Vector2D shipToTarget=Target.Center-Ship.Center;
			// Target velocity is dropped when it points against the ship-to-target vector, that
			// is, when the target moves toward the ship. Otherwise it is passed on in the ship's
			// own axes.
			if(Vector2D.DotProduct(targetVel, shipToTarget)<0) {
				targetVel=Vector2D.Zero;
			}
			Vector2D targetVelInShipBasis=Ship.TransformVectorFromWorld(targetVel);
			SetThrusterActivations(destLoc, destRot, ref _adjustingPosition, targetVelInShipBasis);
		}
		
		/// <summary>
		/// Keeps the direction with the highest summed firepower rating, and the first strict
		/// maximum wins. If every angle scores zero, AttackRotation becomes null and 0 is returned.
		/// </summary>
		public float SetBestAttackRotation() {
			Vector2D localCenter=Ship.Parts.LocalCenter;
			Direction? leastCostlyRot=null;
			float leastCost=0;
			for(int i=0; i<ANGLES_TO_CHECK; i++) {
				Direction dir=(Direction) ((6.2831855f*i)/ANGLES_TO_CHECK);
				// Test point in ship-local space, AttackRadius out from the local centre along
				// dir, where the target would sit.
				Vector2D testPoint=localCenter+Vector2D.FromAngle(dir)*AttackRadius;
				float cost=EstimateFirepowerTowards(testPoint);
				if(cost>leastCost) {
					leastCostlyRot=dir;
					leastCost=cost;
				}
			}
			AttackRotation=leastCostlyRot;
			return leastCost;
		}

		/// <summary>
		/// Example: a maximum range of 150 and bounding radii of 20 + 20 test radii 150, 140, …,
		/// 40. The strict comparison, scanning downward, keeps the largest radius among ties. If no
		/// weapon qualifies, the maximum range is float.MinValue, the loop does not run, and the
		/// result is radius 100, a null rotation and cost 0.
		/// </summary>
		public float SetBestAttackRadiusAndRotation() {
			float minRange=Ship.Parts.BoundingRadius+Target.Parts.BoundingRadius;
			float maxRange=GetMaxWeaponRange();
			Direction? bestRotation=null;
			float bestRadius=DEFAULT_ATTACK_RADIUS;
			float bestCost=0;
			for(float radius=maxRange; radius>=minRange; radius-=RADII_CHECK_INCREMENT) {
				// Overwritten on each pass because SetBestAttackRotation reads it; the best value
				// is put back after the loop.
				AttackRadius=radius;
				float cost=SetBestAttackRotation();
				if(cost>bestCost) {
					bestRotation=AttackRotation.Value;
					bestRadius=radius;
					bestCost=cost;
				}
			}
			AttackRadius=bestRadius;
			AttackRotation=bestRotation;
			return bestCost;
		}
		
		protected override Command CloneSubclass() {
			// The constructor runs its own search and widget setup, and the initializer then
			// overwrites the four values with this command's. _adjustingSince and
			// _adjustingPosition are not copied.
			Command command=new AttackCommand(Ship, Target) {
				AttackRadius=AttackRadius,
				IsExplicitAttackRadius=IsExplicitAttackRadius,
				AttackAngle=AttackAngle,
				AttackRotation=AttackRotation
			};
			return command;
		}
		
		protected override void DrawUnadjustedUnderlay(Vector2D origin, bool isPending, float cameraScale, int localMessengerID) {
			Vector2D destLoc;
			Direction? destRot;
			GetDestination(origin, out destLoc, out destRot);
			Direction rotation=destRot??Ship.Rotation;
			
			// Elapsed time since the local player gave the command; commands from others use
			// Time.MaxValue.
			Time adjustTimeGiven=(GivenBy==localMessengerID? App.Clock.Time-PlayerTimeGiven : Time.MaxValue);
			
			float dist=origin.DistanceTo(destLoc);
			Angle deltaRot=Ship.Rotation.AngularDistanceTo(rotation);
			float distFadeFactor=Mathx.InverseLerp(Rules.FadeMinDistance, Rules.FadeMaxDistance, dist);
			float angleFadeFactor=Mathx.InverseLerp((float) Rules.FadeMinAngle, (float) Rules.FadeMaxAngle, (float) deltaRot);
			// The path shows if either the move distance or the turn is large enough.
			float fadeFactor=Math.Max(distFadeFactor, angleFadeFactor);
			Color pathColor=new Color(1, 1, 1, fadeFactor);
			
			// Draw circle around the target
			float circleDuration=(float) Rules.CircleDuration;
			if(adjustTimeGiven>=(Time) 0f) {
				// The circle fades in and grows from CircleShrinkFromFactor to full size over
				// CircleDuration.
				float factor=Mathx.InverseLerp(0, circleDuration, (float) adjustTimeGiven);
				Color circleColor=Color.Lerp(Color.TransparentWhite, Color.White, factor);
				float growFactor=Mathx.Lerp(Rules.CircleShrinkFromFactor, 1, factor);
				float circleRadius=(Target.Parts.BoundingRadius+1)*growFactor;
				ISprite sprite=Rules.CircleSprite;
				Target.Renderer.DrawShipCircle(sprite, Target.Center, circleColor, circleRadius, cameraScale);
			}
			
			// Draw lines
			Rules.MovePathLine.Draw(origin, destLoc, pathColor, 0, 1);
			Rules.TargetPathLine.Draw(destLoc, Target.Center, Color.White, 0, 1);
			
			// Draw 'ghost' ship where it wants the position it wants to go
			ISprite radiusSprite=Rules.RadiusSprite;
			// Ring through the destination at the current orbit radius.
			float circleRad=destLoc.DistanceTo(Target.Center);
			Target.Renderer.DrawShipCircle(radiusSprite, Target.Center, Color.White, circleRad, cameraScale);
			// Half the interval is used for both the on phase and the off phase of the blink.
			float blinkInterval=Rules.BlinkInterval/2;
			Color ghostColor=pathColor*Color.Lerp(Rules.GhostColor, Rules.GhostBlinkColor,
																						Mathx.Blink((float) adjustTimeGiven, blinkInterval, blinkInterval, Rules.BlinkCount));
			Ship.Renderer.DrawShipGhost(destLoc, rotation, ghostColor);
			
			if(isPending&&_adjustingSince.HasValue) {
				Vector2D diff=Target.Center-destLoc;
				// Target centre in ship-local coordinates at the destination pose, for the
				// coverage test.
				Vector2D diffInLocal=diff.Rotate(-(float) rotation)+Ship.Parts.LocalCenter;
				Circle targetCircle=new Circle(diffInLocal, Target.Parts.BoundingRadius);
				float fadeFactor2=Mathx.InverseLerp((float) _adjustingSince.Value, (float) (_adjustingSince.Value+Rules.WeaponCoverageFadeInDuration), (float) App.Clock.Time);
				Color multiplyColor=new Color(1, 1, 1, fadeFactor2);
				foreach(WeaponBase weapon in Ship.Weapons.Where(w => w.IsOperational)) {
					// Weapons that would cover the target are drawn white and the others are
					// tinted; all of them fade in over WeaponCoverageFadeInDuration from the first
					// adjustment.
					Color areaColor=(weapon.IsInCoverage(targetCircle, true)? Color.White : Rules.WeaponOutOfCoverageColorFactor);
					weapon.DrawCoverageArea(destLoc, rotation, areaColor*multiplyColor);
				}
			}
		}

		/// <summary>
		/// One mover and four rotators, one rotator per ship-relative side.
		/// </summary>
		private void AddWidgets() {
			AddWidget(new MoverWidget(Rules.MoverWidget, this));
			AddWidget(new RotatorWidget(Rules.RotatorWidget, this, Direction.Up));
			AddWidget(new RotatorWidget(Rules.RotatorWidget, this, Direction.Right));
			AddWidget(new RotatorWidget(Rules.RotatorWidget, this, Direction.Left));
			AddWidget(new RotatorWidget(Rules.RotatorWidget, this, Direction.Down));
		}

		/// <summary>
		/// Example: with AttackRadius 100, not explicit, and the ship 60 from the target, the
		/// radius is 60, so the ship is not pulled outward. rot makes the ship-relative
		/// AttackRotation point along phi + π, the direction from loc back to the target.
		/// </summary>
		private void GetDestination(Vector2D fromShipCenter, out Vector2D loc, out Direction? rot) {
			Vector2D target=Target.Center;
			Direction phi=AttackAngle??target.DirectionTo(fromShipCenter);
			float radius=(IsExplicitAttackRadius? AttackRadius : Math.Min(AttackRadius, target.DistanceTo(fromShipCenter)));
			loc=target+Vector2D.FromAngle(phi)*radius;
			rot=(AttackRotation==null? (Direction?) null : (-(float) AttackRotation.Value+phi+(float) Math.PI));
		}
		
		/// <summary>
		/// Used once the ship is close in. Instead of a point on the circle, it offsets from the
		/// ship by dist − radius toward the target and by the arc length radius·Δφ sideways.
		/// Example: dist 120, radius 100 and Δφ 0.5 give 20 inward and 50 sideways. The rotation
		/// uses the current bearing rather than phi.
		/// </summary>
		private void GetDestinationOrbitHack(out Vector2D loc, out Direction? rot) {
			Vector2D target=Target.Center;
			Direction shipToTargetDir=target.DirectionTo(Ship.Center);
			Direction phi=AttackAngle??shipToTargetDir;
			Angle deltaPhi=shipToTargetDir.AngleTo(phi);
			float dist=target.DistanceTo(Ship.Center);
			float radius=(IsExplicitAttackRadius? AttackRadius : Math.Min(AttackRadius, dist));
			float sideWays=radius*(float) deltaPhi;
			float upWays=dist-radius;
			Vector2D targetNorm=(target-Ship.Center).Normalize();
			Vector2D targetPerp=targetNorm.Perp();
			loc=Ship.Center+targetNorm*upWays-targetPerp*sideWays;
			rot=(AttackRotation==null? (Direction?) null : (-(float) AttackRotation.Value+shipToTargetDir+(float) Math.PI));
		}
		
		private float EstimateFirepowerTowards(Vector2D testPoint) {
			float cost=0;
			// Only weapons whose part has operational integrity count.
			foreach(WeaponBase weapon in Ship.Weapons.Where(w => w.Part.HasOperationalIntegrity)) {
				if(weapon.IsInCoverage(testPoint, true)) {
					cost+=weapon.Rules.AIFirepowerRating;
				}
			}
			return cost;
		}
		
		private float GetMaxWeaponRange() {
			// Stays float.MinValue when no weapon qualifies.
			float range=float.MinValue;
			foreach(WeaponBase w in Ship.Weapons.Where(w => w.Part.HasOperationalIntegrity)) {
				float r=w.Rules.Range;
				range=Math.Max(range, r);
			}
			return range;
		}

		private void OnTargetShipSplit(Ship oldShip, Ship newShip) {
			// If the origin was cleaved away, follow the larger piece.
			if(oldShip.StructureContiguity.ContiguityOrigin==null) {
				if(newShip.Parts.TotalCost>oldShip.Parts.TotalCost) {
					Target=newShip;
				}
			}
		}
	}
}
