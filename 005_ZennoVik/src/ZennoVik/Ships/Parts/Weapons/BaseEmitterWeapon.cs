using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using ZennoVik.Bullets;
using ZennoVik.Game;

namespace ZennoVik.Ships.Parts.Weapons
{
	/// <summary>
	/// Rules of what a weapon emits when it fires: the bullet, how many per shot and how they spread.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	internal class BulletEmitterRules
	{
		/// <summary>The bullet fired (its rules are registered by ID as they are read).</summary>
		[Serial]
		public BulletRules Bullet;

		[Serial(Optional = true)]
		public int BulletsPerShot = 1;

		/// <summary>Total angle over which the bullets of one shot spread.</summary>
		[Serial(Optional = true)]
		public Angle Spread;

		/// <summary>How far the bullets reach.</summary>
		public float Range => Bullet.Range;

		/// <summary>The range the AI prefers to fight at.</summary>
		public float IdealRange => Bullet.IdealRange;
	}

	/// <summary>
	/// Fires bullets for a weapon and predicts where a moving target will be when they arrive.
	/// </summary>
	internal class BulletEmitter
	{
		public BulletEmitterRules Rules { get; }

		public BulletEmitter(BulletEmitterRules rules)
		{
			if (rules == null) throw new ArgumentNullException(nameof(rules));
			Rules = rules;
		}

		/// <summary>
		/// Where to aim from the spawn location so that a bullet meets the target, assuming the target keeps its
		/// velocity. Falls back to the target's current center when the bullet can never catch it.
		/// </summary>
		public Vector2D GetPredictedWorldTargetLoc(ITarget target, Vector2D worldSpawnLoc)
		{
			if (target == null) throw new ArgumentNullException(nameof(target));
			Vector2D toTarget = target.WorldCenter - worldSpawnLoc;
			Vector2D v = target.WorldVelocity;
			float speed = Rules.Bullet.Speed;

			// |toTarget + v t| = speed t  ->  (v.v - s^2) t^2 + 2 (toTarget.v) t + toTarget.toTarget = 0
			float a = v.X * v.X + v.Y * v.Y - speed * speed;
			float b = 2 * (toTarget.X * v.X + toTarget.Y * v.Y);
			float c = toTarget.X * toTarget.X + toTarget.Y * toTarget.Y;
			float t;
			if (Math.Abs(a) < 1e-6f)
			{
				t = Math.Abs(b) > 1e-6f ? -c / b : 0;
			}
			else
			{
				float disc = b * b - 4 * a * c;
				if (disc < 0) return target.WorldCenter;
				float sq = (float)Math.Sqrt(disc);
				float t1 = (-b - sq) / (2 * a), t2 = (-b + sq) / (2 * a);
				t = Math.Min(t1, t2);
				if (t < 0) t = Math.Max(t1, t2);
			}
			if (t <= 0 || float.IsNaN(t)) return target.WorldCenter;
			return target.WorldCenter + v * t;
		}

		/// <summary>
		/// Fires one shot into the game.
		/// </summary>
		public void Emit(GameRoot game, int playerIndex, Vector2D worldLoc, Direction worldDir, Vector2D inheritVelocity)
		{
			if (game == null) throw new ArgumentNullException(nameof(game));
			int count = Math.Max(1, Rules.BulletsPerShot);
			float spread = (float)Rules.Spread;
			for (int i = 0; i < count; i++)
			{
				float offset = count == 1 ? 0f : -spread / 2 + spread * i / (count - 1);
				var dir = new Direction((float)worldDir + offset);
				game.Bullets.Add(new Bullet(Rules.Bullet, playerIndex, worldLoc, dir, inheritVelocity));
			}
		}
	}

	/// <summary>
	/// Rules of a weapon that fires bullets from an emitter.
	/// </summary>
	[ReflectiveSerializable(Explicit = true)]
	internal abstract class BaseEmitterWeaponRules : WeaponRules
	{
		[Serial]
		public BulletEmitterRules Emitter;

		public override float Range => Emitter.Range;

		public override IEnumerable<Type> ComponentTypes
		{
			get
			{
				foreach (Type t in base.ComponentTypes) yield return t;
				yield return typeof(BaseEmitterWeapon);
			}
		}

		public override void AfterReflectiveDeserialize()
		{
			base.AfterReflectiveDeserialize();
			if (Emitter == null || Emitter.Bullet == null)
				throw new SerializeException("An emitter weapon needs an Emitter with a Bullet.");
		}
	}

	/// <summary>
	/// A weapon that fires bullets from its spawn location in its spawn direction, with the ship's velocity there.
	/// </summary>
	internal abstract class BaseEmitterWeapon : Weapon
	{
		public BulletEmitter Emitter { get; }

		protected BaseEmitterWeapon(Part part, BaseEmitterWeaponRules rules) : base(part, rules)
		{
			Emitter = new BulletEmitter(rules.Emitter);
		}

		/// <summary>Where bullets appear, in world space.</summary>
		public abstract Vector2D GetWorldSpawnLoc();

		/// <summary>Which way bullets fly, in world space.</summary>
		public abstract Direction GetWorldSpawnDir();

		protected override void Fire()
		{
			if (Game == null) return;
			Vector2D loc = GetWorldSpawnLoc();
			Vector2D inherit = Ship.Physics.Body != null
				? (Vector2D)Ship.Physics.Body.GetLinearVelocityFromWorldPoint(loc)
				: Vector2D.Zero;
			Emitter.Emit(Game, Ship.Metadata.PlayerIndex, loc, GetWorldSpawnDir(), inherit);
		}
	}
}
