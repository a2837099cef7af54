// Stand-in for FarseerPhysics.Dynamics.Body: a rigid body with fixtures, mass, velocities and impulses.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
	public enum BodyType
	{
		Static,
		Kinematic,
		Dynamic,
	}

	public class Body : IDisposable
	{
		#region Fields

		private Vector2 _position;
		private float _rotation;
		private Vector2 _localCenter;
		private float _mass, _invMass, _inertia, _invI;
		/// <summary>
		/// New bodies start dynamic in this stub, while Farseer's constructor makes them static
		/// until BodyType is set.
		/// </summary>
		private BodyType _bodyType = BodyType.Dynamic;

		internal Vector2 Sweep0; // center at the start of the step, for bullets

		#endregion

		#region Constructors

		public Body(World world, Vector2? position = null, float rotation = 0, object userdata = null)
		{
			if (world == null) throw new ArgumentNullException(nameof(world));
			World = world;
			FixtureList = new List<Fixture>();
			_position = position ?? Vector2.Zero;
			_rotation = rotation;
			UserData = userdata;
			Enabled = true;
			Awake = true;
			ResetMassData();
			world.AddBody(this);
		}

		#endregion

		#region Properties

		public World World { get; private set; }

		public List<Fixture> FixtureList { get; private set; }

		public object UserData { get; set; }

		/// <summary>
		/// Enabled and Awake only store the flag here; in Farseer, disabling a body removes its
		/// fixtures' broad-phase proxies, and putting it to sleep zeroes its velocities and forces.
		/// </summary>
		public bool Enabled { get; set; }

		public bool Awake { get; set; }

		public bool IsDisposed { get; private set; }

		public bool IsBullet { get; set; }

		/// <summary>
		/// Changing this does not recompute mass as Farseer's setter does, so inertia stays as it
		/// was until ResetMassData runs.
		/// </summary>
		public bool FixedRotation { get; set; }

		public float LinearDamping { get; set; }

		public float AngularDamping { get; set; }

		public float GravityScale { get; set; } = 1f;

		public BodyType BodyType
		{
			get { return _bodyType; }
			// Only the mass is recomputed here; Farseer's setter also zeroes the velocities when a
			// body becomes static and drops its contacts.
			set
			{
				_bodyType = value;
				ResetMassData();
			}
		}

		public bool IsStatic
		{
			get { return _bodyType == BodyType.Static; }
			set { BodyType = value ? BodyType.Static : BodyType.Dynamic; }
		}

		/// <summary>Location of the body origin in world space.</summary>
		public Vector2 Position
		{
			get { return _position; }
			// Stores the value only, while Farseer's setter goes through SetTransform, which also
			// moves the sweep and the fixtures' broad-phase proxies.
			set { _position = value; }
		}

		/// <summary>Rotation of the body in radians.</summary>
		public float Rotation
		{
			get { return _rotation; }
			set { _rotation = value; }
		}

		/// <summary>Velocity of the center of mass.</summary>
		public Vector2 LinearVelocity { get; set; }

		public float AngularVelocity { get; set; }

		/// <summary>Center of mass in body space.</summary>
		public Vector2 LocalCenter { get { return _localCenter; } }

		/// <summary>Center of mass in world space.</summary>
		public Vector2 WorldCenter
		{
			get { return GetWorldPoint(_localCenter); }
			internal set { _position = value - Transform.Rotate(_rotation, _localCenter); }
		}

		public float Mass { get { return _mass; } }

		/// <summary>Rotational inertia about the center of mass.</summary>
		public float Inertia { get { return _inertia; } }

		internal float InvMass { get { return _invMass; } }

		internal float InvI { get { return _invI; } }

		internal Vector2 Force;
		internal float Torque;

		public Category CollisionCategories
		{
			set { foreach (var f in FixtureList) f.CollisionCategories = value; }
		}

		public Category CollidesWith
		{
			set { foreach (var f in FixtureList) f.CollidesWith = value; }
		}

		public bool IsSensor
		{
			set { foreach (var f in FixtureList) f.IsSensor = value; }
		}

		public float Friction
		{
			set { foreach (var f in FixtureList) f.Friction = value; }
		}

		public float Restitution
		{
			set { foreach (var f in FixtureList) f.Restitution = value; }
		}

		/// <summary>
		/// Sets (or adds to) the collision handler of every fixture of the body.
		/// </summary>
		public event OnCollisionEventHandler OnCollision
		{
			add { foreach (var f in FixtureList) f.OnCollision += value; }
			remove { foreach (var f in FixtureList) f.OnCollision -= value; }
		}

		public event OnSeparationEventHandler OnSeparation
		{
			add { foreach (var f in FixtureList) f.OnSeparation += value; }
			remove { foreach (var f in FixtureList) f.OnSeparation -= value; }
		}

		#endregion

		#region Methods

		internal void AddFixture(Fixture fixture)
		{
			FixtureList.Add(fixture);
			ResetMassData();
		}

		public void DestroyFixture(Fixture fixture)
		{
			if (fixture == null) throw new ArgumentNullException(nameof(fixture));
			if (FixtureList.Remove(fixture))
			{
				World.OnFixtureRemoved(fixture);
				fixture.Body = null;
				ResetMassData();
			}
		}

		/// <summary>
		/// Recomputes mass, center of mass and inertia from the fixtures, keeping the center's velocity.
		/// </summary>
		public void ResetMassData()
		{
			Vector2 oldCenter = WorldCenterOrOrigin();
			_mass = 0;
			_inertia = 0;
			_localCenter = Vector2.Zero;
			if (_bodyType != BodyType.Dynamic)
			{
				_invMass = 0;
				_invI = 0;
				return;
			}

			Vector2 center = Vector2.Zero;
			foreach (var f in FixtureList)
			{
				if (f.Shape.Density == 0) continue;
				MassData md = f.Shape.ComputeMass();
				_mass += md.Mass;
				center += md.Mass * md.Centroid;
				_inertia += md.Inertia;
			}

			if (_mass > 0)
			{
				_invMass = 1f / _mass;
				center *= _invMass;
			}
			else
			{
				// Dynamic bodies always have mass, as in Farseer.
				_mass = 1;
				_invMass = 1;
			}

			if (_inertia > 0 && !FixedRotation)
			{
				_inertia -= _mass * Vector2.Dot(center, center);
				_invI = _inertia > 0 ? 1f / _inertia : 0;
			}
			else
			{
				_inertia = 0;
				_invI = 0;
			}

			_localCenter = center;
			Vector2 newCenter = WorldCenterOrOrigin();
			// Keep the velocity of the new center consistent with the rotation.
			LinearVelocity += Cross(AngularVelocity, newCenter - oldCenter);
		}

		private Vector2 WorldCenterOrOrigin()
		{
			return _position + Transform.Rotate(_rotation, _localCenter);
		}

		public Vector2 GetWorldPoint(Vector2 localPoint)
		{
			return Transform.Apply(_position, _rotation, localPoint);
		}

		public Vector2 GetLocalPoint(Vector2 worldPoint)
		{
			return Transform.Inverse(_position, _rotation, worldPoint);
		}

		public Vector2 GetWorldVector(Vector2 localVector)
		{
			return Transform.Rotate(_rotation, localVector);
		}

		public Vector2 GetLocalVector(Vector2 worldVector)
		{
			return Transform.InvRotate(_rotation, worldVector);
		}

		public Vector2 GetLinearVelocityFromWorldPoint(Vector2 worldPoint)
		{
			return LinearVelocity + Cross(AngularVelocity, worldPoint - WorldCenter);
		}

		public Vector2 GetLinearVelocityFromLocalPoint(Vector2 localPoint)
		{
			return GetLinearVelocityFromWorldPoint(GetWorldPoint(localPoint));
		}

		public void ApplyLinearImpulse(Vector2 impulse)
		{
			if (_bodyType != BodyType.Dynamic) return;
			LinearVelocity += _invMass * impulse;
		}

		public void ApplyLinearImpulse(Vector2 impulse, Vector2 point)
		{
			if (_bodyType != BodyType.Dynamic) return;
			LinearVelocity += _invMass * impulse;
			AngularVelocity += _invI * Cross(point - WorldCenter, impulse);
		}

		public void ApplyAngularImpulse(float impulse)
		{
			if (_bodyType != BodyType.Dynamic) return;
			AngularVelocity += _invI * impulse;
		}

		public void ApplyForce(Vector2 force)
		{
			// Forces add up on any body type and Awake is left alone, while Farseer's ApplyForce
			// and ApplyTorque act only on dynamic bodies and wake them.
			Force += force;
		}

		public void ApplyForce(Vector2 force, Vector2 point)
		{
			Force += force;
			Torque += Cross(point - WorldCenter, force);
		}

		public void ApplyTorque(float torque)
		{
			Torque += torque;
		}

		/// <summary>
		/// Makes a copy of this body and its fixtures in the given world (the same world when null).
		/// </summary>
		public Body DeepClone(World world = null)
		{
			var body = new Body(world ?? World, _position, _rotation, UserData)
			{
				_bodyType = _bodyType,
				IsBullet = IsBullet,
				FixedRotation = FixedRotation,
				LinearDamping = LinearDamping,
				AngularDamping = AngularDamping,
				GravityScale = GravityScale,
				Enabled = Enabled,
			};
			foreach (var f in FixtureList) f.CloneOnto(body);
			body.ResetMassData();
			body.LinearVelocity = LinearVelocity;
			body.AngularVelocity = AngularVelocity;
			return body;
		}

		/// <summary>
		/// Removes the body from its world.
		/// </summary>
		public void Dispose()
		{
			if (IsDisposed) return;
			IsDisposed = true;
			World.RemoveBody(this);
		}

		internal static float Cross(Vector2 a, Vector2 b)
		{
			return a.X * b.Y - a.Y * b.X;
		}

		internal static Vector2 Cross(float s, Vector2 a)
		{
			return new Vector2(-s * a.Y, s * a.X);
		}

		#endregion
	}
}
