/*
 * Holds a turret's serialized settings and builds the Turret component for a part; its range comes
 * from the bullet rules rather than a field of its own.
 */
using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.PortableHashing;
using Halfling.Serialization;
using ZennoVik.Bullets;

namespace ZennoVik.Ships.Parts.Weapons
{
	/// <summary>
	/// Rules for a <see cref="Turret"/> for a part.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	[ReflectivePortableHashable]
	internal class TurretRules : WeaponRules
	{
		[Serial]
		[PortableHash]
		public Angle FiringArc;
		[Serial]
		[PortableHash]
		public Vector2D SpawnLoc;
		[Serial]
		[PortableHash]
		public Angle RotateSpeed;
		[Serial]
		[PortableHash]
		public Angle FireThresholdAngle;
		/// <summary>
		/// The only field here without PortableHash, so it is left out of the rules' portable hash.
		/// </summary>
		[Serial]
		public ISprite CoverageSectorSprite;
		[Serial]
		[PortableHash]
		public BulletRules Bullet;


		public override IEnumerable<Type> ComponentTypes
		{
			get
			{
				// Turret is the sole component type reported, matching what CreateComponent
				// builds.
				yield return typeof(Turret);
			}
		}

		public override float Range
		{
			// Reads through Bullet, so Bullet must be set before Range is used.
			get { return Bullet.Range; }
		}


		#region PartComponentRules Members

		public override PartComponent CreateComponent(Part part)
		{
			return new Turret(part, this);
		}

		#endregion
	}
}
