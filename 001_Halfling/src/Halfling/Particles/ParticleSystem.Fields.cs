using System;
using Halfling.Geometry;
using Halfling.Graphics;

namespace Halfling.Particles
{
	// The state half of ParticleSystem (ParticleSystem.cs holds the methods).

	public partial class ParticleSystem
	{
		#region Fields

		private ParticleSystemDef p_def;

		private readonly GraphicsManager _gfx;

		private readonly ParticleSystemState _state;

		/// <summary>The renderer the current geometry was made by.</summary>
		private IParticleRenderer? _renderer;

		private object? _geometry;

		private bool _needUpdateGeometry = true;

		private Rect? _cachedBoundingRect;

		private bool _needUpdateBoundingRect = true;

		private object? _boundingRectLock;

		/// <summary>Set while Update emits, so the emission doesn't invalidate the cached state twice.</summary>
		private bool _suppressCachedStateInvalidation;

		/// <summary>Fraction of a particle carried over to the next Update's emission.</summary>
		private float _accumulatedParticles;

		#endregion

		#region Construction

		/// <summary>Makes an empty particle system drawn through <paramref name="gfx"/>.</summary>
		public ParticleSystem(GraphicsManager gfx, ParticleSystemDef def)
		{
			_gfx = gfx;
			p_def = def ?? throw new ArgumentNullException(nameof(def));
			_state = new ParticleSystemState(def.InitCapacity);
			_state.DeleteMode = def.DeleteMode;
			_state.ParticlesAllocated += OnParticlesAllocated;
			_state.ParticlesDeleted += OnParticlesDeleted;
		}

		#endregion

		#region Properties

		/// <summary>Whether Update emits Def.EmitPerSecond particles per second.</summary>
		public bool EnableEmission { get; set; } = true;

		/// <summary>Factor on the number of particles emitted.</summary>
		public float EmissionScale { get; set; } = 1f;

		/// <summary>The particle data of this system.</summary>
		public ParticleSystemState State => _state;

		#endregion
	}
}
