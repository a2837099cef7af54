using System;
using System.Collections.Generic;

namespace Halfling.Particles
{
	// The state half of ParticleSystemState (ParticleSystemState.cs holds the methods): the particle data blocks,
	// one per (data type, data ID), all with room for the same number of particles.

	public partial class ParticleSystemState
	{
		#region Fields

		/// <summary>Alignment in bytes of every particle data block.</summary>
		private const int ALIGNMENT = 16;

		/// <summary>Number of ParticleDataType values (set by the static constructor).</summary>
		private static readonly int TYPE_COUNT;

		/// <summary>Every data block, in the order they were made.</summary>
		private readonly List<ParticleData> _allDatas = new List<ParticleData>();

		/// <summary>Data blocks by [data type][data ID]; null where none was asked for yet.</summary>
		private readonly ParticleData?[]?[] _d;

		/// <summary>Number of particles every data block has room for.</summary>
		private int _capacity;

		/// <summary>Flag the blocks asked for since the last DeallocUnused carry.</summary>
		private bool _usedFlag;

		#endregion

		#region Construction

		/// <summary>
		/// Makes an empty state whose data blocks start with room for <paramref name="initCapacity"/> particles
		/// (at least one).
		/// </summary>
		public ParticleSystemState(int initCapacity = 0)
		{
			_capacity = Math.Max(initCapacity, 1);
			_d = new ParticleData?[TYPE_COUNT][];
		}

		#endregion

		#region Properties

		/// <summary>Number of live particles.</summary>
		public int ParticleCount { get; private set; }

		/// <summary>How DeleteParticles closes the gap: move the last particles into it, or keep the order.</summary>
		public ParticleDeleteMode DeleteMode { get; set; }

		#endregion

		private partial class ParticleData
		{
			/// <summary>The aligned start of the block.</summary>
			public unsafe byte* Pointer;

			/// <summary>What MemoryTools.DeallocAligned frees (IntPtr.Zero once freed).</summary>
			private IntPtr _dealloc;

			public ParticleDataType Type { get; }

			public ParticleDataID ID { get; }

			/// <summary>Set to the state's used flag whenever the block is asked for.</summary>
			public bool UsedFlag { get; set; }
		}
	}
}
