using Halfling.Geometry;
using Halfling.Timing;

namespace Halfling.Particles.Dim2
{
	// Settings of ParticleSpawner (ParticleSpawner.cs), and its IParticleSpawner surface.

	public partial class ParticleSpawner : IParticleSpawner
	{
		#region Settings

		/// <summary>Time between two spawned particles.</summary>
		[Serialization.Serialize(Optional = true)]
		public Time SpawnInterval { get; set; }

		/// <summary>Center of the spawning area, in the effect's space.</summary>
		[Serialization.Serialize(Optional = true)]
		public Vector2D SpawnCenter { get; set; }

		/// <summary>Directions from the center in which particles spawn.</summary>
		[Serialization.Serialize(Optional = true)]
		public Arc SpawnArc { get; set; }

		/// <summary>Least distance from the center at which particles spawn.</summary>
		[Serialization.Serialize(Optional = true)]
		public float SpawnMinDistance { get; set; }

		/// <summary>Greatest distance from the center at which particles spawn.</summary>
		[Serialization.Serialize(Optional = true)]
		public float SpawnMaxDistance { get; set; }

		/// <summary>Range of the particles' initial rotation.</summary>
		[Serialization.Serialize(Optional = true)]
		public Arc RotationRange { get; set; }

		/// <summary>Least initial scale.</summary>
		[Serialization.Serialize(Optional = true)]
		public Vector2D MinScale { get; set; }

		/// <summary>Greatest initial scale.</summary>
		[Serialization.Serialize(Optional = true)]
		public Vector2D MaxScale { get; set; }

		/// <summary>Range of the directions of the particles' initial velocity.</summary>
		[Serialization.Serialize(Optional = true)]
		public Arc VelocityDirectionRange { get; set; }

		/// <summary>Least initial speed.</summary>
		[Serialization.Serialize(Optional = true)]
		public float MinVelocityMagnitude { get; set; }

		/// <summary>Greatest initial speed.</summary>
		[Serialization.Serialize(Optional = true)]
		public float MaxVelocityMagnitude { get; set; }

		/// <summary>Least rotation speed (per second).</summary>
		[Serialization.Serialize(Optional = true)]
		public Angle MinRotationVelocity { get; set; }

		/// <summary>Greatest rotation speed (per second).</summary>
		[Serialization.Serialize(Optional = true)]
		public Angle MaxRotationVelocity { get; set; }

		/// <summary>Least change of scale per second.</summary>
		[Serialization.Serialize(Optional = true)]
		public Vector2D MinScaleVelocity { get; set; }

		/// <summary>Greatest change of scale per second.</summary>
		[Serialization.Serialize(Optional = true)]
		public Vector2D MaxScaleVelocity { get; set; }

		/// <summary>Least lifetime of a particle.</summary>
		[Serialization.Serialize(Optional = true)]
		public Time MinLifetime { get; set; }

		/// <summary>Greatest lifetime of a particle.</summary>
		[Serialization.Serialize(Optional = true)]
		public Time MaxLifetime { get; set; }

		#endregion
	}
}
