/*
 * Each frame, this window pulls the last frame's profiling samples and folds them into a tree of
 * named nodes. It draws each node as an indented row whose bar shows the node's start and length
 * as percentages of the frame. Each SampleNode keeps the contributions that fall inside a rolling
 * window of _rollingAvg seconds and sums them, so every percentage is an average over that window.
 * OnProfilerGui runs in both the Declaration and Output phases, but only the Declaration phase
 * gathers new data. A row's expand button reports clicks in the Output phase, and those clicks
 * flip the expanded state that is stored on the node.
 */
using System;
using System.Collections.Generic;
using Halfling.Gui;
using Halfling.Gui.Quick;
using Halfling.Gui.Quick.Components;
using Halfling.Geometry;
using Halfling.Gui.Modifiers;
using Halfling.Graphics;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Graphics;
using Halfling.Graphics.Text;

namespace Halfling.Developer.Profiling
{
	public class ProfilerWindow : QuickWindowBox
	{
		readonly Queue<Sample> _samples;
		readonly SampleNode _treeRoot;
		int _nextMarkNum;
		float _rollingAvg;
		bool _paused;

		public ProfilerWindow()
			: base(null)
		{
			_samples = new Queue<Sample>();
			_treeRoot = new SampleNode("ROOT");
			// Each update pass gets a new mark number, which lets nodes tell whether they were
			// matched in the current pass; the counter is incremented once per pass.
			_nextMarkNum = int.MinValue;

			// Length of the averaging window in seconds, editable from the Options menu; it is
			// read at the next update.
			_rollingAvg = 1.0f;

			Size = new Vector2D(400, 300);
			TitleText = "Profiler";
			NineSlice.CenterSprite.VertexColor = new Color(0, 0, 0, 0.8f);
			Children.BorderPadding = new Borders(2);
			Children.WidgetPadding = new Vector2D(0, 0);
			// The window body is built by OnProfilerGui, while the Options menu is attached to the
			// title bar through its own manager.
			QuickWidgetManager.Callback = OnProfilerGui;

			var optionsMenuQuickMgr = new QuickWidgetManager(OnOptionsGui, TitleBox);
			TitleBox.Components.Add(optionsMenuQuickMgr);
		}

		void OnOptionsGui(QuickGui gui)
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
					gui.Label(" Rolling Average: ",
						QuickWidgetModifiers.PercentileWidth(60),
						QuickWidgetModifiers.TextAlignLeft);
					gui.SingleEditField(ref _rollingAvg,
						QuickWidgetModifiers.PercentileWidth(40),
						QuickWidgetModifiers.ToolTip("seconds"));
				}

				gui.MenuToggleItem(ToggleButton.Style.Check,
					"Paused",
					ref _paused);
			}
		}

		void OnProfilerGui(QuickGui gui)
		{
			gui.LayoutAlgorithm = LayoutAlgorithms.StretchTopToBottom;

			// Data is collected only in the Declaration phase, so the Output phase walks the same
			// tree and retrieves the same rows. While paused, the tree is frozen, but its rows are
			// still drawn and can still be expanded.
			if (!_paused && ((IQuickGui)gui).Phase == QuickGuiPhase.Declaration)
			{
				// The leading null is dequeued by the root as its own sample. Because the root's
				// sample is null, samples whose ParentSample is null match the root's child loop
				// and become top-level nodes.
				_samples.Enqueue(null);
				Profiler.GetLastFrameProfilingInfo(_samples, out TimeSpan totalFrameTime);
				// Contributions stamped earlier than now minus the window length are expired.
				_treeRoot.Update(_samples, _nextMarkNum++, totalFrameTime, DateTime.Now, DateTime.Now - TimeSpan.FromSeconds(_rollingAvg));
			}

			for (int i = 0; i < _treeRoot.SubNodeCount; i++)
			{
				// Passing 100 makes a top-level node's within-parent figure equal its own
				// percentage; indent 0 doesn't print that figure anyway.
				OnSampleGui(gui, _treeRoot[i], 0, 100);
			}
		}

		static void OnSampleGui(QuickGui gui, SampleNode sampleNode, int indent, float parentPercentDuration)
		{
			// A null value marks a leaf, which gets a blank button that takes no input.
			bool? expanded = (sampleNode.SubNodeCount > 0) ? (bool?)sampleNode.IsExpanded : null;
			// Example: a node taking 12% of the frame under a parent taking 40% is 30% of its
			// parent.
			float percentDurationWithinParent = (sampleNode.PercentDuration / parentPercentDuration) * 100.0f;
			string text = new string('\t', indent) + ((indent > 0)
				? string.Format("{0}\t{1:.0}% ({2:.0}%)", sampleNode.Name, sampleNode.PercentDuration, percentDurationWithinParent)
				: string.Format("{0}\t{1:.0}%", sampleNode.Name, sampleNode.PercentDuration));

			// Declare returns true only in the Output phase, after the row's button was clicked.
			// expanded has a value at that point because the button accepts input only when the
			// node has children.
			if (SampleWidget.Declare(gui, expanded, text, sampleNode.Sprite.VertexColor, sampleNode.PercentStartTime, sampleNode.PercentDuration))
			{
				sampleNode.IsExpanded = !expanded.Value;
			}
			// Children are declared only while expanded, so flipping IsExpanded during Output
			// changes which rows follow this one; Declare invalidates later retrievals to cover
			// this.
			if (sampleNode.IsExpanded)
			{
				for (int i = 0; i < sampleNode.SubNodeCount; i++)
				{
					// Each child's within-parent figure is measured against this node's share of
					// the frame.
					OnSampleGui(gui, sampleNode[i], indent + 1, sampleNode.PercentDuration);
				}
			}
		}

		/// <summary>
		/// A 24-pixel-high row: an expand button on the left, then a bar spanning the rest of the
		/// width, positioned by start and duration percentages.
		/// </summary>
		private class SampleWidget : Widget
		{
			readonly Button _expandButton;
			string _text;
			Color _color;
			float _percentStartTime;
			float _percentDuration;

			private SampleWidget()
			{
				Height = 24;

				_expandButton = new Button();
				_expandButton.Rect = new Rect(0, 0, 24, 24);
				_expandButton.StateNormalNineSlice.Flags = NineSliceFlags.Center;
				_expandButton.StateHighlightedNineSlice.Flags = NineSliceFlags.Center;
				_expandButton.StatePressedNineSlice.Flags = NineSliceFlags.Center;
				_expandButton.StateDisabledNineSlice.Flags = NineSliceFlags.Center;
				Components.Add(new WidgetSingleChild<Button>(this, _expandButton));

				Components.Add(new WidgetDelegatedRenderer(OnRenderBar, this));
			}

			void OnRenderBar(GraphicsManager gfx, IntRect pixelRect, Rect uiScreenRect, Color colorScale)
			{
				// Example: after the button, 400 units of width remain; a start of 25% and a
				// duration of 10% give a bar 100 units in and 40 units wide.
				uiScreenRect.Left += _expandButton.Right;

				float barWidth = uiScreenRect.Width;
				Vector2D barLeftSide = uiScreenRect.TopLeftCorner;
				uiScreenRect.Left += barWidth * _percentStartTime / 100.0f;
				uiScreenRect.Width = barWidth * _percentDuration / 100.0f;

				//Text background (poor contrast)
				DynamicFont.Default.DrawText(gfx, _text, barLeftSide, Color.White, default, 16);

				// The text is first drawn in white across the whole row. Then the bar is drawn,
				// and the same text is redrawn in a contrast color, clipped to the bar, so the
				// part over the bar stays readable.
				gfx.SetToMaterial(null);
				gfx.Draw(new Quad(uiScreenRect, _color * colorScale));

				//Text foreground
				using (gfx.PushClipperIntersect((IntRect)Root.TransformToPixels(uiScreenRect)))
				{
					DynamicFont.Default.DrawText(gfx, _text, barLeftSide, GetTextContrastColor(), default, 16);
				}
			}

			/// <summary>
			/// Example: color (0.2, 0.7, 0.1) has a maximum channel of 0.7, which is above 0.5, so
			/// the text is black.
			/// </summary>
			Color GetTextContrastColor()
			{
				float maxChannel = Mathx.Max(_color.R, Mathx.Max(_color.G, _color.B));
				return (maxChannel > 0.5f) ? Color.Black : Color.White;
			}

			/// <summary>
			/// In the Declaration phase, this creates or reuses the row widget and copies in the
			/// display values. In the Output phase, it reports a pending click once and clears it.
			/// Any other phase throws.
			/// </summary>
			public static bool Declare(IQuickGui gui, bool? expanded, string text, Color color, float percentStartTime, float percentDuration)
			{
				switch (gui.Phase)
				{
					case QuickGuiPhase.Declaration:
					{
						var sampleWid = gui.DeclareWidget<SampleWidget>(QuickType.Instance);
						if (!expanded.HasValue)
						{
							sampleWid._expandButton.Text = "";
							sampleWid._expandButton.SelfInputActive = false;
						}
						else
						{
							sampleWid._expandButton.Text = expanded.Value ? "-" : "+";
							sampleWid._expandButton.SelfInputActive = true;
						}
						sampleWid._text = text;
						sampleWid._color = color;
						sampleWid._percentStartTime = percentStartTime;
						sampleWid._percentDuration = percentDuration;

						return false;
					}

					case QuickGuiPhase.Output:
					{
						if (gui.TryRetrieveWidget(QuickType.Instance, out SampleWidget sampleWid))
						{
							if (sampleWid._expandButton.WasClicked)
							{
								// The caller will toggle expansion, which changes the rows
								// declared after this one, so retrievals recorded for the rest of
								// this pass no longer line up.
								gui.InvalidateFutureRetrievals();
								sampleWid._expandButton.WasClicked = false;
								return true;
							}
						}
						return false;
					}

					default:
						throw new NotSupportedException(string.Format("Unknown QuickGuiPhase '{0}'.", gui.Phase));
				}
			}

			/// <summary>
			/// A single shared instance serves as the key for both declaring and retrieving rows,
			/// and it creates new widgets.
			/// </summary>
			private class QuickType : Halfling.Gui.Quick.WidgetTypes.IQuickWidgetType<SampleWidget>
			{
				public SampleWidget Create() => new SampleWidget();
				public static QuickType Instance { get; } = new QuickType();
				private QuickType() {}
			}
		}

		/// <summary>
		/// A node holds one named sample position under its parent, along with running totals over
		/// the rolling window.
		/// </summary>
		private class SampleNode
		{
			readonly Queue<QueuedSample> _queuedSamples;
			List<SampleNode> _subNodes;
			TimeSpan _totalStartTime;
			TimeSpan _totalDuration;
			TimeSpan _totalFrameDuration;
			DateTime _lastGoodUpdateTime;
			int _markNum;

			public string Name { get; }
			public Sprite Sprite { get; }
			public bool IsExpanded { get; set; }

			public float PercentStartTime => (float)(_totalStartTime.TotalSeconds / _totalFrameDuration.TotalSeconds * 100.0);
			/// <summary>
			/// Example: durations of 2 ms and 4 ms over two 16 ms frames give 6 / 32 × 100 =
			/// 18.75%.
			/// </summary>
			public float PercentDuration => (float)(_totalDuration.TotalSeconds / _totalFrameDuration.TotalSeconds * 100.0);
			public int SubNodeCount => _subNodes?.Count ?? 0;
			public SampleNode this[int index] => _subNodes[index];

			public SampleNode(string name)
			{
				_queuedSamples = new Queue<QueuedSample>();
				Sprite = new Sprite(null, Color.White, Vector2D.Zero, Rect.Zero);
				Name = name;
			}

			/// <summary>
			/// Samples are consumed in queue order. The head belongs to this node, and each
			/// following sample whose parent is that sample becomes a child, which recurses to take
			/// its own descendants. A null queue is an update pass for a node that no sample
			/// matched.
			/// </summary>
			public void Update(Queue<Sample> samples, int markNum, TimeSpan frameDuration, DateTime now, DateTime expireTime)
			{
				// Handle this node
				Sample thisSample = samples?.Dequeue();
				UpdateWithSample(thisSample, markNum, frameDuration, now, expireTime);

				// Handle subnodes
				Sample peekSample;
				while (samples != null && samples.Count > 0 && (peekSample = samples.Peek()).ParentSample == thisSample)
				{
					// Skipping nodes already marked in this pass means two same-named siblings in
					// one frame map to two separate nodes.
					SampleNode subNode = FindUnusedSubNode(peekSample.Name, markNum);
					if (subNode == null)
					{
						subNode = new SampleNode(peekSample.Name);
						(_subNodes ?? (_subNodes = new List<SampleNode>())).Add(subNode);
					}
					subNode.Update(samples, markNum, frameDuration, now, expireTime);
				}
				if (_subNodes != null)
				{
					// A subnode that has had no real sample within the window is dropped.
					_subNodes.RemoveAll(subNode => subNode._lastGoodUpdateTime < expireTime);
					for (int i = 0; i < _subNodes.Count; i++)
					{
						var subNode = _subNodes[i];
						// A subnode left unmatched in this pass gets a null update, so its average
						// decays toward zero along with those of its children.
						if (subNode._markNum != markNum)
							subNode.Update(null, markNum, frameDuration, now, expireTime);
					}
					// Rows are ordered by their average start time.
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

				// Without a sample, the current average start ratio is carried over to this frame
				// so the average start doesn't sink to zero. Example: an average of 25% on a 16 ms
				// frame gives 4 ms. With nothing queued or a zero total, the start is zero.
				TimeSpan thisStartTime = (sample != null) ? sample.StartTime
					: (_queuedSamples.Count == 0 || _totalFrameDuration == TimeSpan.Zero) ? TimeSpan.Zero
					: new TimeSpan((long)((_totalStartTime.TotalSeconds / _totalFrameDuration.TotalSeconds) * frameDuration.Ticks));
				TimeSpan thisDuration = (sample != null) ? (sample.EndTime - sample.StartTime) : TimeSpan.Zero;

				_totalStartTime += thisStartTime;
				_totalDuration += thisDuration;
				_totalFrameDuration += frameDuration;

				// Each contribution is queued so that exactly that amount can be subtracted when
				// it expires.
				_queuedSamples.Enqueue(new QueuedSample(now, thisStartTime, thisDuration, frameDuration));

				while (_queuedSamples.Count > 0 && _queuedSamples.Peek().TimeEnqueued < expireTime)
				{
					var expiredSample = _queuedSamples.Dequeue();
					_totalStartTime -= expiredSample.StartTime;
					_totalDuration -= expiredSample.Duration;
					_totalFrameDuration -= expiredSample.FrameDuration;
				}
			}

			/// <summary>
			/// This returns the first subnode with the given name that hasn't yet been updated in
			/// this pass, or null if there is none.
			/// </summary>
			private SampleNode FindUnusedSubNode(string name, int markNum)
			{
				if (_subNodes == null)
					return null;

				for (int i = 0; i < _subNodes.Count; i++)
				{
					SampleNode subNode = _subNodes[i];
					if (subNode.Name == name && subNode._markNum != markNum)
					{
						return subNode;
					}
				}
				return null;
			}

			/// <summary>
			/// One frame's contribution to a node's totals, stamped with the time it was added.
			/// </summary>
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
		}
	}
}
