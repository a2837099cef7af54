namespace ZennoVik.Ships.Parts
{
	using Halfling.Geometry;
	using Halfling.Serialization;
	using Halfling.Serialization.Generic;
	using ZennoVik.Ships.Crew.Jobs;
	using Game;
	using Game.Effects;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;

	/// <summary>
	/// Represents one "brain" of a ship. Contains the game logic for one part.
	/// </summary>
	[ReflectiveSerializable(Explicit=true)]
	abstract class PartComponent : IComparable<PartComponent>
	{
		// Events
		public event EventHandler<EventArgs> BecameOperational { add {if(this.e_becameOperational==null) this.Part.BecameOperational += this.OnBecameOperational; this.e_becameOperational += value;} remove {this.e_becameOperational -= value; if(this.e_becameOperational==null) this.Part.BecameOperational -= this.OnBecameOperational;} }
		EventHandler<EventArgs> e_becameOperational;

		public event EventHandler<EventArgs> BecameNonOperational { add {if(this.e_becameNonOperational==null) this.Part.BecameNonOperational += this.OnBecameNonOperational; this.e_becameNonOperational += value;} remove {this.e_becameNonOperational -= value; if(this.e_becameNonOperational==null) this.Part.BecameNonOperational -= this.OnBecameNonOperational;} }
		EventHandler<EventArgs> e_becameNonOperational;

		// Properties

		/// <summary>
		/// Gets the Part this PartComponent belongs to.
		/// </summary>
		public Part Part { get; private set; }

		/// <summary>
		/// Gets the Ship this PartComponent belongs to.
		/// </summary>
		public Ship Ship { get { return this.Part?.Ship; } }

		public GameRoot Game { get { return this.Part?.Game; } }

		/// <summary>
		/// Gets the rules object that describes how this PartComponent is supposed to behave.
		/// </summary>
		public PartComponentRules Rules { get; private set; }

		/// <summary>
		/// Gets the location of this PartComponent within its Ship.
		/// </summary>
		public virtual Vector2D Location { get { return ((Rect)this.Part.Rect).Center; } }

		/// <summary>
		/// Gets the rotation of this PartComponent within its Ship.
		/// </summary>
		public virtual Direction Rotation { get { return this.Part.Direction; } }

		public virtual float EffectFactor { get { return 1; } }

		public bool IsOperational { get { return this.Part.IsOperational; } }

		public virtual bool HasSaveState { get { return false; } }

		// Init
		protected PartComponent(Part part, PartComponentRules rules)
		{
			if(part == null) throw new ArgumentNullException("part");
			if(rules == null) throw new ArgumentNullException("rules");
			this.Part = part;
			this.Rules = rules;
		}

		public virtual void WriteTo(GenericSerialWriter writer)
		{
			if(writer == null) throw new ArgumentNullException("writer");
			writer.ReflectiveWrite(this);
		}

		public virtual void ReadFrom(GenericSerialReader reader)
		{
			if(reader == null) throw new ArgumentNullException("reader");
			reader.ReflectiveRead(this, false);
		}

		public int CompareTo(PartComponent pc)
		{
			if(pc==null) throw new ArgumentNullException("pc");
			int result = this.Part.Location.CompareTo(pc.Part.Location);
			return result!=0 ? result : String.Compare(this.Rules.ID, pc.Rules.ID, StringComparison.Ordinal);
		}

		/// <summary>
		/// Called when the containing Part is first created and attached to a Ship. Happens at startup and in OnPartAdded.
		/// </summary>
		public virtual void OnPartAttached()
		{
		}

		/// <summary>
		/// Called when the containing Part is detached from a Ship and before Destroy is called.
		/// </summary>
		public virtual void OnPartDetaching()
		{
		}

		public virtual void InitializeToMax()
		{
		}

		/// <summary>
		/// Creates Jobs for Ship's Job queue.
		/// </summary>
		public virtual IEnumerable<Job> GetJobs()
		{
			return Enumerable.Empty<Job>();
		}

		protected void PlayOneShotEffects(MultiEffectRules effect, bool anchored=false, Vector2D locOffset=default(Vector2D), Angle rotOffset=default(Angle))
		{
			if(effect == null) return;

			Vector2D  loc = this.Ship.TransformPointToWorld(this.Location     + locOffset);
			Direction rot = this.Ship.TransformRotationToWorld(this.Rotation  + (float)rotOffset);
			Vector2D  vel = (Vector2D)this.Ship.Physics.Body.GetLinearVelocityFromWorldPoint((Microsoft.Xna.Framework.Vector2)loc);

			if(Thread.CurrentThread == Halfling.App.Director.MainThread)
			{
				var playingEffect = effect.PlayOneShot(this.Game, loc, rot, vel);
				if(anchored) playingEffect.Components.Add(new EffectAnchor(this) { LocationOffset=locOffset, RotationOffset=rotOffset });
			}
			else
			{
				var game = this.Game;
				this.Game.ExecuteOnMainThread(() =>
				{
					var playingEffect = effect.PlayOneShot(game, loc, rot, vel);
					if(anchored) playingEffect.Components.Add(new EffectAnchor(this) { LocationOffset=locOffset, RotationOffset=rotOffset });
				});
			}
		}

		void OnBecameOperational(object sender, EventArgs eventArgs)
		{
			this.e_becameOperational?.Invoke(this, EventArgs.Empty);
		}

		void OnBecameNonOperational(object sender, EventArgs eventArgs)
		{
			this.e_becameNonOperational?.Invoke(this, EventArgs.Empty);
		}
	}
}
