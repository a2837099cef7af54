/*
 * Keeps a queue of start, end and total times for one named profiler sample and draws their
 * averages as a text line and a colored bar. AddSample first drops queued entries (all of them
 * unless rollingAvg, otherwise those received over one second before now), then enqueues the new
 * one, keeping three running sums in step with the queue so each average is a sum divided by the
 * count. Draw writes the name with its share of the total time and, when a parent exists, of the
 * parent's span, fills that span as a quad, then redraws the text clipped to the quad in a
 * contrasting color.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Halfling.Graphics;
using Halfling.Gui;
using Halfling.Geometry;
using HalflingTools.Graphics.Adapters;
using HalflingTools.Graphics;

namespace Halfling.Developer.Profiling
{
	/// <summary>
	/// Represents GUI for a sample log.
	/// </summary>
	internal class SampleSetControl : Control
	{
		#region Fields

		/// <summary>
		/// The receive time is stored so rolling-average pruning can tell how old each entry is.
		/// </summary>
		private struct QueuedSample
		{
			public readonly TimeSpan StartTime;
			public readonly TimeSpan EndTime;
			public readonly TimeSpan TotalTime;
			public readonly DateTime TimeReceived;
			public QueuedSample(TimeSpan startTime, TimeSpan endTime, TimeSpan totalTime, DateTime timeReceived)
			{
				this.StartTime = startTime;
				this.EndTime = endTime;
				this.TotalTime = totalTime;
				this.TimeReceived = timeReceived;
			}
		}
		/// <summary>
		/// The three running sums must always equal the totals over this queue; the Avg properties
		/// divide by its count, so AddSample must run at least once before they are read.
		/// </summary>
		private readonly Queue<QueuedSample> _queue = new Queue<QueuedSample>();
		/// <summary>
		/// Reused across Draw calls and cleared right after its text is taken.
		/// </summary>
		private readonly StringBuilder _sb = new StringBuilder();
		private readonly SampleTreeControl _parentSample;

		private TimeSpan _totalTotalTimes;
		private TimeSpan _totalStartTimes;
		private TimeSpan _totalEndTimes;

		#endregion Fields

		#region Properties

		/// <summary>
		/// Gets the color of the control.
		/// </summary>
		public Color Color { get; private set; }

		/// <summary>
		/// Gets the sample depth.
		/// </summary>
		public int Depth { get; private set; }

		/// <summary>
		/// Gets the average start time.
		/// </summary>
		public TimeSpan AvgStartTime { get { return new TimeSpan(this._totalStartTimes.Ticks / this._queue.Count); } }

		/// <summary>
		/// Gets the average end time.
		/// </summary>
		public TimeSpan AvgEndTime { get { return new TimeSpan(this._totalEndTimes.Ticks / this._queue.Count); } }

		/// <summary>
		/// Gets the average total time.
		/// </summary>
		public TimeSpan AvgTotalTime { get { return new TimeSpan(this._totalTotalTimes.Ticks / this._queue.Count); } }

		/// <summary>
		/// Gets the latest start time.
		/// </summary>
		public TimeSpan LatestStartTime { get; private set; }

		#endregion Properties

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="SampleSetControl"/> class.
		/// </summary>
		public SampleSetControl(SampleTreeControl parentSample, string name, Color color, int depth)
		{
			this._parentSample = parentSample;
			this.Name = name;
			this.Color = color;
			this.Depth = depth;

			// Set default values.
			this.DrawFlags = DrawFlags.None;
			this.DockMode = DockMode.Fill;
			this.GuiRenderer = PlainGuiRenderer.Instance;
		}

		#endregion Constructors

		#region Methods

		/// <summary>
		/// Adds a sample time.
		/// </summary>
		/// <param name="totalTime">The sample time.</param>
		public void AddSample(TimeSpan startTime, TimeSpan endTime, TimeSpan totalTime, bool rollingAvg, DateTime now)
		{
			// With rollingAvg false the queue empties, so averages equal the newest sample. With
			// rollingAvg true and now at 10.0 s, entries received before 9.0 s go; the front is
			// always the oldest, so stopping at the first recent entry is enough.
			while (this._queue.Count > 0 && (!rollingAvg || this._queue.Peek().TimeReceived < now - TimeSpan.FromSeconds(1)))
			{
				var qs = this._queue.Dequeue();
				this._totalStartTimes -= qs.StartTime;
				this._totalEndTimes -= qs.EndTime;
				this._totalTotalTimes -= qs.TotalTime;
			}

			var qs2 = new QueuedSample(startTime, endTime, totalTime, now);
			this._queue.Enqueue(qs2);
			this._totalStartTimes += startTime;
			this._totalEndTimes += endTime;
			this._totalTotalTimes += totalTime;
			// Child trees read this through HasNoSamples to place an empty sample at their
			// parent's latest start.
			this.LatestStartTime = startTime;
		}
		/// <summary>
		/// Draws this.
		/// </summary>
		protected override void Draw(Vector2D scale, IntRect pos, IntRect innerPos)
		{
			base.Draw(scale, pos, innerPos);

			float start = (float)this.AvgStartTime.TotalSeconds;
			float end = (float)this.AvgEndTime.TotalSeconds;
			float total = (float)this.AvgTotalTime.TotalSeconds;
			// Indents four spaces per depth level so nested samples read as a tree.
			for (int i = 0; i < this.Depth; i++)
			{
				this._sb.Append("    ");
			}
			// Example: start 0.002 s, end 0.006 s, total 0.016 s gives 25.0%.
			float percent = (end - start) / total * 100;
			this._sb.Append(this.Name + "    " + percent.ToString(".0") + "%");
			if (this._parentSample != null)
			{
				float parentStart = (float)this._parentSample.AvgStartTime.TotalSeconds;
				float parentEnd = (float)this._parentSample.AvgEndTime.TotalSeconds;
				float parentTotal = parentEnd - parentStart;
				// Example: the same 0.004 s inside a parent spanning 0.008 s gives 50.0%.
				float parentPercent = (end - start) / parentTotal * 100;
				this._sb.Append(" (" + parentPercent.ToString(".0") + "%)");
			}
			string txt = this._sb.ToString();
			this._sb.Clear();
			App.DefaultFont.DrawText(App.Renderer, txt, innerPos.TopLeft, Color.White, default(Color), 16, System.Drawing.FontStyle.Regular, 0, false);

			float leftPercent = start / total;
			float rightPercent = end / total;
			// The bar spans the sample's fraction of the frame; with width 400 and start/total
			// 0.125, the left edge sits 50 pixels in.
			var pos1 = IntRect.FromEdges(innerPos.Left + (int)(leftPercent * innerPos.Width), innerPos.Top, innerPos.Left + (int)(rightPercent * innerPos.Width), innerPos.Bottom);
			App.Renderer.SetToMaterial(null);
			var quad = new Quad(pos1, this.Color);
			App.Renderer.Draw(ref quad);
			var clipper = App.Renderer.Clipper;
			// The previous clipper is saved and restored afterwards so later drawing is not
			// limited to the bar.
			App.Renderer.IntersectClippers(pos1);
			App.DefaultFont.DrawText(App.Renderer, txt, innerPos.TopLeft, GetTextColor(), default(Color), 16, System.Drawing.FontStyle.Regular, 0, false);
			App.Renderer.Clipper = clipper;
		}
		private Color GetTextColor()
		{
			// The brightest channel decides the contrast: black text over bright fills, white
			// otherwise.
			var brightness = Math.Max(this.Color.R, Math.Max(this.Color.G, this.Color.B));
			if (brightness > 0.5f)
			{
				return Color.Black;
			}
			else
			{
				return Color.White;
			}
		}

		#endregion Methods
	}
}
