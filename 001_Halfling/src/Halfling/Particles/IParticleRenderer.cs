using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Particles
{
	/// <summary>
	/// Makes and draws the geometry of the particles of a particle system (the surface BaseParticleRenderer implements).
	/// The geometry is boxed; the system keeps it and hands it back on every call.
	/// </summary>
	public interface IParticleRenderer
	{
		/// <summary>Whether UpdateGeometry and CalculateBoundingRect may run on several ranges at once.</summary>
		bool AllowMultithreading { get; }

		object CreateGeometry(GraphicsManager gfx, int count);

		void AllocateGeometry(object geometry, int count);

		void DeleteGeometry(object geometry, int startIndex, int count, ParticleDeleteMode deleteMode);

		/// <summary>Called once before the (possibly parallel) UpdateGeometry calls of a frame.</summary>
		void PreUpdateGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry);

		void UpdateGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry, int startIndex, int count);

		void DrawGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry, int count);

		Rect CalculateBoundingRect(ParticleSystemState state, int startIndex, int count);
	}
}
