using System;
using System.Collections.Generic;
using Halfling.Particles.Dim2;

namespace Halfling.Scene.Dim2
{
	// Construction, settings and particles of the ParticleUpdater component (ParticleUpdater.cs).

	public partial class ParticleUpdater
	{
		#region Construction

		/// <summary>
		/// Creates a component that updates (and removes when dead) the particles of its list every scene update.
		/// </summary>
		/// <param name="updater">The strategy that moves and ages the particles.</param>
		public ParticleUpdater(IParticleUpdater updater)
		{
			if (updater == null)
				throw new ArgumentNullException(nameof(updater));

			Updater = updater;
		}

		#endregion

		#region Settings

		/// <summary>The strategy that moves and ages the particles.</summary>
		public IParticleUpdater Updater { get; }

		/// <summary>The live particles.</summary>
		public List<Particle> Particles { get; } = new List<Particle>();

		/// <summary>Multiplies the time the particles are updated by.</summary>
		public float SpeedFactor { get; set; } = 1f;

		#endregion
	}
}
