using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;

namespace Halfling.Particles.Renderers
{
	/// <summary>
	/// Describes a base class that handles implementing a particle renderer.
	/// <typeparamref name="TGeometry"/> can be any setting of your choosing
	/// but it will be boxed for collections stored within particle systems.
	/// </summary>
	[ReflectiveSerialization( Explicit = true )]
	public abstract partial class BaseParticleRenderer<TGeometry> : IParticleRenderer
	{
		/// <summary>
		/// Internal name of the particle renderer
		/// </summary>
		[Serialize( Optional = true )]
		public string Name { get; set; }

		/// <summary>
		/// Gets a user-friendly string that represents this particle renderer.
		/// </summary>
		/// <returns>
		/// A string that represents this particle renderer.
		/// </returns>
		public override string ToString()
		{
			// If there's no name use the type name (should never happen really)
			if ( string.IsNullOrEmpty( this.Name ) )
				return this.GetType().Name;

			// Otherwise, use the name
			return this.Name;
		}

		bool IParticleRenderer.AllowMultithreading => this.AllowMultithreading();
		/// <summary>
		/// Gets if the renderer can perform multithreaded rendering functions.
		/// Since particle systems can have N renderers, this must be true for
		/// all of them before the particle system attemps a multitasked update
		/// event.
		/// </summary>
		protected virtual bool AllowMultithreading() => true;

		object IParticleRenderer.CreateGeometry( GraphicsManager gfx, int count )
		{
			return this.CreateGeometry( gfx, count );
		}

		void IParticleRenderer.AllocateGeometry( object geometry, int count )
		{
			this.AllocateGeometry( (TGeometry)geometry, count );
		}

		void IParticleRenderer.DeleteGeometry( object geometry, int startIndex, int count, ParticleDeleteMode deleteMode )
		{
			this.DeleteGeometry( (TGeometry)geometry, startIndex, count, deleteMode );
		}

		void IParticleRenderer.PreUpdateGeometry( GraphicsManager gfx, ParticleSystemState state, object geometry )
		{
			this.PreUpdateGeometry( gfx, state, geometry );
		}

		/// <summary>
		/// Prepares the geometry for an update before the Update method is
		/// actually called. Basically this method is guaranteed to be called
		/// *first* before <see cref="UpdateGeometry(GraphicsManager, ParticleSystemState, TGeometry, int, int)"/>
		/// gets called, for example. The purpose of this method is to effectively
		/// set an up-front budget before multiple range updates are executed,
		/// for example <see cref="UpdateGeometry(GraphicsManager, ParticleSystemState, TGeometry, int, int)"/>
		/// could get called multiple times, on different threads, and this
		/// method would be used to grow the array up-front to a larger size
		/// that would prevent such a time from happening.
		/// </summary>
		protected virtual void PreUpdateGeometry( GraphicsManager gfx, ParticleSystemState state, object geometry ) { }

		void IParticleRenderer.UpdateGeometry( GraphicsManager gfx, ParticleSystemState state, object geometry, int startIndex, int count )
		{
			this.UpdateGeometry( gfx, state, (TGeometry)geometry, startIndex, count );
		}

		void IParticleRenderer.DrawGeometry( GraphicsManager gfx, ParticleSystemState state, object geometry, int count )
		{
			this.DrawGeometry( gfx, state, (TGeometry)geometry, count );
		}

		Rect IParticleRenderer.CalculateBoundingRect( ParticleSystemState state, int startIndex, int count )
		{
			return this.CalculateBoundingRect( state, startIndex, count );
		}
	}
}
