/*
 * Extension methods that draw random Colors from an IRand; every overload throws
 * ArgumentNullException when rand is null.
 */
using System; using Halfling.Random;

namespace Halfling.Graphics
{
	public static partial class Extensions 
	{
		public static Color Color(this IRand rand)
		{
			if(rand == null) {
				throw new ArgumentNullException("rand");
			}

			// Alpha is drawn like the three color channels; the next overload takes a fixed alpha
			// instead.
			return new Color(rand.Single(), rand.Single(), rand.Single(), rand.Single());
		}

		public static Color Color(this IRand rand, float alpha)
		{
			if(rand == null) {
				throw new ArgumentNullException("rand");
			}

			return new Color(rand.Single(), rand.Single(), rand.Single(), alpha);
		}

		public static Color Color(this IRand rand, Color low, Color high)
		{
			if(rand == null) {
				throw new ArgumentNullException("rand");
			}

			// Each channel is drawn separately between the matching channels of low and high, so
			// the channels vary independently.
			return new Color(
				rand.Single(low.R, high.R),
				rand.Single(low.G, high.G),
				rand.Single(low.B, high.B),
				rand.Single(low.A, high.A)
			);
		}
	}
}
