using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;

namespace Halfling.Particles.Renderers
{
	/// <summary>
	/// A base implementation of particle renderer that supports Geometry as an object that stores internal
	/// geometry state.
	/// </summary>
	[ReflectiveSerialization(Explicit = true)]
	public abstract partial class BaseParticleRenderer<TGeometry> : IParticleRenderer
	{
		[Serialize(Optional = true)]
		public string Name { get; set; }

		public override string ToString()
		{
			if (string.IsNullOrEmpty(this.Name))
				return this.GetType().Name;
			return this.Name;
		}

		bool IParticleRenderer.AllowMultithreading => this.AllowMultithreading();

		/// <summary>
		/// Returns false to signal the particle system that this renderer doesn't support multithreaded execution for any reason.
		/// Reasons for disallowing multithreading include shared memory access, memory consumption, non-threadsafe operations in the
		/// update code, etc.
		/// </summary>
		protected virtual bool AllowMultithreading()
		{
			return true;
		}

		object IParticleRenderer.CreateGeometry(GraphicsManager gfx, int count) => this.CreateGeometry(gfx, count);
		void IParticleRenderer.AllocateGeometry(object geometry, int count) => this.AllocateGeometry((TGeometry)geometry, count);
		void IParticleRenderer.DeleteGeometry(object geometry, int startIndex, int count, ParticleDeleteMode deleteMode) => this.DeleteGeometry((TGeometry)geometry, startIndex, count, deleteMode);
		void IParticleRenderer.PreUpdateGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry) => this.PreUpdateGeometry(gfx, state, geometry);

		protected virtual void PreUpdateGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry)
		{
			//nothing here
		}

		void IParticleRenderer.UpdateGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry, int startIndex, int count) => this.UpdateGeometry(gfx, state, (TGeometry)geometry, startIndex, count);
		void IParticleRenderer.DrawGeometry(GraphicsManager gfx, object geometry, int count) => this.DrawGeometry(gfx, (TGeometry)geometry, count);
		Rect IParticleRenderer.CalculateBoundingRect(ParticleSystemState state, int startIndex, int count) => this.CalculateBoundingRect(state, startIndex, count);
	}
}
