using System;
using Halfling.Math;

namespace Halfling.Audio.Null
{
	internal partial class NullAudioGroup : AudioGroup
	{
		/// <summary>
		/// The speed multiplier applied to sounds in this group. Default is 1.0f.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">If the speed is less than zero</exception>
		public override float Speed
		{
			get { return p_speed; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException("value", "Speed must not be less than zero.");
				if (value != p_speed)
				{
					p_speed = value;
					UpdateTotalSpeed();
				}
			}
		}
		
		internal void AddInstance(NullSoundInstance instance)
		{
			base.AddInstance(instance);
		}

		internal void RemoveInstance(NullSoundInstance instance)
		{
			base.RemoveInstance(instance);
		}

		private void UpdateTotalSpeed()
		{
			TotalSpeed = Speed;
			if (ParentGroup != null)
				TotalSpeed *= ((NullAudioGroup)ParentGroup).TotalSpeed;

			foreach (var library in SubGroups)
			{
				((NullAudioGroup)library).UpdateTotalSpeed();
			}
		}
	}
}
