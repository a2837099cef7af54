using System;
using System.Collections.Generic;
using System.Diagnostics;
using Halfling.Developer.Profiling;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Graphics;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.Components;
using Halfling.Graphics;
using Halfling.Graphics.Text;

namespace Halfling.Developer.Profiling
{
	public class ProfilerWindow : QuickWindowBox
	{
		public ProfilerWindow()
			: base(null)
		{
			Size = new Vector2D(400, 300);
			TitleText = "Profiler";

			NineSlice.CenterSprite.VertexColor = new Color(0, 0, 0, 0.8f);
			Children.BorderPadding = new Borders(2);
			Children.WidgetPadding = new Vector2D(0, 0);

			QuickWidgetManager.Callback = OnProfilerGui;

			var optionsQuickPanel = new QuickWidgetManager(OnOptionsGui, TitleBox);
			TitleBox.Components.Add(optionsQuickPanel);
		}


		private void OnOptionsGui(QuickGui gui)
		{
			using (gui.MenuCategory("Options", QuickWidgetModifiers.Dock(DockMode.Right)))
			{
				using (gui.LayoutRegion(LayoutAlgorithms.StretchLeftToRight,
				                        QuickWidgetModifiers.DisableAutoHeight,
				                        QuickWidgetModifiers.Height(28),
				                        QuickWidgetModifiers.AutoWidth,
				                        QuickWidgetModifiers.MinAutoWidth(250),
				                        QuickWidgetModifiers.MaxAutoWidth(250)))
				{
					gui.Label(" Rolling Average: ", QuickWidgetModifiers.PercentileWidth(60), QuickWidgetModifiers.TextAlignLeft);
					gui.SingleEditField(ref _rollingAvg, QuickWidgetModifiers.PercentileWidth(40), QuickWidgetModifiers.ToolTip("seconds"));
				}
				gui.MenuToggleItem(ToggleButton.Style.Check, "Paused", ref _paused);
			}
		}

		private void OnProfilerGui(QuickGui gui)
		{
			gui.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;
			gui.Label("DEBUG BUILD - DO NOT TRUST PROFILER RESULTS", QuickWidgetModifiers.TextColor(Color.Red));

			// Update the profiler with the last frame's profiler sample data.
			// A null sample is queued first to stand for the root node.
			if (!_paused && gui.Phase == QuickGuiPhase.Declaration)
			{
				_samples.Enqueue(null);
				Profiler.GetLastFrameProfilingInfo(_samples, out var lastFrameDuration);
				_treeRoot.Update(_samples, _nextMarkNum++, lastFrameDuration, System.DateTime.Now, System.DateTime.Now - TimeSpan.FromSeconds(_rollingAvg));
				Debug.Assert(_samples.Count == 0);
			}

			// Display tree of Samples recorded in the last frame.
			for (int i = 0; i < _treeRoot.SubNodeCount; i++)
				OnSampleGui(gui, _treeRoot[i], 0, 100f);
		}

		private static void OnSampleGui(QuickGui gui, SampleNode sampleNode, int indent, float parentPercentDuration)
		{
			// Display this sample.
			bool? expanded = sampleNode.SubNodeCount > 0 ? sampleNode.IsExpanded : (bool?)null;
			float relativePercentDuration = sampleNode.PercentDuration / parentPercentDuration * 100;
			string text = new string('\t', indent)
				+ (indent > 0
					? $"{sampleNode.Name}\t{sampleNode.PercentDuration:.0}% ({relativePercentDuration:.0}%)"
					: $"{sampleNode.Name}\t{sampleNode.PercentDuration:.0}%");
			if (SampleWidget.Declare(gui, expanded, text, sampleNode.Sprite.VertexColor, sampleNode.PercentStartTime, sampleNode.PercentDuration))
				sampleNode.IsExpanded = !expanded.Value;

			// Display subnodes if this one is expanded.
			if (sampleNode.IsExpanded)
			{
				for (int i = 0; i < sampleNode.SubNodeCount; i++)
					OnSampleGui(gui, sampleNode[i], indent + 1, sampleNode.PercentDuration);
			}
		}


		private readonly Queue<Sample> _samples = new Queue<Sample>();
		private readonly SampleNode _treeRoot = new SampleNode("ROOT");
		private int _nextMarkNum = int.MinValue;
		private float _rollingAvg = 1f;
		private bool _paused;


		private class SampleWidget : Widget
		{
			private SampleWidget()
			{
				// Appearance
				Height = 24;

				// Contains.
				_expandButton = new Button();
				_expandButton.Rect = new Rect(0, 0, 24, 24);
				_expandButton.StateNormalNineSlice.Flags = NineSliceFlags.Center;
				_expandButton.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
				_expandButton.StatePressedNineSlice.Flags = NineSliceFlags.Center;
				_expandButton.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
				Components.Add(new WidgetSingleChild<Button>(this, _expandButton));

				// Component: Bar + Text render.
				Components.Add(new WidgetDelegatedRenderer(OnRenderBar, this));
			}

			private void OnRenderBar(GraphicsManager gfx, IntRect pixelRect, Rect uiScreenRect, Color colorScale)
			{
				// Move render area so that expand button doesn't overlap.
				uiScreenRect.Left += _expandButton.Right;

				// Draw start time to duration bar.
				float widthPerPercent = uiScreenRect.Width;
				var textLocation = uiScreenRect.TopLeftCorner; // needed a little bit later.
				uiScreenRect.Left += widthPerPercent * _percentStartTime / 100;
				uiScreenRect.Width = widthPerPercent * _percentDuration / 100;
				DynamicFont.Default.DrawText(gfx, _text, textLocation, Color.White, default(Color), 16);
				gfx.SetToMaterial(null);
				gfx.Draw(new Quad(uiScreenRect, _color * colorScale));

				// Draw text over bar with a clipping rectangle to keep it from overlapping with duration area.
				using (gfx.PushClipperIntersect(Root.TransformToPixels(uiScreenRect)))
				{
					DynamicFont.Default.DrawText(gfx, _text, textLocation, GetTextContrastColor(), default(Color), 16);
				}
			}

			private Color GetTextContrastColor()
			{
				// Pick black or white depending on how dark the bar color is.
				float maxChannelValue = Mathx.Max(_color.R, Mathx.Max(_color.G, _color.B));
				return maxChannelValue > 0.5f ? Color.Black : Color.White;
			}


			public static bool Declare(IQuickGui gui, bool? expanded, string text, Color color, float percentStartTime, float percentDuration)
			{
				switch (gui.Phase)
				{
					case QuickGuiPhase.Declaration:
					{
						var widget = gui.DeclareWidget<SampleWidget>(SampleWidget.QuickType.Instance);
						if (!expanded.HasValue)
						{
							widget._expandButton.Text = "";
							widget._expandButton.SelfInputActive = false;
						}
						else
						{
							widget._expandButton.Text = expanded.Value ? "-" : "+";
							widget._expandButton.SelfInputActive = true;
						}
						widget._text = text;
						widget._color = color;
						widget._percentStartTime = percentStartTime;
						widget._percentDuration = percentDuration;
						return false;
					}
					case QuickGuiPhase.Output:
					{
						if (gui.TryRetrieveWidget<SampleWidget>(SampleWidget.QuickType.Instance, out var widget))
						{
							if (widget._expandButton.WasClicked)
							{
								gui.InvalidateFutureRetrievals();
								widget._expandButton.WasClicked = false;
								return true;
							}
							else
							{
								return false;
							}
						}
						else
						{
							return false;
						}
					}
					default:
					{
						throw new NotSupportedException($"Unknown {nameof(QuickGuiPhase)} '{gui.Phase}'.");
					}
				}
			}


			private readonly Button _expandButton;
			private string _text;
			private Color _color;
			private float _percentStartTime;
			private float _percentDuration;


			private class QuickType
			{
				private QuickType() { }


				public SampleWidget Create()
				{
					return new SampleWidget();
				}


				public static QuickType Instance = new QuickType();
			}
		}

		private class SampleNode
		{
			public string Name { get; }

			public Sprite Sprite { get; }

			public bool IsExpanded { get; set; }

			public float PercentStartTime
			{
				get { return (float)(_totalStartTime.TotalSeconds / _totalFrameDuration.TotalSeconds * 100); }
			}

			public float PercentDuration
			{
				get { return (float)(_totalDuration.TotalSeconds / _totalFrameDuration.TotalSeconds * 100); }
			}

			public int SubNodeCount
			{
				get { return _subNodes?.Count ?? 0; }
			}

			public SampleNode this[int index]
			{
				get { return _subNodes[index]; }
			}


			public SampleNode(string name)
			{
				Sprite = new Sprite(null, Color.White, Vector2D.Zero, Rect.Zero);
				Name = name;
			}

			public void Update(Queue<Sample> samples, int markNum, TimeSpan frameDuration, DateTime now, DateTime expireTime)
			{
				// Dequeue the next sample.
				var sample = samples?.Dequeue();

				// Update data with amount of time the latest sample had been recorded for.
				UpdateWithSample(sample, markNum, frameDuration, now, expireTime);

				// Create new sample nodes as required and update those nodes.
				Sample nextSample;
				while (samples != null && samples.Count > 0 && (nextSample = samples.Peek()).ParentSample == sample)
				{
					var subNode = FindUnusedSubNode(nextSample.Name, markNum);
					if (subNode == null)
					{
						// No subnode found; create a new one.
						subNode = new SampleNode(nextSample.Name);
						(_subNodes ?? (_subNodes = new List<SampleNode>())).Add(subNode);
					}
					subNode.Update(samples, markNum, frameDuration, now, expireTime);
				}

				if (_subNodes != null)
				{
					// Expire any subnodes that haven't contained updated data recently.
					_subNodes.RemoveAll(subNode => subNode._lastGoodUpdateTime < expireTime);

					// Update the rest of the expireable subnodes.
					for (int i = 0; i < _subNodes.Count; i++)
					{
						var subNode = _subNodes[i];
						if (subNode._markNum != markNum)
							subNode.Update(null, markNum, frameDuration, now, expireTime);
					}

					// Sort by start-time in last frame.
					// Because each node stores data from different frames, sorting them based on when in the frame profilings happened requires us to look at
					// only the last frame that they were recorded for. Node.StartTime returns the latest frame time.
					_subNodes.Sort((sn1, sn2) => sn1.PercentStartTime.CompareTo(sn2.PercentStartTime));
				}
			}

			private void UpdateWithSample(Sample sample, int markNum, TimeSpan frameDuration, DateTime now, DateTime expireTime)
			{
				// Update sample attributes.
				if (sample != null)
				{
					Sprite.VertexColor = sample.Color;
					_lastGoodUpdateTime = now;
				}
				_markNum = markNum;

				// The sample's position in the frame, and duration.
				// If this is a null sample (because the node was not sampled for in the last frame profiling queue) then
				// we extrapolate out where the bar would be if it had carried on being shown with no changes in position
				// or duration.
				TimeSpan startTime = sample != null
					? sample.StartTime
					: _queuedSamples.Count > 0 && _totalFrameDuration != TimeSpan.Zero
						? new TimeSpan((long)(_totalStartTime.TotalSeconds / _totalFrameDuration.TotalSeconds * frameDuration.Ticks))
						: TimeSpan.Zero;
				TimeSpan duration = sample != null ? sample.EndTime - sample.StartTime : TimeSpan.Zero;
				System.Diagnostics.Debug.Assert(startTime + duration <= frameDuration);

				// Add position and duration to total.
				_totalStartTime += startTime;
				_totalDuration += duration;
				_totalFrameDuration += frameDuration;
				_queuedSamples.Enqueue(new QueuedSample(now, startTime, duration, frameDuration));

				// Expire any data in the queue.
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
					return null;
				for (int i = 0; i < _subNodes.Count; i++)
				{
					var subNode = _subNodes[i];
					if (subNode.Name == name && subNode._markNum != markNum)
						return subNode;
				}

				return null;
			}


			private List<SampleNode> _subNodes;
			private readonly Queue<QueuedSample> _queuedSamples = new Queue<QueuedSample>();
			private TimeSpan _totalStartTime;
			private TimeSpan _totalDuration;
			private TimeSpan _totalFrameDuration;
			private DateTime _lastGoodUpdateTime;
			private int _markNum;


			private struct QueuedSample
			{
				public DateTime TimeEnqueued { get; }
				public TimeSpan StartTime { get; }
				public TimeSpan Duration { get; }
				public TimeSpan FrameDuration { get; }

				public QueuedSample(DateTime timeEnqueued, TimeSpan startTime, TimeSpan duration, TimeSpan frameDuration)
				{
					TimeEnqueued = timeEnqueued;
					StartTime = startTime;
					Duration = duration;
					FrameDuration = frameDuration;
				}
			}
		}
	}
}
