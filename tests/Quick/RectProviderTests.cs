/*
 * Tests rect providers that derive one screen rect from another. Covered are a rect filled by a
 * ranged value, a rect shrunk by borders and a scaled rect, each recomputed when its source rect
 * or settings change. Range is a minimal IRangedValueProvider: its Value setter raises
 * ValueChanged with the old and new values, and its min and max events ignore subscribers.
 */
using System;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Components.Values;
using Xunit;

namespace Halfling.Tests.Quick
{
	/// <summary>
	/// The rect providers that widgets and components chain: filled (progress), padded and scaled rects follow the rect they
	/// are given.
	/// </summary>
	public class RectProviderTests
	{
		private sealed class Range : IRangedValueProvider<float>
		{
			private float _value;

			public event EventHandler<ValueChangedEventArgs<float>> ValueChanged;
			/// <summary>
			/// Add and remove do nothing, so changing MinValue or MaxValue announces nothing.
			/// </summary>
			public event EventHandler<ValueChangedEventArgs<float>> MinValueChanged { add { } remove { } }
			public event EventHandler<ValueChangedEventArgs<float>> MaxValueChanged { add { } remove { } }

			public float MinValue { get; set; }
			public float MaxValue { get; set; }

			public float Value
			{
				get { return _value; }
				set
				{
					float old = _value;
					_value = value;
					// Raised on every set, even when the value does not change.
					ValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(old, value));
				}
			}
		}

		[Fact]
		public void FilledRectGrowsWithTheValue()
		{
			var bar = new SimpleRectProvider(new Rect(10, 20, 200, 30), null);
			var range = new Range { MinValue = 0, MaxValue = 4 };
			var fill = new FilledRectProvider(bar, range);
			// Value 0 in the range 0..4 gives zero width; Value 1 gives 1/4 of 200 = 50.
			Assert.Equal(new Rect(10, 20, 0, 30), fill.ScreenRect);

			range.Value = 1;
			Assert.Equal(new Rect(10, 20, 50, 30), fill.ScreenRect);

			bar.ScreenRect = new Rect(0, 0, 400, 30);
			// The fill follows the wider bar: 1/4 of 400 = 100.
			Assert.Equal(new Rect(0, 0, 100, 30), fill.ScreenRect);
		}

		[Fact]
		public void FilledRectFillsFromTheChosenEdge()
		{
			var bar = new SimpleRectProvider(new Rect(0, 0, 100, 80), null);
			var range = new Range { MinValue = 0, MaxValue = 1, Value = 0.5f };
			var fill = new FilledRectProvider(bar, range);

			fill.HorizontalFillMode = HorizontalFillMode.RightToLeft;
			// Half of 100 taken from the right edge gives x 50 and width 50.
			Assert.Equal(new Rect(50, 0, 50, 80), fill.ScreenRect);

			fill.HorizontalFillMode = HorizontalFillMode.CenterOut;
			fill.VerticalFillMode = VerticalFillMode.BottomToTop;
			// CenterOut centres the width of 50 at x 25; BottomToTop keeps the lower half of the
			// 80 height, so y 40 and height 40.
			Assert.Equal(new Rect(25, 40, 50, 40), fill.ScreenRect);
		}

		[Fact]
		public void PaddedRectShrinksTheProvidedRectAndFollowsIt()
		{
			var outer = new SimpleRectProvider(new Rect(0, 0, 100, 50), null);
			// Borders act as left, top, right, bottom: width 100 - 5 - 15 = 80, height 50 - 10 -
			// 20 = 20.
			var padded = new PaddedRectProvider(outer, new Borders(5, 10, 15, 20));
			Assert.Equal(new Rect(5, 10, 80, 20), padded.ScreenRect);

			RectEventArgs moved = null;
			padded.ScreenRectChanged += (s, e) => moved = e;
			outer.ScreenRect = new Rect(100, 100, 100, 50);
			// Moving the outer rect moves the padded one by the same offset and raises
			// ScreenRectChanged.
			Assert.Equal(new Rect(105, 110, 80, 20), padded.ScreenRect);
			Assert.NotNull(moved);
		}

		[Fact]
		public void ScaledRectScalesLocationAndSize()
		{
			var inner = new SimpleRectProvider(new Rect(10, 20, 30, 40), null);
			var scaled = new ScaledRectProvider(inner, new Vector2D(2, 0.5f));
			// Location (10, 20) and size (30, 40) are both scaled by (2, 0.5).
			Assert.Equal(new Rect(20, 10, 60, 20), scaled.ScreenRect);

			scaled.Scale = new Vector2D(1, 1);
			Assert.Equal(new Rect(10, 20, 30, 40), scaled.ScreenRect);
		}

		[Fact]
		public void ProvidersRefuseAMissingRect()
		{
			Assert.Throws<ArgumentNullException>(() => new PaddedRectProvider(null, new Borders(1)));
			Assert.Throws<ArgumentNullException>(() => new FilledRectProvider(null, new Range()));
		}
	}
}
