using System;

namespace Halfling.Particles
{
	// The state half of ParticleEmitter (ParticleEmitter.cs holds the methods).

	public partial class ParticleEmitter
	{
		#region Fields

		private ParticleEmitterDef p_def;

		/// <summary>Fraction of a particle carried over to the next Update.</summary>
		private float _accumulatedParticles;

		#endregion

		#region Construction

		public ParticleEmitter(ParticleEmitterDef def, IParticleEmitterTarget? emitsTo)
		{
			p_def = def ?? throw new ArgumentNullException(nameof(def));
			EmitsTo = emitsTo;
		}

		#endregion

		#region Properties

		/// <summary>Where the emitted particles go; Update does nothing while it is null.</summary>
		public IParticleEmitterTarget? EmitsTo { get; set; }

		/// <summary>Factor on the number of particles emitted.</summary>
		public float EmissionScale { get; set; } = 1f;

		#endregion
	}
}
