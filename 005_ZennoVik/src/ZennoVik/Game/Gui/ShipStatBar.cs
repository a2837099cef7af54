/*
 * Shows one ship stat as a colored progress bar with an icon and a numeric count, plus red and
 * green markers for the minimum and recommended values. The constructor builds the child widgets
 * once. Update must then be called to set the bar value and scale, the color, the marker
 * positions, the count text and the tooltip.
 */
using System;
using Halfling;
using Halfling.Gui.Components;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.Graphics;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui;
using Halfling.Geometry;

namespace ZennoVik.Game.Gui
{
	/// <summary>
	/// Displays a single stat, like cost or power or wattage, via a tooltipped progress bar
	/// and icon label.
	/// </summary>
	internal class ShipStatBar : LayoutBox
	{
		private readonly string _statName;
		private readonly ProgressBar _bar;
		private readonly StaticWidget _min;
		private readonly StaticWidget _ideal;
		private readonly Label _count;

		public ShipStatBar(string statName, ISprite statSprite)
		{
			if (statName == null)
				throw new ArgumentNullException(nameof(statName));
			if (statSprite == null)
				throw new ArgumentNullException(nameof(statSprite));
			_statName = statName;

			NineSlice.Flags = NineSliceFlags.CenterVisible;
			NineSlice.CenterSprite.VertexColor = new Color(0, 0, 0, 0.5f);
			Height = 32;
			AutoSize.AutoWidthMode = AutoSizeMode.Content;

			DockedChildren.ClipChildren = false;

			_bar = new ProgressBar();
			_bar.DockMode = DockMode.Fill;
			_bar.Width = 150;
			_bar.ProgressSprite.CopySpriteFrom(ZennoVikApp.Rules.Game.GameGui.Build.StatBlockSprite);
			_bar.ProgressSpriteUVs.UMode = SpriteUVMode.Repeat;
			_bar.ProgressSpriteUVs.Enabled = true;
			DockedChildren.Add(_bar);

			_min = new StaticWidget();
			_min.NineSlice.CenterSprite.CopyFrom(new Sprite(null, Color.Red, Vector2D.Zero, Rect.Zero));
			_min.NineSlice.CopyBordersFrom(new Sprite(null, Color.Black, Vector2D.Zero, Rect.Zero));
			// Together with the anchor that Update sets, these offsets make the marker 6 units
			// wide and 8 units taller than the bar, centred on its threshold.
			_min.Left = -3;
			_min.Right = 3;
			_min.Top = -4;
			_min.Bottom = 4;

			// The marker is hosted on the bar's nine-slice, so its anchor is a fraction of the
			// bar's own area.
			_bar.Components.Add(new WidgetSingleChild<StaticWidget>(_bar.NineSlice, _min));

			_ideal = new StaticWidget();
			_ideal.NineSlice.CenterSprite.CopyFrom(new Sprite(null, Color.Green, Vector2D.Zero, Rect.Zero));
			_ideal.NineSlice.CopyBordersFrom(new Sprite(null, Color.Black, Vector2D.Zero, Rect.Zero));
			_ideal.Left = -3;
			_ideal.Right = 3;
			_ideal.Top = -4;
			_ideal.Bottom = 4;

			_bar.Components.Add(new WidgetSingleChild<StaticWidget>(_bar.NineSlice, _ideal));

			var image = new Image(statSprite);
			image.Width = 32;
			image.DockMode = DockMode.Fill;
			DockedChildren.Add(image);

			_count = new Label();
			_count.TextRenderer.Color = Color.White;
			_count.TextRenderer.FontStyle = System.Drawing.FontStyle.Bold;
			_count.TextRenderer.HAlignment = HAlignment.Left;
			_count.TextRenderer.FontSize = 24;
			_count.TextRenderer.Padding = new Borders(10, 0, 0, 0);
			_count.DockMode = DockMode.Fill;
			_count.AutoSize.AutoWidthMode = AutoSizeMode.Content;
			DockedChildren.Add(_count);
		}

		public void Update(ZennoVik.Ships.Parts.PartUIStats stats)
		{
			// Thresholds round up after subtracting 0.001 so float noise does not push them a
			// whole unit higher: Min 3.0004 gives 3, and Min 3.2 gives 4. Provided is truncated
			// instead.
			int rawMin = (int)Math.Ceiling(stats.Min - 0.001);
			int rawIdeal = (int)Math.Ceiling(stats.Ideal - 0.001);
			int rawCount = (int)stats.Provided;
			_bar.Value = rawCount;
			// The scale leaves 20% headroom past the ideal value but grows to fit a larger count.
			// For example, Ideal 10 gives a full value of 12, and a count of 15 gives 15.
			_bar.FullValue = Math.Max(rawCount, (float)Math.Ceiling(stats.Ideal * 1.2f));

			if (rawCount < rawMin)
			{
				_bar.ProgressSprite.VertexColor = Color.Red;
			}
			else
			{
				// Between the two thresholds the color runs red to yellow to green. With min 4 and
				// ideal 8, a count of 6 gives 0.5, which is pure yellow.
				float progress = Mathx.InverseLerp(rawMin, rawIdeal, rawCount);
				if (progress < 0.5f)
				{
					_bar.ProgressSprite.VertexColor = Color.Lerp(Color.Red, Color.Yellow, progress * 2);
				}
				else
				{
					_bar.ProgressSprite.VertexColor = Color.Lerp(Color.Yellow, Color.Green, progress * 2 - 1);
				}
			}

			// Sets one repeat of the block sprite per stat unit across the bar's current screen
			// width.
			_bar.ProgressSpriteUVs.RepeatWidth = _bar.Fill.RectProvider.ScreenRect.Width / _bar.FullValue;
			// With a min of 6 and a full value of 12, the marker anchors at the bar's midpoint.
			_min.AnchorRect = new Rect(rawMin / _bar.FullValue, 0, 0, 1);
			_ideal.AnchorRect = new Rect(rawIdeal / _bar.FullValue, 0, 0, 1);
			_count.Text = rawCount.ToString();

			ToolTips.Text = string.Format(
				"<s20><b>{0}</b></s20>\n" +
				"<red>Minimum: <b>{1}</b></red>\n" +
				"<green>Recommended: <b>{2}</b></green>",
				_statName, rawMin, rawIdeal);
		}
	}
}
