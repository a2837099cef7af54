/*
 * Gives each particle in the slice a random 2D velocity. A speed from Speed and a direction from
 * Direction are drawn independently for each particle.
 */
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;

namespace Halfling.Particles.Updaters
{
	[SerializeContent(Explicit = true)]
	[SerialDerivedType(TypeName = "SetRandomVelocity")]
	public partial class ParticleSetRandomVelocity : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)]
		public ParticleDataID VelocityOut { get; set; }

		[Serialize(Optional = true)]
		public Range<float> Speed { get; set; }

		[Serialize(Optional = true)]
		public Range<Angle> Direction { get; set; }


		unsafe protected override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			var outPtr = ((Vector2D*) state.GetParticleData(VelocityOut, ParticleDataType.Vector2D)) + startIndex;

			var r = Rand ?? App.Rand;

			for(int i = 0; i < count; ++i)
			{
				var speed = r.Single(Speed);
				var dir = r.Angle(Direction);
				// The direction becomes a vector scaled by speed, so a drawn speed of 0 gives a
				// zero vector whatever the angle.
				outPtr[i] = Vector2D.FromAngle((float) dir) * speed;
			}
		}
	}
}
