using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Particles.Dim2
{
	// State of a Particle (Particle.cs).

	public partial class Particle
	{
		#region Fields

		/// <summary>Position of the particle.</summary>
		public Vector2D Location;

		/// <summary>Rotation of the particle.</summary>
		public Direction Rotation;

		/// <summary>Scale of the particle.</summary>
		public Vector2D Scale;

		/// <summary>Change of location per second.</summary>
		public Vector2D Velocity;

		/// <summary>Change of rotation per second.</summary>
		public Angle RotationVelocity;

		/// <summary>Change of scale per second.</summary>
		public Vector2D ScaleVelocity;

		/// <summary>How long the particle lives.</summary>
		public Timing.Time Lifetime;

		/// <summary>How long the particle has lived.</summary>
		public Timing.Time Age;

		/// <summary>Color the particle is drawn with.</summary>
		public Color Color;

		#endregion
	}
}
