/*
 * Records one named, colored profiling interval; ParentSample links nested intervals into a tree,
 * and only code within this assembly sets EndTime after construction.
 */
using System;
using Halfling.Graphics;

namespace Halfling.Developer.Profiling
{
	public class Sample
	{
		public Sample ParentSample { get; }

		public TimeSpan StartTime { get; }

		/// <summary>
		/// The profiler window computes duration as EndTime minus StartTime.
		/// </summary>
		public TimeSpan EndTime { get; internal set; }

		public string Name { get; }

		public Color Color { get; }


		public Sample(Sample parentSample, TimeSpan startTime, string name, Color color)
		{
			ParentSample = parentSample;
			StartTime = startTime;
			Name = name;
			Color = color;
		}
	}
}
