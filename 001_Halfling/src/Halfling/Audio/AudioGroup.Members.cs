using System;
using System.Collections.Generic;

namespace Halfling.Audio
{
	public abstract partial class AudioGroup
	{
		#region Fields

		private readonly List<WeakReference<AudioGroup>> _subGroupsThreaded;
		private readonly List<SoundInstance> _instancesThreaded;
		private WeakReference<AudioGroup> _parentGroupReferenceToThis;
		protected float p_speed = 1.0f;
		protected FilterParams? p_filter;

		#endregion

		#region Properties

		/// <summary>Gets or sets the volume factor of the group (and its subgroups).</summary>
		public virtual float Volume { get; set; } = 1.0f;

		/// <summary>Gets or sets the speed factor of the group (and its subgroups).</summary>
		public abstract float Speed { get; set; }

		/// <summary>Gets or sets the filter of the group, or null for none.</summary>
		public abstract FilterParams? Filter { get; set; }

		#endregion
	}
}
