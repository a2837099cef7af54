/*
 * Adapts the untyped IParticleRenderer interface to renderers that work with a concrete TGeometry.
 * Each explicit interface member casts the object geometry to TGeometry and forwards it to the
 * matching protected member. An invalid cast throws InvalidCastException. Name is optionally
 * serialized and is used by ToString, which falls back to the runtime type name.
 */
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;

namespace Halfling.Particles.Renderers {
	[ReflectiveSerialization(Explicit = true)]
	public abstract partial class BaseParticleRenderer<TGeometry> : IParticleRenderer {
		[Serialize(Optional = true)]
		public string? Name { get; set; }

		/// <inheritdoc />
		public override string ToString() {
			if(string.IsNullOrEmpty( Name ))
				return GetType().Name;
			return Name;
		}

		bool IParticleRenderer.AllowMultithreading => AllowMultithreading();

		/// <summary>
		/// Multithreading is allowed unless a subclass overrides this to return false.
		/// </summary>
		protected virtual bool AllowMultithreading() => true;

		object IParticleRenderer.CreateGeometry(GraphicsManager gfx, int count) {
			return CreateGeometry(gfx, count)!;
		}

		void IParticleRenderer.AllocateGeometry(object geometry, int count) {
			AllocateGeometry((TGeometry)geometry, count);
		}

		void IParticleRenderer.DeleteGeometry(object geometry, int startIndex, int count, ParticleDeleteMode deleteMode) {
			DeleteGeometry((TGeometry)geometry, startIndex, count, deleteMode);
		}

		void IParticleRenderer.PreUpdateGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry) {
			PreUpdateGeometry(gfx, state, geometry);
		}

		/// <summary>
		/// This hook receives the geometry uncast, and by default it does nothing.
		/// </summary>
		protected virtual void PreUpdateGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry) { }

		void IParticleRenderer.UpdateGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry, int startIndex, int count) {
			UpdateGeometry(gfx, state, (TGeometry)geometry, startIndex, count);
		}

		void IParticleRenderer.DrawGeometry(GraphicsManager gfx, ParticleSystemState state, object geometry, int count) {
			DrawGeometry(gfx, state, (TGeometry)geometry, count);
		}

		Rect IParticleRenderer.CalculateBoundingRect(ParticleSystemState state, int startIndex, int count) {
			return CalculateBoundingRect(state, startIndex, count);
		}
	}
}
