/*
 * Base for the serializable steps that read and write per-particle data. The host calls the
 * explicit interface members. UpdateParticles there runs the subclass's work only while Enabled is
 * set, and AllowMultithreading forwards to a virtual that subclasses may turn off.
 */
using Halfling.Random;
using Halfling.Serialization;

namespace Halfling.Particles.Updaters
{
	[SerializeContent(Explicit = true)]
	public abstract class BaseParticleDataUpdater : IParticleDataUpdater
	{
		[Serialize(Optional = true)]
		public string Name { get; set; }

		[Serialize(Optional = true)]
		public bool Enabled { get; set; }

		[Serialize(Optional = true)]
		public bool UpdateAfterInit { get; set; }

		/// <summary>The random source of the random-setting updaters; null means App.Rand.</summary>
		public Rand Rand { get; set; }


		public override string ToString()
		{
			// An unnamed updater shows its runtime type name instead.
			if(string.IsNullOrEmpty(Name))
				return GetType().Name;
			else
				return Name;
		}


		bool IParticleDataUpdater.AllowMultithreading => AllowMultithreading();

		protected virtual bool AllowMultithreading() => true;

		void IParticleDataUpdater.UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count)
		{
			if(Enabled)
				UpdateParticles(state, dt, startIndex, count);
		}

		protected abstract void UpdateParticles(ParticleSystemState state, float dt, int startIndex, int count);
	}
}
