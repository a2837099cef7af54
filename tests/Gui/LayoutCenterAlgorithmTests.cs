/*
 * Checks the MiddleByRow arrangement of LayoutCenterAlgorithm, which places children in rows
 * centered in the container, with and without wrapping and padding. MakeChildren gives each test
 * active widgets of a single size. Each test then runs DoLayout once and reads back the LocalRect
 * it assigned to each child.
 */
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Components.Rects;
using Halfling.Gui.Layout;
using Xunit;

namespace Halfling.Tests.Gui
{
	public class LayoutCenterAlgorithmTests
	{
		private static List<Widget> MakeChildren(int count, float width, float height)
		{
			// children of a box in a GUI, as a layout gets them (a widget in no GUI is not active)
			var box = new TestBox();
			// Attaching the box to a GUI root makes its children active; the root itself is not
			// kept.
			new GuiRoot<TestBox>(new SimpleRectProvider(new Rect(0, 0, 100, 100), null)).RootWidget = box;
			var children = new List<Widget>();
			for (int i = 0; i < count; i++)
			{
				var w = new Widget(null);
				w.LocalRect = new Rect(0, 0, width, height);
				box.Children.Add(w);
				children.Add(w);
			}
			return children;
		}

		[Fact]
		public void MiddleByRowCentersOneRowInTheContainer()
		{
			var children = MakeChildren(3, 20, 10);
			var layout = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.MiddleByRow, false);

			layout.DoLayout(children, new Rect(0, 0, 100, 100), Vector2D.Zero);

			// The row is 60 wide, so x starts at (100 - 60) / 2 = 20 and steps by 20; y = (100 -
			// 10) / 2 = 45.
			Assert.Equal(new Rect(20, 45, 20, 10), children[0].LocalRect);
			Assert.Equal(new Rect(40, 45, 20, 10), children[1].LocalRect);
			Assert.Equal(new Rect(60, 45, 20, 10), children[2].LocalRect);
		}

		[Fact]
		public void MiddleByRowWrapsChildrenThatDoNotFitIntoANewCenteredRow()
		{
			var children = MakeChildren(3, 20, 10);
			var layout = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.MiddleByRow, true);

			layout.DoLayout(children, new Rect(0, 0, 50, 100), Vector2D.Zero);

			// Rows: [0, 1] (40 wide) and [2] (20 wide), 20 high in all, centered on (25, 50).
			Assert.Equal(new Rect(5, 40, 20, 10), children[0].LocalRect);
			Assert.Equal(new Rect(25, 40, 20, 10), children[1].LocalRect);
			// The rows start at (50 - 40) / 2 = 5 and (50 - 20) / 2 = 15, and the block starts at
			// y = (100 - 20) / 2 = 40.
			Assert.Equal(new Rect(15, 50, 20, 10), children[2].LocalRect);
		}

		[Fact]
		public void WithoutWrapARowGrowsPastTheContainer()
		{
			var children = MakeChildren(3, 20, 10);
			var layout = new LayoutCenterAlgorithm(LayoutCenterAlgorithm.LayoutArrangement.MiddleByRow, false);

			layout.DoLayout(children, new Rect(0, 0, 50, 100), new Vector2D(5, 0));

			// One row of 20+5+20+5+20 = 70 (the padding after the last child counts), centered on x = 25.
			Assert.Equal(new Rect(-10, 45, 20, 10), children[0].LocalRect);
			Assert.Equal(new Rect(15, 45, 20, 10), children[1].LocalRect);
			// Start x = 25 - 70 / 2 = -10, and each following child sits 20 + 5 further right.
			Assert.Equal(new Rect(40, 45, 20, 10), children[2].LocalRect);
		}
	}
}
