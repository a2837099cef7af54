/*
 * Base class for a ship's small orders. It holds the owning ship, a random 64-bit ID, the player
 * and game times the order was given, and the messenger that gave it. Subclasses supply validity,
 * satisfaction, drawing and origins. WriteTo writes the ship under "Ship" and then reflectively
 * writes the marked properties, and the reader constructor reads them back in that same order.
 * Clone lets the subclass build the new instance and then copies the ID and timing fields onto it.
 */
using System;
using System.Collections.Generic;
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Random;
using Halfling.Serialization;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Commands {
	[ReflectiveSerializable( Explicit = true )]
	abstract class MicroCommand : IGenericSerializable, ICloneable<MicroCommand>, System.ICloneable {

		[BinarySerial]
		public long UniqueID { get; private set; }

		public Ship Ship { get; private set; }
		[BinarySerial]
		public Time PlayerTimeGiven { get; set; }
		[BinarySerial]
		public int GivenBy { get; set; }
		[Serial]
		public Time GameTimeGiven { get; set; }

		protected MicroCommand ( Ship ship ) {
			if ( ship == null )
				throw new ArgumentNullException( "ship" );

			UniqueID = CryptoRand.Instance.Int64();

			this.Ship = ship;

			// Both times start at Time.MaxValue until they are set through the public setters.
			PlayerTimeGiven = Time.MaxValue;
			GameTimeGiven = Time.MaxValue;
		}

		protected MicroCommand ( GenericSerialReader reader ) {
			if ( reader == null )
				throw new ArgumentNullException( "reader" );

			// A fresh ID is drawn first. UniqueID is marked for binary serialization, so the
			// reflective read below can replace it.
			UniqueID = CryptoRand.Instance.Int64();
					   
			Ship = reader.Read<Ship>( "Ship" );
			PlayerTimeGiven = Time.MinValue;
			reader.ReflectiveRead( this );
		}

		public virtual Boolean IsValid () {
			return true;
		}
		public virtual Boolean IsSatisfied () {
			return false;
		}

		public virtual void DrawUnderlay ( IEnumerable<Vector2D> origins, Single cameraScale, Int32 localMessengerID, Color colorFactor ) { }
		public virtual void DrawOverlay ( IEnumerable<Vector2D> origins, Single cameraScale, Int32 localMessengerID, Color colorFactor ) { }

		public abstract Vector2D NextCommandOrigin { get; }
		public abstract IEnumerable<Vector2D> GetOriginsOnShip ();

		protected abstract MicroCommand CloneSubclass ();
		public MicroCommand Clone () {
			var result = CloneSubclass();

			// Copying the ID lets the clone be matched to the same command.
			result.UniqueID = UniqueID;

			result.PlayerTimeGiven = PlayerTimeGiven;
			result.GivenBy = GivenBy;
			result.GameTimeGiven = GameTimeGiven;

			return result;
		}
		Object System.ICloneable.Clone () {
			return Clone();
		}

		public virtual void WriteTo ( GenericSerialWriter writer, ProgressTracker progressTracker ) {
			if ( writer == null )
				throw new ArgumentNullException( "writer" );

			writer.Write( "Ship", Ship );

			writer.ReflectiveWrite( this, progressTracker );
		}
	}
}
