/*
 * Places each particle of the slice at a random point of Circle: on its edge when Perimeter is
 * set, otherwise anywhere inside it.
 */
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;

namespace Halfling.Particles.Updaters
{
	[SerializeContent(Explicit = true)]
	[SerialDerivedType(TypeName = "SetRandomCircle")]
	public partial class ParticleSetRandomCircle : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)]
		public ParticleDataID LocationOut { get; set; }

		[Serialize(Optional = true)]
		public Circle Circle { get; set; }

		[Serialize(Optional = true)]
		public bool Perimeter { get; set; }

		unsafe protected override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			var outPtr = ((Vector2D*) state.GetParticleData(LocationOut, ParticleDataType.Vector2D)) + startIndex;

			var r = Rand ?? App.Rand;

			if(Perimeter)
			{
				for(int i = 0; i < count; ++i)
				{
					var angle = r.Angle();
					// A direction from a random angle is scaled by Radius and moved to the center,
					// so every point lies Radius away from Center.
					outPtr[i] = Circle.Center + Vector2D.FromAngle((float) angle) * Circle.Radius;
				}
			}
			else
			{
				// The inside case leaves the choice of point entirely to Rand.PointInCircle.
				for(int i = 0; i < count; ++i)
					outPtr[i] = r.PointInCircle(Circle);
			}
		}
	}
}
