/*
 * Orders a ship to attack one part of another ship. The command stays valid while the target part
 * is not destroyed and its ship exists, is significant and is an enemy. It counts as satisfied
 * once the target's operational health reaches zero, but only if the target had some health when
 * the command was made. Drawing links each origin to the target and puts a reticle on it. For
 * commands from the local messenger it also draws a shrinking nine-slice frame. The origins are
 * the ship's operational weapons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Input.Buttons;
using Halfling.Resources;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Weapons;

namespace ZennoVik.Ships.Commands {
	class PartTargetMicroCommand : MicroCommand {
		[Serial]
		public Part Target { get; private set; }
		[Serial]
		public Boolean SatisfiedWhenOperationalDestroyed { get; set; }

		public PartTargetMicroCommandRules Rules {
			get { return Ship.Rules.Commands.PartTarget; }
		}

		public override Vector2D NextCommandOrigin {
			get { return Target.WorldCenter; }
		}

		public PartTargetMicroCommand ( Ship ship, Part target )
			: base( ship ) {
			if ( target == null )
				throw new ArgumentNullException( "target" );

			Target = target;
			// A target already at zero operational health would satisfy the command at once, so
			// such a command never reports satisfied.
			SatisfiedWhenOperationalDestroyed = target.OperationalHealth > 0;
		}
		public PartTargetMicroCommand ( GenericSerialReader reader )
			: base( reader ) { }

		public override Boolean IsValid () {
			return
				Target.Ship != null
				&& !Target.IsDestroyed
				&& Target.Ship.IsSignificant
				&& Target.Ship.IsEnemiesWith( Ship );
		}
		public override Boolean IsSatisfied () {
			return SatisfiedWhenOperationalDestroyed && Target.OperationalHealth == 0;
		}

		public override void DrawOverlay ( IEnumerable<Vector2D> origins, Single cameraScale, Int32 localMessengerID, Color colorFactor ) {
			App.Renderer.SetToMaterial( null );
			Vector2D position;

			position = Target.WorldCenter;
			foreach ( var origin in origins )
				Rules.TargetLine.Draw( origin, position, colorFactor, 0, cameraScale );

			var timeSinceCommand = GivenBy == localMessengerID ? App.Clock.Time - PlayerTimeGiven : Time.MaxValue;
			var shrinkDuration = (Single)Rules.TargetNineSliceShrinkDuration;
			if ( timeSinceCommand >= (Time)0f ) {
				// Example: with a 0.5 duration and 0.25 elapsed, shrinkStep is 0.5, so the frame
				// is halfway from transparent white to colorFactor, and its inflate is half the
				// starting value.
				var shrinkStep = Mathx.InverseLerp( 0, shrinkDuration, (Single)timeSinceCommand );
				var shrinkColor = Color.Lerp( Color.TransparentWhite, colorFactor, shrinkStep );
				var shrinkInflate = Mathx.Lerp( Rules.TargetNineSliceShrinkFromInflate, 0, shrinkStep );

				// The inflate is added on both sides of each axis, which is why it is doubled.
				var size = (Vector2D)Target.Size + ( new Vector2D( shrinkInflate, shrinkInflate ) * 2 );

				var shrinkShape = Rect.CenteredOn( position, size );
				Rules.TargetNineSlice.Draw( shrinkShape, Target.Ship.Rotation, shrinkColor );
			}

			App.Renderer.SetToMaterial( Rules.ReticleSprite );
			var shape = Rect.CenteredOn( position, Rules.ReticleSprite.Size );
			var reticle = new Quad( shape, Rules.ReticleSprite );
			reticle.SetColor( Rules.ReticleSprite.VertexColor * colorFactor );
			App.Renderer.Draw( ref reticle );
		}

		public override IEnumerable<Vector2D> GetOriginsOnShip () {
			foreach ( var weapon in Ship.Parts.OfType<WeaponBase>() ) {
				if ( weapon.IsOperational )
					yield return weapon.Origin;
			}
		}

		protected override MicroCommand CloneSubclass () {
			// Only ship and target are passed here. The base Clone copies ID and timing, while
			// SatisfiedWhenOperationalDestroyed is worked out again from the target's current
			// health.
			return new PartTargetMicroCommand( Ship, Target );
		}
	}
}
