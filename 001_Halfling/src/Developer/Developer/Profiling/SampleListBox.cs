using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Gui;
using HalflingTools.Graphics.Adapters;

namespace Halfling.Developer.Profiling
{
	/// <summary>
	/// Represents a list of <see cref="SampleTreeControl"/> objects.
	/// </summary>
	internal class SampleListBox : Box<SampleTreeControl>
	{
		#region Fields

		private readonly SampleTreeControl _ownerSample;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Gets or sets the sample's mark count.
		/// </summary>
		public int MarkCount { get; set; }

		#endregion Properties
		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SampleListBox"/> class.
		/// </summary>
		public SampleListBox(SampleTreeControl ownerSample)
		{
			this._ownerSample = ownerSample;

			// Setup default settings.
			this.DrawFlags = DrawFlags.Borders;
			this.LayoutMode = LayoutMode.Stretched;
			this.LayoutStretchedMode = LayoutStretchedMode.TopToBottom;
			this.BorderPadding = new BorderPadding(2, 2, 2, 2);
			this.AutoHeight = true;
			this.MarkCount = int.MinValue;
			this.GuiRenderer = PlainGuiRenderer.Instance;
		}

		#endregion Constructors
		#region Methods

		/// <summary>
		/// Adds a sample subtree.
		/// </summary>
		/// <param name="samples">The queue of samples.</param>
		/// <param name="totalTime">The total time sample time value.</param>
		public void AddSampleSubtree(Queue<Sample> samples, TimeSpan totalTime, bool rollingAvg, DateTime now)
		{
			if (samples == null)
				throw new ArgumentNullException("samples");

			var childSample = samples.Peek();

			var childControl = this.FindExistingControl(childSample);
			if (childControl == null)
			{
				int depth = this._ownerSample != null ? this._ownerSample.Depth + 1 : 0;
				childControl = new SampleTreeControl(this._ownerSample, childSample.Name, childSample.Color, depth);
				this.Add(childControl);
			}
			childControl.AddSamples(samples, totalTime, rollingAvg, now);

			childControl.MarkNum = this.MarkCount;
		}

		/// <summary>
		/// Culls sample controls that do not have any samples.
		/// </summary>
		/// <param name="totalTime">The total time span.</param>
		public void CullUnmarkedSamples(TimeSpan totalTime, bool rollingAvg, DateTime now)
		{
			foreach (var stc2 in this.Where(stc2 => stc2.MarkNum != this.MarkCount && stc2.LastUpdateTime > now - TimeSpan.FromSeconds(1)))
			{
				stc2.HasNoSamples(totalTime, rollingAvg, now);
				stc2.MarkNum = this.MarkCount;
			}
			for (int i = 0; i < this.Count; )
			{
				var stc = this[i];
				if (stc.MarkNum != this.MarkCount)
				{
					this.RemoveAt(i);
				}
				else
				{
					i++;
				}
			}
		}

		/// <summary>
		/// Sorts the control list so that they are displayed in order based on start time.
		/// </summary>
		public void SortByStartTime()
		{
			this.Sort((stc1, stc2) => stc1.AvgStartTime.CompareTo(stc2.AvgStartTime));
		}

		#region Private Methods

		/// <summary>
		/// Tries to find an existing control for a sample.
		/// </summary>
		/// <param name="sample">The sample.</param>
		/// <returns>The control corresponding to the sample.</returns>
		private SampleTreeControl FindExistingControl(Sample sample)
		{
			SampleTreeControl best = null;
			foreach (var stc in this)
			{
				if (stc.MarkNum != this.MarkCount && stc.Color == sample.Color && stc.Name == sample.Name)
				{
					if (best == null || stc.LastUpdateTime > best.LastUpdateTime)
					{
						best = stc;
					}
				}
			}
			return best;
		}

		#endregion Private Methods

		#endregion Methods
	}
}
