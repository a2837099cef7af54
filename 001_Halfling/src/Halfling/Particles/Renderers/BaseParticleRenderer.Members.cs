using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Particles.Renderers
{
	// The members derived renderers override (BaseParticleRenderer.cs forwards the IParticleRenderer calls to them).

	public abstract partial class BaseParticleRenderer<TGeometry>
	{
		#region Geometry

		/// <summary>Makes the geometry for a system of at most <paramref name="count"/> particles.</summary>
		protected abstract TGeometry CreateGeometry(GraphicsManager gfx, int count);

		/// <summary>Makes room in the geometry for <paramref name="count"/> more particles.</summary>
		protected abstract void AllocateGeometry(TGeometry geometry, int count);

		/// <summary>Removes the geometry of the particles startIndex to startIndex + count - 1.</summary>
		protected abstract void DeleteGeometry(TGeometry geometry, int startIndex, int count, ParticleDeleteMode deleteMode);

		/// <summary>Updates the geometry of a range of particles; renderers that build all geometry when drawing leave it empty.</summary>
		protected virtual void UpdateGeometry(GraphicsManager gfx, ParticleSystemState state, TGeometry geometry, int startIndex, int count)
		{
		}

		/// <summary>Draws the geometry of the first <paramref name="count"/> particles.</summary>
		protected abstract void DrawGeometry(GraphicsManager gfx, ParticleSystemState state, TGeometry geometry, int count);

		/// <summary>The bounding rectangle of the drawn particles startIndex to startIndex + count - 1.</summary>
		protected abstract Rect CalculateBoundingRect(ParticleSystemState state, int startIndex, int count);

		#endregion
	}
}
