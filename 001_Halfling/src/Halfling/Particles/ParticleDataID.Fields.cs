using System.Collections.Concurrent;

namespace Halfling.Particles
{
	// The state half of ParticleDataID (ParticleDataID.cs holds the methods): the ID and the name tables.

	public partial struct ParticleDataID
	{
		#region Fields

		private uint _id;

		private static readonly object s_lockObj;

		private static readonly ConcurrentDictionary<string, uint> s_idsByName;

		private static readonly ConcurrentDictionary<uint, string> s_namesByID;

		/// <summary>The ID the next new name gets (guarded by s_lockObj).</summary>
		private static uint s_nextID;

		/// <summary>The particle location, the data a renderer reads when none is named ("LOCATION_IN").</summary>
		public static ParticleDataID LocationIn => Allocate("LOCATION_IN");

		#endregion

		private partial class ParticleDataIDComparer
		{
			public static readonly ParticleDataIDComparer Instance;
		}
	}
}
