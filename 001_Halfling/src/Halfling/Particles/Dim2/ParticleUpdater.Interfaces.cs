using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;

namespace Halfling.Particles.Dim2
{
	// Settings and fields of ParticleUpdater (ParticleUpdater.cs); its UpdateParticles(Time, List<Particle>) is the
	// IParticleUpdater surface.
	public partial class ParticleUpdater : IParticleUpdater
	{
		#region Settings

		/// <summary>Change of the particles' rotation speed per second.</summary>
		[Serialize(Optional = true)]
		public Angle RotationAcceleration { get; set; }

		/// <summary>Change of the particles' scale speed per second.</summary>
		[Serialize(Optional = true)]
		public Vector2D ScaleAcceleration { get; set; }

		/// <summary>Fraction of the velocity kept after one second (1 = no drag).</summary>
		[Serialize(Optional = true)]
		public float DragFactor { get; set; }

		/// <summary>Fraction of the rotation speed kept after one second (1 = no drag).</summary>
		[Serialize(Optional = true)]
		public float RotationDragFactor { get; set; }

		/// <summary>Fraction of the scale speed kept after one second (1 = no drag).</summary>
		[Serialize(Optional = true)]
		public float ScaleDragFactor { get; set; }

		#endregion

		#region Fields

		private Vector2D p_acceleration;
		private Direction p_accelerationDirection;
		private float p_accelerationMagnitude;
		private Color[] p_colors;

		#endregion
	}
}
