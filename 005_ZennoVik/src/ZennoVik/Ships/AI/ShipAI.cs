using System;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Game;

namespace ZennoVik.Ships.AI
{
	/// <summary>
	/// Base of the computer players that steer ships. Attached to a ship (by <see cref="Ship.AI"/>), it runs
	/// <see cref="Update()"/> every <see cref="ShipAIRules.UpdateInterval"/> (every tick when that is zero); subclasses
	/// keep their state in serialized fields, which <see cref="WriteTo"/> and <see cref="ReadFrom"/> save and load.
	/// </summary>
	internal abstract class ShipAI : Component
	{
		#region Fields

		private Time _timeSinceUpdate;

		#endregion

		#region Properties

		public ShipAIRules Rules { get; }

		/// <summary>The ship this AI steers, or null while detached.</summary>
		public Ship Ship => Node as Ship;

		public GameRoot Game => Ship?.Game;

		#endregion

		#region Constructors

		protected ShipAI(ShipAIRules rules)
		{
			if (rules == null) throw new ArgumentNullException(nameof(rules));
			Rules = rules;
			UpdateBucket = UpdateBuckets.ShipAI;
		}

		#endregion

		#region Methods

		/// <summary>
		/// Decides what the ship does next (gives it commands).
		/// </summary>
		protected abstract void Update();

		protected override void Update(SceneRoot root)
		{
			if (Ship == null || !Ship.Exists) return;

			_timeSinceUpdate += root.Clock.DeltaTime;
			if ((float)Rules.UpdateInterval > 0 && _timeSinceUpdate < Rules.UpdateInterval) return;
			_timeSinceUpdate = (Time)0f;

			Update();
		}

		/// <summary>
		/// Saves the AI's serialized fields.
		/// </summary>
		public virtual void WriteTo(GenericSerialWriter writer)
		{
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			writer.ReflectiveWrite(this);
		}

		/// <summary>
		/// Loads the AI's serialized fields.
		/// </summary>
		public virtual void ReadFrom(GenericSerialReader reader)
		{
			if (reader == null) throw new ArgumentNullException(nameof(reader));
			reader.ReflectiveRead(this);
		}

		#endregion
	}
}
