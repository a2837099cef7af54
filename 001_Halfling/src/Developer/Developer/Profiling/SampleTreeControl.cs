using System;
using System.Collections.Generic;
using Halfling.Gui;
using Halfling.Graphics;
using Halfling.Geometry;

namespace Halfling.Developer.Profiling
{
	/// <summary>
	/// Represents a sample log GUI node.
	/// </summary>
	internal class SampleTreeControl : Box
	{
		#region Fields

		private readonly SampleSetControl _ssc;
		private readonly SampleListBox _subSamples;
		private readonly SampleTreeControl _parentSample;

		private readonly Button _expandBtn;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Gets the color of the control.
		/// </summary>
		public Color Color { get { return this._ssc.Color; } }

		/// <summary>
		/// Gets the sample depth.
		/// </summary>
		public int Depth { get { return this._ssc.Depth; } }

		/// <summary>
		/// Gets the average start time.
		/// </summary>
		public TimeSpan AvgStartTime { get { return this._ssc.AvgStartTime; } }

		/// <summary>
		/// Gets the average end time.
		/// </summary>
		public TimeSpan AvgEndTime { get { return this._ssc.AvgEndTime; } }

		/// <summary>
		/// Gets the average total time.
		/// </summary>
		public TimeSpan AvgTotalTime { get { return this._ssc.AvgTotalTime; } }

		/// <summary>
		/// Gets the latest start time.
		/// </summary>
		public TimeSpan LatestStartTime { get { return this._ssc.LatestStartTime; } }

		/// <summary>
		/// Gets the time corresponding to the last update.
		/// </summary>
		public DateTime LastUpdateTime { get; private set; }

		/// <summary>
		///  Gets or sets the sample set mark number.
		/// </summary>
		public int MarkNum { get; set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SampleTreeControl"/> class.
		/// </summary>
		public SampleTreeControl(SampleTreeControl parentSample, string name, Color color, int depth)
		{
			this._parentSample = parentSample;
			this.Name = name;
			this.DrawFlags = DrawFlags.None;
			this.LayoutMode = LayoutMode.Stretched;
			this.LayoutStretchedMode = LayoutStretchedMode.TopToBottom;
			this.AutoHeight = true;
			this.MarkNum = int.MinValue;
			this.GuiRenderer = PlainGuiRenderer.Instance;

			var header = new Box()
			{
				Size = new IntVector2D(0, 24),
				DrawFlags = DrawFlags.None,
				LayoutMode = LayoutMode.Docking,
				GuiRenderer = PlainGuiRenderer.Instance
			};
			this.Add(header);

			this._expandBtn = new Button()
			{
				Text = "+",
				Size = new IntVector2D(24, 0),
				DockMode = DockMode.Left,
				DrawFlags = DrawFlags.Center,
				GuiRenderer = PlainGuiRenderer.Instance
			};
			header.Add(this._expandBtn);

			this._ssc = new SampleSetControl(parentSample, name, color, depth);
			header.Add(this._ssc);

			this._subSamples = new SampleListBox(this) { Visible = false };
			this.Add(this._subSamples);

			this._expandBtn.Clicked += (param0, param1) => this._subSamples.Visible = !this._subSamples.Visible;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Adds a sample time and descendants.
		/// </summary>
		/// <param name="samples">The queue of samples.</param>
		/// <param name="totalTime">The sample time.</param>
		public void AddSamples(Queue<Sample> samples, TimeSpan totalTime, bool rollingAvg, DateTime now)
		{
			if (samples == null)
				throw new ArgumentNullException("samples");

			var sample = samples.Dequeue();
			if (sample.Name != this.Name || sample.Color != this.Color)
			{
				throw new InvalidOperationException("The frontmost sample in the queue does not match this SampleTreeControl.");
			}
			this._ssc.AddSample(sample.StartTime, sample.EndTime, totalTime, rollingAvg, now);

			this._subSamples.MarkCount++;
			while (samples.Count > 0 && samples.Peek().ParentSample == sample)
			{
				this._subSamples.AddSampleSubtree(samples, totalTime, rollingAvg, now);
			}
			this._subSamples.CullUnmarkedSamples(totalTime, rollingAvg, now);
			this._subSamples.SortByStartTime();

			this.LastUpdateTime = now;
		}

		/// <summary>
		/// Indicates that there were no sample times.
		/// </summary>
		public void HasNoSamples(TimeSpan totalTime, bool rollingAvg, DateTime now)
		{
			this._subSamples.MarkCount++;
			var startTime = this._parentSample != null ? this._parentSample.LatestStartTime : TimeSpan.Zero;
			this._ssc.AddSample(startTime, startTime, totalTime, rollingAvg, now);
			this._subSamples.CullUnmarkedSamples(totalTime, rollingAvg, now);
			this._subSamples.SortByStartTime();
		}

		/// <summary>
		/// Draws this.
		/// </summary>
		public override void Draw(Vector2D scale)
		{
			if (this._subSamples.Count > 0)
			{
				this._expandBtn.Text = this._subSamples.Visible ? "-" : "+";
				this._expandBtn.Enabled = true;
			}
			else
			{
				this._expandBtn.Text = "";
				this._expandBtn.Enabled = false;
			}
			base.Draw(scale);
		}

		#endregion Methods
	}
}
