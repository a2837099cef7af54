/*
 * Gives each particle in a batch a velocity pointing straight away from a fixed point, with a
 * speed drawn at random per particle from a range.
 */
using Halfling.Geometry;
using Halfling.Serialization;

namespace Halfling.Particles.Updaters
{
	[SerializeContent(Explicit = true), SerialDerivedType(TypeName = "SetRandomVelocityFromPoint")]
	public class ParticleSetRandomVelocityFromPoint : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)]
		public ParticleDataID LocationIn { get; set; }

		[Serialize(Optional = true)]
		public ParticleDataID VelocityOut { get; set; }

		[Serialize(Optional = true)]
		public Range<float> Speed { get; set; }
		
		[Serialize(Optional = true)]
		public Vector2D AwayFromPoint { get; set; }

		protected override unsafe void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			// Both pointers are offset by startIndex, so index i addresses particle startIndex +
			// i.
			var locationIn = (Vector2D*) state.GetParticleData(LocationIn, ParticleDataType.Vector2D) + startIndex;
			var velocityOut = (Vector2D*) state.GetParticleData(VelocityOut, ParticleDataType.Vector2D) + startIndex;
			// Uses the updater's own Rand if set, otherwise App.Rand.
			var r = Rand ?? App.Rand;
			for (var i = 0; i < count; i++)
			{
				var speed = r.Single(Speed);
				// Unit direction from the point to the particle: with the point at (0,0) and the
				// particle at (3,4), this gives (0.6,0.8), so a speed of 5 yields (3,4).
				var normal = (locationIn[i] - AwayFromPoint).Normalize();
				velocityOut[i] = normal * speed;
			}
		}
	}
}
