/*
 * Shows a window that turns each frame's profiler samples into a tree of rows whose bars show each
 * node's share of the frame, averaged over a rolling time window. While not paused, each
 * declaration pass fetches the last frame's samples into a queue that SampleNode.Update consumes
 * depth first, matching samples to nodes by name. OnSampleGui then declares one SampleWidget per
 * visible node, and a click on a row's button toggles its children.
 */
using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.Components;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick.WidgetTypes;
using Halfling.Graphics;
using Halfling.Graphics.Text;

namespace Halfling.Developer.Profiling
{
	public class ProfilerWindow : QuickWindowBox
	{
		private bool _paused;
		private readonly Queue<Sample> _samples = new Queue<Sample>();
		private readonly SampleNode _treeRoot = new SampleNode("ROOT");
		/// <summary>
		/// Pass stamp, incremented per update; a node with another stamp has not been matched in
		/// this pass.
		/// </summary>
		private int _nextMarkNum = int.MinValue;
		/// <summary>
		/// Averaging window in seconds, editable from the Options menu.
		/// </summary>
		private float _rollingAvg = 1;


		public ProfilerWindow()
			: base(null)
		{
			Size = new Vector2D(400, 300);
			TitleText = "Profiler";

			NineSlice.CenterSprite.VertexColor = new Halfling.Graphics.Color(0, 0, 0, 0.8f);
			Children.BorderPadding = new Borders(2);
			Children.WidgetPadding = new Vector2D(0, 0);

			// The body is rebuilt by OnProfilerGui; a separate manager on the title box draws the
			// Options menu.
			QuickWidgetManager.Callback = OnProfilerGui;

			var titleBoxQWM = new QuickWidgetManager(OnOptionsGui, TitleBox);
			TitleBox.Components.Add(titleBoxQWM);
		}


		private void OnOptionsGui(QuickGui gui)
		{
			using (gui.MenuCategory("Options", QuickWidgetModifiers.Dock(DockMode.Right)))
			{
				using (
					gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight,
						QuickWidgetModifiers.DisableAutoHeight,
						QuickWidgetModifiers.Height(28),
						QuickWidgetModifiers.AutoWidth,
						QuickWidgetModifiers.MinAutoWidth(250),
						QuickWidgetModifiers.MaxAutoWidth(250)))
				{
					gui.Label(" Rolling Average: ",
						QuickWidgetModifiers.PercentileWidth(60),
						QuickWidgetModifiers.TextAlignLeft);
					gui.SingleEditField(ref _rollingAvg,
						QuickWidgetModifiers.PercentileWidth(40),
						QuickWidgetModifiers.ToolTip("seconds"));
				}
				gui.MenuToggleItem("Paused", ref _paused);
			}
		}


		private void OnProfilerGui(QuickGui gui)
		{
			gui.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
			// The tree advances only in the declaration phase, once per pass; while paused it is
			// only redrawn.
			if (!_paused && gui.Phase == QuickGuiPhase.Declaration)
			{
				// The root dequeues this null as its own sample, so samples whose ParentSample is
				// null become its children.
				_samples.Enqueue(null);

				TimeSpan frameDuration;
				Profiler.GetLastFrameProfilingInfo(_samples, out frameDuration);

				// Entries enqueued before now minus the window expire from every node's totals.
				_treeRoot.Update(_samples, _nextMarkNum++, frameDuration, DateTime.Now, DateTime.Now - TimeSpan.FromSeconds(_rollingAvg));
			}

			for (var i = 0; i < _treeRoot.SubNodeCount; i++)
			{
				OnSampleGui(gui, _treeRoot[i], 0, 100);
			}
		}


		private static void OnSampleGui(QuickGui gui, SampleNode sampleNode, int indent, float parentPercentDuration)
		{
			// Leaf nodes pass null, which blanks and disables the expand button.
			var isExpandedNullable = sampleNode.SubNodeCount > 0 ? sampleNode.IsExpanded : (bool?)null;
			var percentStartTime = sampleNode.PercentStartTime;
			var percentDuration = sampleNode.PercentDuration;
			// Share of the parent: a child at 10% of the frame under a parent at 40% shows 25%.
			var percentParentDuration = (percentDuration/parentPercentDuration)*100;

			var text = new string('\t', indent) +
					   (indent > 0
						   ? $"{sampleNode.Name}\t{percentDuration:.0}% ({percentParentDuration:.0}%)"
						   : $"{sampleNode.Name}\t{percentDuration:.0}%");
			if (SampleWidget.Declare(gui, isExpandedNullable, text, sampleNode.Sprite.VertexColor, percentStartTime, percentDuration))
			{
				sampleNode.IsExpanded = !isExpandedNullable.Value;
			}

			if (sampleNode.IsExpanded)
			{
				for (var i = 0; i < sampleNode.SubNodeCount; i++)
				{
					OnSampleGui(gui, sampleNode[i], indent + 1, sampleNode.PercentDuration);
				}
			}
		}



		/// <summary>
		/// One row: an expand button at the left and a delegated renderer drawing the timing bar
		/// and label.
		/// </summary>
		private class SampleWidget : Widget
		{
			/// <summary>
			/// Factory letting the gui create rows through the private constructor; one instance is
			/// used for declaring and retrieving.
			/// </summary>
			private class QuickType : IQuickWidgetType<SampleWidget>
			{
				public static readonly QuickType Instance = new QuickType();


				private QuickType()
				{
				}


				public SampleWidget Create()
				{
					return new SampleWidget();
				}
			}


			private readonly Button _expandButton;
			private string _text;
			private Color _color;
			private float _percentStartTime;
			private float _percentDuration;


			private SampleWidget()
			{
				Height = 24;

				_expandButton = new Button();
				_expandButton.Rect = new Rect(0, 0, 24, 24);
				_expandButton.StateNormalNineSlice.Flags = NineSliceFlags.Center;
				_expandButton.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
				_expandButton.StatePressedNineSlice.Flags = NineSliceFlags.Center;
				_expandButton.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
				Components.Add(new Gui.Components.Children.WidgetSingleChild<Button>(this, _expandButton));

				Components.Add(new Gui.Components.Graphics.WidgetDelegatedRenderer(OnRenderBar, this));
			}


			private void OnRenderBar(Halfling.Graphics.Renderer ren, IntRect pixelRect, Rect uiScreenRect)
			{
				// Example: if 376 units remain after the button, a 25% start and 10% duration
				// place the bar 94 units in, 37.6 wide.
				uiScreenRect.Left += _expandButton.Right;
				var maxWidth = uiScreenRect.Width;

				var labelTransPoint = Root.TransformToPixels(uiScreenRect.TopLeft);

				uiScreenRect.Left += maxWidth*_percentStartTime/100;
				uiScreenRect.Width = maxWidth*_percentDuration/100;
				pixelRect = Root.TransformToPixels(uiScreenRect);

				ren.SetToMaterial(null);
				var quad = new Quad(pixelRect, _color);
				ren.Draw(ref quad);

				// The label is clipped to the bar so only its covered part shows; the saved
				// clipper is restored for later drawing.
				var oldClipper = ren.Clipper;
				ren.IntersectClippers(pixelRect);
				DynamicFont.Default.DrawText(ren, _text, labelTransPoint, Color.White);

				ren.Clipper = oldClipper;
			}


			private Color GetTextContrastColor()
			{
				var maxComponent = Math.Max(_color.R, Math.Max(_color.G, _color.B));
				return maxComponent > 0.5f ? Color.Black : Color.White;
			}


			/// <summary>
			/// Declaration stores this row's data on the widget; output reports a pending button
			/// click once, clearing WasClicked and invalidating later retrievals in the pass.
			/// </summary>
			public static bool Declare(IQuickGui gui, bool? expanded, string text, Color color, float percentStartTime, float percentDuration)
			{
				switch (gui.Phase)
				{
					case QuickGuiPhase.Declaration:
						var self = gui.DeclareWidget(QuickType.Instance);

						if (expanded.HasValue)
						{
							self._expandButton.Text = expanded.Value ? "-" : "+";
							self._expandButton.WidgetInputEnabled = true;
						}
						else
						{
							self._expandButton.Text = string.Empty;
							self._expandButton.WidgetInputEnabled = false;
						}

						self._text = text;
						self._color = color;
						self._percentStartTime = percentStartTime;
						self._percentDuration = percentDuration;
						return false;
					case QuickGuiPhase.Output:
						SampleWidget retrieved;
						if (gui.TryRetrieveWidget(QuickType.Instance, out retrieved))
						{
							if (retrieved._expandButton.WasClicked)
							{
								gui.InvalidateFutureRetrievals();
								retrieved._expandButton.WasClicked = false;
								return true;
							}
							return false;
						}
						return false;
					default:
						throw new NotSupportedException(string.Format("Unknown QuickGuiPhase '{0}'.", gui.Phase));
				}
			}
		}



		/// <summary>
		/// Averaged tree node: it keeps running sums of start, duration and frame length over its
		/// queued entries, so percentages are ratios of window totals.
		/// </summary>
		private class SampleNode
		{
			private struct QueuedSample
			{
				public readonly DateTime TimeEnqueued;
				public readonly TimeSpan StartTime;
				public readonly TimeSpan Duration;
				public readonly TimeSpan FrameDuration;


				public QueuedSample(DateTime timeEnqueued, TimeSpan startTime, TimeSpan duration, TimeSpan frameDuration)
				{
					TimeEnqueued = timeEnqueued;
					StartTime = startTime;
					Duration = duration;
					FrameDuration = frameDuration;
				}
			}


			private TimeSpan _totalStartTime;
			private TimeSpan _totalDuration;
			private TimeSpan _totalFrameDuration;
			private DateTime _lastGoodUpdateTime;
			private List<SampleNode> _subNodes;
			private readonly Queue<QueuedSample> _queuedSamples = new Queue<QueuedSample>();
			private int _markNum;


			public string Name { get; }
			public Sprite Sprite { get; } = new Sprite(null, Color.White, Vector2D.Zero, Rect.Zero);

			/// <summary>
			/// Example: durations of 2 ms and 6 ms in frames of 10 ms and 20 ms give 8/30, about
			/// 26.7%.
			/// </summary>
			public float PercentStartTime => (float)((_totalStartTime.TotalSeconds / _totalFrameDuration.TotalSeconds) * 100);
			public float PercentDuration => (float)((_totalDuration.TotalSeconds / _totalFrameDuration.TotalSeconds) * 100);

			public int SubNodeCount => _subNodes?.Count ?? 0;
			public SampleNode this[int index] => _subNodes[index];
			public bool IsExpanded { get; set; }


			public SampleNode(string name)
			{
				Name = name;
			}


			/// <summary>
			/// Takes this node's sample, then each following sample whose parent it is, recursing
			/// so a subtree is consumed before the next sibling; the queue must list samples in
			/// that depth-first order.
			/// </summary>
			public void Update(Queue<Sample> samples, int markNum, TimeSpan frameDuration, DateTime now, DateTime expireTime)
			{
				var curSample = samples?.Dequeue();

				UpdateWithSample(curSample, markNum, frameDuration, now, expireTime);

				Sample nextSample;
				while (samples != null && samples.Count > 0 && (nextSample = samples.Peek()).ParentSample == curSample)
				{
					// Reusing only a same-named child not yet stamped this pass gives repeated
					// names under one parent separate nodes.
					var node = FindUnusedSubNode(nextSample.Name, markNum);
					if (node == null)
					{
						node = new SampleNode(nextSample.Name);
						(_subNodes = _subNodes ?? new List<SampleNode>()).Add(node);
					}
					node.Update(samples, markNum, frameDuration, now, expireTime);
				}

				if (_subNodes != null)
				{
					// Children without a real sample inside the window are dropped.
					_subNodes.RemoveAll(subNode => subNode._lastGoodUpdateTime < expireTime);

					for (var i = 0; i < _subNodes.Count; i++)
					{
						var node = _subNodes[i];
						if (node._markNum != markNum)
						{
							// Children missed this pass get a zero-duration entry, so their
							// average decays.
							node.Update(null, markNum, frameDuration, now, expireTime);
						}
					}

					_subNodes.Sort((sn1, sn2) => sn1.PercentStartTime.CompareTo(sn2.PercentStartTime));
				}
			}


			private void UpdateWithSample(Sample sample, int markNum, TimeSpan frameDuration, DateTime now, DateTime expireTime)
			{
				if (sample != null)
				{
					Sprite.VertexColor = sample.Color;
					_lastGoodUpdateTime = now;
				}
				_markNum = markNum;
				// Without a sample the start is estimated from the averaged fraction: 3 ms over 30
				// ms of frames in a 16 ms frame gives 1.6 ms, keeping the bar in place; with no
				// history it is zero.
				var startTime = sample != null
					? sample.StartTime
					: _queuedSamples.Count > 0 && _totalFrameDuration != TimeSpan.Zero
						? new TimeSpan((long)(((_totalStartTime.TotalSeconds / _totalFrameDuration.TotalSeconds) * frameDuration.Ticks)))
						: TimeSpan.Zero;
				var duration = sample != null
					? sample.EndTime - sample.StartTime
					: TimeSpan.Zero;

				_totalStartTime += startTime;
				_totalDuration += duration;
				_totalFrameDuration += frameDuration;
				_queuedSamples.Enqueue(new QueuedSample(now, startTime, duration, frameDuration));
				// Expired entries are subtracted, so the sums cover only entries enqueued at or
				// after expireTime.
				while (_queuedSamples.Count > 0 && _queuedSamples.Peek().TimeEnqueued < expireTime)
				{
					var expiredSample = _queuedSamples.Dequeue();
					_totalStartTime -= expiredSample.StartTime;
					_totalDuration -= expiredSample.Duration;
					_totalFrameDuration -= expiredSample.FrameDuration;
				}
			}


			private SampleNode FindUnusedSubNode(string name, int markNum)
			{
				if (_subNodes == null)
				{
					return null;
				}

				for (var i = 0; i < _subNodes.Count; i++)
				{
					var node = _subNodes[i];
					if (node.Name == name && node._markNum != markNum)
					{
						return node;
					}
				}

				return null;
			}

		}
	}
}
