/*
 * Holds one timed profiling region: its start and end as offsets within a frame, a link to the
 * enclosing sample, a name and a display color. Duration is derived by subtracting StartTime from
 * EndTime.
 */
using System;
using Halfling.Graphics;

namespace Halfling.Developer.Profiling
{
	public class Sample
	{
		/// <summary>
		/// (time_from_app_init_to_when_sample_started - time_from_app_init_to_this_frame)
		/// </summary>
		public TimeSpan StartTime;

		/// <summary>
		/// time_from_app_init_to_when_sample_ended - time_from_app_init_to_when_sample_started
		/// </summary>
		public TimeSpan Duration => EndTime - StartTime;

		/// <summary>
		/// time_from_app_init_to_when_sample_ended - time_from_app_init_to_this_frame
		/// </summary>
		public TimeSpan EndTime;

		/// <summary>
		/// The profiler window nests samples by comparing this reference; a null parent places the
		/// sample directly under the window's root.
		/// </summary>
		public Sample ParentSample;
		public string Name;
		public Color Color;

		public Sample(Sample parentSample, TimeSpan startTime, string name, Color color)
		{
			ParentSample = parentSample;
			StartTime = startTime;
			Name = name;
			Color = color;
		}
	}
}
