using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships.Parts.Propulsion
{
	/// <summary>
	/// Drives a ship's thrusters. Commands ask for a change of the ship-relative velocity (SRV: x and y velocity in
	/// the ship's frame and angular velocity); the manager solves how far to activate each thruster to get closest to
	/// it and applies their forces to the ship's body.
	/// </summary>
	internal class ThrusterManager : ShipComponent
	{
		#region Fields

		private readonly List<Thruster> _thrusters = new List<Thruster>();
		private float[] _levels = new float[0];

		#endregion

		#region Properties

		/// <summary>When set (for example while self-destructing) every thruster runs at full force.</summary>
		public bool AutoFullThrust { get; set; }

		/// <summary>Whether no thruster is pushing.</summary>
		public bool HasZeroThrust => _thrusters.All(t => t.ActivationLevel <= 0);

		public IReadOnlyList<Thruster> Thrusters => _thrusters;

		#endregion

		#region Constructors

		public ThrusterManager(Ship ship)
		{
			if (ship == null) throw new ArgumentNullException(nameof(ship));
		}

		#endregion

		#region Thrusters

		public void AddThruster(Thruster thruster)
		{
			if (thruster == null) throw new ArgumentNullException(nameof(thruster));
			if (!_thrusters.Contains(thruster)) _thrusters.Add(thruster);
		}

		public void RemoveThruster(Thruster thruster)
		{
			_thrusters.Remove(thruster);
		}

		#endregion

		#region Accelerations

		/// <summary>
		/// The SRV acceleration (x, y, angular) that a thruster gives at full activation.
		/// </summary>
		public Vector3D GetAccelerationOf(Thruster thruster)
		{
			float mass = Math.Max(Ship.Parts.Mass, 1e-3f);
			float inertia = GetInertia(mass);
			Vector2D force = thruster.FullForce;
			Vector2D arm = thruster.Location - Ship.Parts.LocalCenter;
			float torque = arm.X * force.Y - arm.Y * force.X;
			return new Vector3D(force.X / mass, force.Y / mass, torque / inertia);
		}

		/// <summary>
		/// For each SRV axis, the greatest acceleration the operational thrusters give in the sign of that axis of the
		/// given vector (0 where the vector's axis is 0).
		/// </summary>
		public Vector3D GetAccelerations(Vector3D direction)
		{
			float x = 0, y = 0, z = 0;
			foreach (Thruster t in _thrusters)
			{
				if (!t.IsOperational) continue;
				Vector3D a = GetAccelerationOf(t);
				x += SameSign(a.X, direction.X);
				y += SameSign(a.Y, direction.Y);
				z += SameSign(a.Z, direction.Z);
			}
			return new Vector3D(x, y, z);
		}

		public float GetPositiveXAcceleration() => SumAxis(0, 1);

		public float GetNegativeXAcceleration() => SumAxis(0, -1);

		public float GetPositiveYAcceleration() => SumAxis(1, 1);

		public float GetNegativeYAcceleration() => SumAxis(1, -1);

		#endregion

		#region Solving

		/// <summary>
		/// Works out each thruster's activation to reach the desired SRV (from the current one) as closely as the
		/// thrusters allow. The result takes effect with <see cref="CommitActivationLevels"/>.
		/// </summary>
		public void CalculateDesiredSRV(Vector3D desiredSRV)
		{
			int n = _thrusters.Count;
			if (_levels.Length != n) _levels = new float[n];

			if (AutoFullThrust)
			{
				for (int i = 0; i < n; i++) _levels[i] = _thrusters[i].IsOperational ? 1 : 0;
				return;
			}

			// Desired acceleration over one physics step.
			Vector3D current = GetCurrentSRV();
			float dt = 1f / Math.Max(1f, ZennoVikApp.Rules.Game.PhysicsUpdatesPerSecond);
			var want = new Vector3D((desiredSRV.X - current.X) / dt, (desiredSRV.Y - current.Y) / dt,
				(desiredSRV.Z - current.Z) / dt);

			Vector3D w = Ship.Rules.ThrusterSRFFactors;
			var accel = new Vector3D[n];
			for (int i = 0; i < n; i++)
			{
				accel[i] = _thrusters[i].IsOperational ? GetAccelerationOf(_thrusters[i]) : new Vector3D(0, 0, 0);
				_levels[i] = 0;
			}

			// Projected coordinate descent on the weighted squared error, each level kept in [0, 1].
			float rx = want.X, ry = want.Y, rz = want.Z;
			int iterations = Math.Max(1, Ship.Rules.ThrusterSolverIterations);
			for (int it = 0; it < iterations; it++)
			{
				for (int i = 0; i < n; i++)
				{
					Vector3D a = accel[i];
					float norm = w.X * a.X * a.X + w.Y * a.Y * a.Y + w.Z * a.Z * a.Z;
					if (norm <= 0) continue;
					float step = (w.X * a.X * rx + w.Y * a.Y * ry + w.Z * a.Z * rz) / norm;
					float level = Math.Max(0f, Math.Min(1f, _levels[i] + step));
					float delta = level - _levels[i];
					if (delta == 0) continue;
					_levels[i] = level;
					rx -= a.X * delta;
					ry -= a.Y * delta;
					rz -= a.Z * delta;
				}
			}
		}

		/// <summary>
		/// Sets the thrusters to the activations last worked out and pushes the ship's body with their forces.
		/// </summary>
		public void CommitActivationLevels()
		{
			var body = Ship.Physics.Body;
			for (int i = 0; i < _thrusters.Count; i++)
			{
				Thruster t = _thrusters[i];
				t.ActivationLevel = i < _levels.Length ? _levels[i] : 0;
				if (body == null || t.ActivationLevel <= 0) continue;

				Vector2D worldForce = Ship.TransformVectorToWorld(t.FullForce * t.ActivationLevel);
				Vector2D worldPoint = Ship.TransformPointToWorld(t.Location);
				body.ApplyForce(worldForce, worldPoint);
			}
		}

		#endregion

		#region Serialization

		public override void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
		{
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			base.WriteTo(writer, pt);
			writer.Write("AutoFullThrust", AutoFullThrust);
		}

		public override void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
		{
			if (reader == null) throw new ArgumentNullException(nameof(reader));
			base.ReadFrom(reader, pt);
			AutoFullThrust = reader.ReadOptional<bool>("AutoFullThrust", false);
		}

		#endregion

		#region Private Methods

		private float GetInertia(float mass)
		{
			var body = Ship.Physics.Body;
			if (body != null && body.Inertia > 0) return body.Inertia;
			float r = Math.Max(Ship.Parts.BoundingRadius, 0.5f);
			return 0.5f * mass * r * r;
		}

		private Vector3D GetCurrentSRV()
		{
			var body = Ship.Physics.Body;
			if (body == null) return new Vector3D(0, 0, 0);
			Vector2D v = Ship.TransformVectorFromWorld((Vector2D)body.LinearVelocity);
			return new Vector3D(v.X, v.Y, body.AngularVelocity);
		}

		private float SumAxis(int axis, int sign)
		{
			float sum = 0;
			foreach (Thruster t in _thrusters)
			{
				if (!t.IsOperational) continue;
				Vector3D a = GetAccelerationOf(t);
				float v = axis == 0 ? a.X : a.Y;
				if (Math.Sign(v) == sign) sum += v;
			}
			return sum;
		}

		private static float SameSign(float value, float direction)
		{
			if (direction > 0) return value > 0 ? value : 0;
			if (direction < 0) return value < 0 ? value : 0;
			return 0;
		}

		#endregion
	}
}
