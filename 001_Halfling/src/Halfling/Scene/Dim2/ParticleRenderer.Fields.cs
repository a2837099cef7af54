using System.Collections.Generic;
using Halfling.Particles.Dim2;

namespace Halfling.Scene.Dim2
{
	// Settings of the ParticleRenderer component (ParticleRenderer.cs).

	public partial class ParticleRenderer
	{
		#region Settings

		/// <summary>The strategy that draws the particles.</summary>
		public IParticleRenderer Renderer { get; }

		/// <summary>The updater components whose particles are drawn.</summary>
		public List<ParticleUpdater> UpdaterComponents { get; }

		/// <summary>Whether the particles are in world space (else they are in this node's space).</summary>
		public bool RenderInWorldSpace { get; set; }

		#endregion
	}
}
