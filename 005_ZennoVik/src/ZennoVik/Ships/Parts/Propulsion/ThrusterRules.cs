using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Serialization;

namespace ZennoVik.Ships.Parts.Propulsion
{
	/// <summary>
	/// Rules of a thruster part component: where on the part it sits, which way it pushes (its rotation) and how hard.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	[SerialDerivedType(TypeName = "Thruster")]
	internal class ThrusterRules : ChainablePartComponentRules
	{
		/// <summary>Force at full activation, pushing the ship in the thruster's direction.</summary>
		[Serial]
		public float Force;

		public override IEnumerable<Type> ComponentTypes { get { yield return typeof(Thruster); } }

		public override PartComponent CreateComponent(Part part)
		{
			return new Thruster(part, this);
		}
	}

	/// <summary>
	/// A thruster on a ship part. The ship's <see cref="ThrusterManager"/> sets how far it is activated.
	/// </summary>
	internal class Thruster : ChainablePartComponent
	{
		private float _activationLevel;

		public new ThrusterRules Rules { get; }

		/// <summary>Activation from 0 (off) to 1 (full force).</summary>
		public float ActivationLevel
		{
			get { return _activationLevel; }
			set { _activationLevel = Math.Max(0f, Math.Min(1f, value)); }
		}

		/// <summary>The force at full activation, in ship space.</summary>
		public Vector2D FullForce => Vector2D.FromAngle(Rotation) * (Rules.Force * EffectFactor);

		public Thruster(Part part, ThrusterRules rules) : base(part, rules)
		{
			Rules = rules;
		}

		public override void OnPartAttached()
		{
			base.OnPartAttached();
			Ship.Thrusters.AddThruster(this);
		}

		public override void OnPartDetaching()
		{
			Ship.Thrusters.RemoveThruster(this);
			ActivationLevel = 0;
			base.OnPartDetaching();
		}
	}
}
