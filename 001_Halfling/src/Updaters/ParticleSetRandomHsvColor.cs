/*
 * Gives each particle in the slice a random color. Hue, saturation, value and alpha are each drawn
 * on their own from their ranges, then converted with Color.FromHSVA.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Random;
using Halfling.Serialization;

namespace Halfling.Particles.Updaters
{
	[SerializeContent(Explicit = true)]
	[SerialDerivedType(TypeName = "SetRandomHsvColor")]
	public partial class ParticleSetRandomHsvColor : BaseParticleDataUpdater
	{
		[Serialize(Optional = true)]
		public ParticleDataID ColorOut { get; set; }

		[Serialize(Optional = true)]
		public Range<float> HueRange { get; set; }

		[Serialize(Optional = true)]
		public Range<float> SaturationRange { get; set; }

		[Serialize(Optional = true)]
		public Range<float> ValueRange { get; set; }

		[Serialize(Optional = true)]
		public Range<float> AlphaRange { get; set; }

		protected unsafe override void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			var outPtr = ((Color*) state.GetParticleData(ColorOut, ParticleDataType.Color)) + startIndex;

			var r = Rand ?? App.Rand;

			for(int i = 0; i < count; ++i)
			{
				// Four draws per particle, always in hue, saturation, value, alpha order, so a
				// given source and slice yield the same colors.
				var hue = r.Single(HueRange);
				var sat = r.Single(SaturationRange);
				var val = r.Single(ValueRange);
				var a = r.Single(AlphaRange);

				// The colors are written through a Color view of the ColorOut channel, starting at
				// startIndex.
				outPtr[i] = Color.FromHSVA(hue, sat, val, a);
			}
		}
	}
}
