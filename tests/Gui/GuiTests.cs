/*
 * Exercises the GUI through small test widgets: anchoring and padding, stretch anchors, docking,
 * auto-sizing, mouse hit-testing and blocking, click and double-click handling, data-bound
 * children and draw order. Each test builds a GuiRoot over a SimpleRectProvider and sets a root
 * widget whose anchors fill the bounds. Children are added through component objects such as
 * WidgetChildren or WidgetDockedChildren. Mouse input is simulated by TestMouse, which replaces
 * the global App.Input with a Null input manager whose filter reports whatever the test last set;
 * each root.Input() call then processes one frame. The classes holding a TestMouse field install
 * it in a field initializer, so xUnit's new instance per test gives each such test a fresh input
 * manager.
 */
using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Components.AutoSizing;
using Halfling.Gui.Components.Children;
using Halfling.Gui.Components.DataBinding;
using Halfling.Gui.Components.Input;
using Halfling.Input;
using Halfling.Input.Null;
using Halfling.Gui.Components.Rects;
using Xunit;

namespace Halfling.Tests.Gui
{
	/// <summary>A widget holding a plain children list, the way SimpleBox does.</summary>
	internal class TestBox : Widget
	{
		public readonly WidgetChildren<Widget> Children;

		public TestBox() : base(null)
		{
			Children = new WidgetChildren<Widget>(this);
			Components.Add(Children);
			// Auto-sizing takes its desired size from this children list;
			// AutoSizeFitsChildrenAroundItsAnchor and GrowOnlyAutoSizeDoesNotShrink depend on it.
			AutoSize.DesiredSizeProvider = Children;
		}
	}

	/// <summary>A widget holding docked children, the way LayoutBox does.</summary>
	internal class TestDockBox : Widget
	{
		public readonly WidgetDockedChildren<Widget> Docked;

		public TestDockBox() : base(null)
		{
			Docked = new WidgetDockedChildren<Widget>(this);
			// Unlike TestBox, no desired-size provider is set here;
			// NewRemainderPaddingResizesAnAutoSizedDockBox assigns Docked itself.
			Components.Add(Docked);
		}
	}

	/// <summary>
	/// Drives the headless (Null) mouse through the input manager's filter, which the Null devices read.
	/// </summary>
	internal class TestMouse : BaseInputFilter
	{
		/// <summary>
		/// Current and previous frame state. Set shifts the current values into the previous ones,
		/// so the filters can report transitions such as a press (down now, up before).
		/// </summary>
		private IntVector2D _location, _prevLocation;
		private bool _leftDown, _prevLeftDown;
		private readonly HashSet<InputButtonID> _keys = new HashSet<InputButtonID>();
		private readonly HashSet<InputButtonID> _prevKeys = new HashSet<InputButtonID>();

		public static TestMouse Install()
		{
			var mouse = new TestMouse();
			// Replaces the global input manager, so every GUI root polled afterwards reads this
			// filter and any earlier TestMouse is no longer consulted.
			App.Input = new NullInputManager { InputFilter = mouse };
			return mouse;
		}

		/// <summary>Sets the state the next poll reads (mouse and keyboard keys held); the state set before becomes the previous one.</summary>
		public void Set(int x, int y, bool leftDown, params InputButtonID[] keysDown)
		{
			_prevLocation = _location;
			_prevLeftDown = _leftDown;
			_prevKeys.Clear();
			_prevKeys.UnionWith(_keys);
			_location = new IntVector2D(x, y);
			_leftDown = leftDown;
			_keys.Clear();
			_keys.UnionWith(keysDown);
		}

		public override void FilterIsDown(InputButtonID id, InputButton btn, ref bool isDown)
		{
			// The left mouse button comes from the flag and every other button from the key set,
			// so any button not named in the last Set reads as up.
			isDown = id == InputButtonID.MouseLeft ? _leftDown : _keys.Contains(id);
		}

		public override void FilterWasDown(InputButtonID id, InputButton btn, ref bool wasDown)
		{
			wasDown = id == InputButtonID.MouseLeft ? _prevLeftDown : _prevKeys.Contains(id);
		}

		public override void FilterValue(InputIntAxisID id, InputIntAxis axis, ref int value)
		{
			// Only the two cursor axes are overridden; any other axis keeps the value the Null
			// device supplied.
			if (id == InputIntAxisID.CursorXLocation)
				value = _location.X;
			else if (id == InputIntAxisID.CursorYLocation)
				value = _location.Y;
		}

		public override void FilterPrevValue(InputIntAxisID id, InputIntAxis axis, ref int prevValue)
		{
			if (id == InputIntAxisID.CursorXLocation)
				prevValue = _prevLocation.X;
			else if (id == InputIntAxisID.CursorYLocation)
				prevValue = _prevLocation.Y;
		}
	}

	public class GuiLayoutTests
	{
		/// <summary>
		/// No test here reads this field, but initializing it installs a fresh input manager, which
		/// root.Input() in the docking tests polls.
		/// </summary>
		private readonly TestMouse _mouse = TestMouse.Install();
		/// <summary>
		/// Stretch anchors from corner (0,0) to corner (1,1): the widget spans its parent's area,
		/// offset by its LocalRect.
		/// </summary>
		private static readonly Rect Fill = new Rect(0, 0, 1, 1);

		private static GuiRoot<TRoot> MakeRoot<TRoot>(TRoot rootWidget, SimpleRectProvider bounds) where TRoot : Widget
		{
			var root = new GuiRoot<TRoot>(bounds);
			// Set before the widget becomes the root so that it stretches over the bounds; the
			// first test checks that the root matches them.
			rootWidget.AnchorRect = Fill;
			root.RootWidget = rootWidget;
			return root;
		}

		[Fact]
		public void RootWidgetFillsBoundsAndAnchoredChildFollowsResize()
		{
			var bounds = new SimpleRectProvider(new Rect(0, 0, 800, 600), null);
			var box = new TestBox();
			var root = MakeRoot(box, bounds);

			// The 5-pixel padding shrinks the area that children anchor to, so 800x600 becomes
			// (5,5)-(795,595).
			box.Children.BorderPadding = new Borders(5);
			// anchored to the bottom-right corner, its rect is relative to it (as the game writes it)
			var child = new Widget(null) { AnchorRect = new Rect(1, 1, 0, 0), LocalRect = new Rect(-110, -60, 100, 50) };
			box.Children.Add(child);

			Assert.Equal(new Rect(0, 0, 800, 600), box.ScreenRect);
			// Bottom-right anchor point (795,595) plus the offset (-110,-60) gives (685,535).
			Assert.Equal(new Rect(685, 535, 100, 50), child.ScreenRect);

			bounds.ScreenRect = new Rect(0, 0, 1000, 700);

			Assert.Equal(new Rect(0, 0, 1000, 700), box.ScreenRect);
			Assert.Equal(new Rect(-110, -60, 100, 50), child.LocalRect);
			// The offset is unchanged; the new anchor point (995,695) gives (885,635).
			Assert.Equal(new Rect(885, 635, 100, 50), child.ScreenRect);

			child.AnchorRect = new Rect(0.5f, 0.5f, 0, 0); // the anchors move, the rect goes with them
			// The center of the padded area is (5 + 990/2, 5 + 690/2) = (500,350); subtracting 110
			// and 60 gives (390,290).
			Assert.Equal(new Rect(390, 290, 100, 50), child.ScreenRect);
			child.ScreenRect = new Rect(5, 5, 100, 50);
			// Setting ScreenRect writes back an offset from the current anchor point: 5 - 500 =
			// -495 and 5 - 350 = -345.
			Assert.Equal(new Rect(-495, -345, 100, 50), child.LocalRect);
		}

		[Fact]
		public void StretchAnchorsResizeTheChildAndNeverGiveNegativeSize()
		{
			var parent = new TestBox();
			var root = MakeRoot(parent, new SimpleRectProvider(new Rect(0, 0, 200, 100), null));
			var child = new Widget(null) { AnchorRect = Fill, LocalRect = new Rect(10, 10, -20, -20) };
			parent.Children.Add(child);
			// The anchors span 0..200 by 0..100, and the negative size takes 10 off each side: 200
			// - 20 = 180 and 100 - 20 = 80.
			Assert.Equal(new Rect(10, 10, 180, 80), child.ScreenRect);

			root.BoundsProvider = new SimpleRectProvider(new Rect(0, 0, 300, 150), null);
			// Swapping in a new bounds provider lays the tree out again: 300 - 20 = 280 and 150 -
			// 20 = 130.
			Assert.Equal(new Rect(10, 10, 280, 130), child.ScreenRect);

			root.BoundsProvider = new SimpleRectProvider(new Rect(0, 0, 10, 10), null);
			// 10 - 20 would give -10, so width and height are clamped at 0.
			Assert.Equal(0, child.ScreenRect.Width);
			Assert.Equal(0, child.ScreenRect.Height);
		}

		[Fact]
		public void DockedChildrenTakeEdgesInOrderAndLeaveTheRemainder()
		{
			var dock = new TestDockBox();
			var root = MakeRoot(dock, new SimpleRectProvider(new Rect(0, 0, 400, 300), null));

			var top = new Widget(null) { LocalRect = new Rect(0, 0, 50, 20), DockMode = DockMode.Top };
			var left = new Widget(null) { LocalRect = new Rect(0, 0, 30, 50), DockMode = DockMode.Left };
			var bottom = new Widget(null) { LocalRect = new Rect(0, 0, 50, 10), DockMode = DockMode.Bottom };
			dock.Docked.Add(top);
			dock.Docked.Add(left);
			dock.Docked.Add(bottom);

			root.Input(); // docking is laid out before the next input or draw

			// The order of adding sets which edges are taken first. Top takes the full 400 width
			// at its own height of 20. Left then takes 30 across the full 280 below top. Bottom is
			// added last, so it spans only the 370 to the right of left, at y = 300 - 10 = 290.
			Assert.Equal(new Rect(0, 0, 400, 20), top.ScreenRect);
			Assert.Equal(new Rect(0, 20, 30, 280), left.ScreenRect);
			Assert.Equal(new Rect(30, 290, 370, 10), bottom.ScreenRect);
			// The remainder is the area no docked child took: x from 30, and y from 20 up to 290.
			Assert.Equal(new Rect(30, 20, 370, 270), dock.Docked.RemainderScreenRect);
		}

		[Fact]
		public void NewRemainderPaddingResizesAnAutoSizedDockBox()
		{
			var root = MakeRoot(new TestBox(), new SimpleRectProvider(new Rect(0, 0, 800, 600), null));
			var box = new TestDockBox { LocalRect = new Rect(0, 0, 100, 10) };
			root.RootWidget.Children.Add(box);
			box.AutoSize.DesiredSizeProvider = box.Docked;
			box.AutoSize.AutoHeightMode = AutoSizeMode.Enable;
			box.Docked.Add(new Widget(null) { LocalRect = new Rect(0, 0, 50, 20), DockMode = DockMode.Top });
			root.Input();
			root.Input(); // settled: no layout pending
			// Auto height follows the docked content: the top child's 20, not the 10 the box was
			// given.
			Assert.Equal(20, box.LocalRect.Height);

			box.Docked.RemainderPadding = new Borders(0, 5, 0, 5);
			root.Input();
			// Only the padding changed, yet the box measures again: 20 + 5 + 5 = 30.
			Assert.Equal(30, box.LocalRect.Height);
		}

		[Fact]
		public void AutoSizeFitsChildrenAroundItsAnchor()
		{
			var root = MakeRoot(new TestBox(), new SimpleRectProvider(new Rect(0, 0, 800, 600), null));
			var box = new TestBox { LocalRect = new Rect(100, 100, 10, 10) };
			root.RootWidget.Children.Add(box);
			box.Children.BorderPadding = new Borders(2);
			box.AutoSize.Anchor = new Vector2D(0.5f, 0.5f);
			box.AutoSize.AutoWidthMode = AutoSizeMode.Enable;
			box.AutoSize.AutoHeightMode = AutoSizeMode.Enable;

			box.Children.Add(new Widget(null) { LocalRect = new Rect(0, 0, 100, 40) });
			box.Children.Add(new Widget(null) { LocalRect = new Rect(0, 50, 60, 30) });

			// content is 100 x 80, plus 2 padding on each side; the center (105, 105) stays
			Assert.Equal(new Rect(53, 63, 104, 84), box.LocalRect);

			box.AutoSize.MaxWidth = 50;
			// MaxWidth caps the fitted width of 104 at 50.
			Assert.Equal(50, box.LocalRect.Width);
		}

		[Fact]
		public void GrowOnlyAutoSizeDoesNotShrink()
		{
			var root = MakeRoot(new TestBox(), new SimpleRectProvider(new Rect(0, 0, 800, 600), null));
			var box = new TestBox { LocalRect = new Rect(0, 0, 10, 10) };
			root.RootWidget.Children.Add(box);
			box.AutoSize.AutoWidthMode = AutoSizeMode.GrowOnly;
			var big = new Widget(null) { LocalRect = new Rect(0, 0, 120, 10) };
			box.Children.Add(big);
			// GrowOnly widens the box to fit the 120-wide child.
			Assert.Equal(120, box.LocalRect.Width);

			box.Children.Remove(big);
			// Removing the child lowers the desired width, but GrowOnly keeps the larger size.
			Assert.Equal(120, box.LocalRect.Width);
		}
	}

	public class GuiInputTests
	{
		private static GuiRoot<TestBox> MakeRoot(out TestBox rootBox)
		{
			// The anchors fill the 800x600 bounds, so children anywhere inside them can be hit.
			rootBox = new TestBox { AnchorRect = new Rect(0, 0, 1, 1) };
			var root = new GuiRoot<TestBox>(new SimpleRectProvider(new Rect(0, 0, 800, 600), null));
			root.RootWidget = rootBox;
			return root;
		}

		private readonly TestMouse _mouse = TestMouse.Install();

		private void MoveMouse(GuiRoot<TestBox> root, int x, int y)
		{
			// The left button stays up and only the cursor moves; Input() then runs one frame at
			// that position.
			_mouse.Set(x, y, false);
			root.Input();
		}

		[Fact]
		public void FrontWidgetTakesTheMouseAndBlocksTheOneBehind()
		{
			var root = MakeRoot(out TestBox rootBox);
			var back = new Widget(null) { LocalRect = new Rect(0, 0, 200, 200), BlocksInput = true };
			var front = new Widget(null) { LocalRect = new Rect(100, 100, 200, 200), BlocksInput = true };
			rootBox.Children.Add(back);
			rootBox.Children.Add(front);
			var log = new List<string>();
			back.MouseEntered += (s, e) => log.Add("back+");
			back.MouseLeft += (s, e) => log.Add("back-");
			front.MouseEntered += (s, e) => log.Add("front+");
			front.MouseLeft += (s, e) => log.Add("front-");

			MoveMouse(root, 50, 50);
			// Only back covers (50,50); Reacted reports that a widget took the mouse this frame.
			Assert.Equal(new[] { "back+" }, log);
			Assert.True(root.Reacted);

			MoveMouse(root, 150, 150); // both are under the mouse; the front one wins
			// Front was added later, so it lies on top. The events fire as front entered, then
			// back left.
			Assert.Equal(new[] { "back+", "front+", "back-" }, log);
			Assert.True(front.IsMouseOver);
			Assert.False(back.IsMouseOver);

			front.SelfActive = false; // the back one gets the mouse again
			MoveMouse(root, 150, 150);
			// An inactive front no longer takes the mouse, so at the same point it leaves and back
			// enters again.
			Assert.Equal(new[] { "back+", "front+", "back-", "front-", "back+" }, log);

			MoveMouse(root, 700, 500);
			Assert.False(back.IsMouseOver);
			// Nothing lies under (700,500), and Reacted is false.
			Assert.False(root.Reacted);
		}

		[Fact]
		public void WidgetThatDoesNotBlockLetsTheMousePassToTheWidgetBehind()
		{
			var root = MakeRoot(out TestBox rootBox);
			var back = new Widget(null) { LocalRect = new Rect(0, 0, 200, 200), BlocksInput = true };
			var overlay = new Widget(null) { LocalRect = new Rect(0, 0, 200, 200), BlocksInput = false };
			rootBox.Children.Add(back);
			rootBox.Children.Add(overlay);

			MoveMouse(root, 10, 10);

			Assert.True(overlay.IsMouseOver);
			// A non-blocking overlay gets the mouse itself and also lets it reach the widget
			// behind.
			Assert.True(back.IsMouseOver);
		}

		[Fact]
		public void InputInactiveWidgetGetsNoMouseButKeepsDrawing()
		{
			var root = MakeRoot(out TestBox rootBox);
			var w = new Widget(null) { LocalRect = new Rect(0, 0, 100, 100), BlocksInput = true };
			rootBox.Children.Add(w);
			bool deactivated = false;
			w.InputDeactivated += (s, e) => deactivated = true;

			// Turning input off on the parent reaches the child: the child raises InputDeactivated
			// and stops taking the mouse, yet keeps rendering.
			rootBox.SelfInputActive = false;

			Assert.True(deactivated);
			Assert.False(w.IsInputActive);
			Assert.True(w.IsRenderingActive);
			MoveMouse(root, 10, 10);
			Assert.False(w.IsMouseOver);
		}
	}

	/// <summary>A widget with an input state and a click controller, the way Button has them.</summary>
	internal class TestButton : Widget
	{
		public readonly WidgetInputStateController InputStateController;
		public readonly WidgetClickController ClickController;

		public TestButton() : base(null)
		{
			BlocksInput = true;
			InputStateController = new WidgetInputStateController();
			Components.Add(InputStateController);
			// The click controller is given the input state controller, so that one is created
			// first.
			ClickController = new WidgetClickController(InputStateController);
			Components.Add(ClickController);
		}
	}

	public class GuiClickTests
	{
		private readonly GuiRoot<TestBox> _root;
		private readonly TestButton _button;
		private int _clicks;

		public GuiClickTests()
		{
			var rootBox = new TestBox { AnchorRect = new Rect(0, 0, 1, 1) };
			_root = new GuiRoot<TestBox>(new SimpleRectProvider(new Rect(0, 0, 800, 600), null));
			_root.RootWidget = rootBox;
			// The button covers x 10..110 and y 10..40; the tests press at (20,20) and step away
			// to (400,400).
			_button = new TestButton { LocalRect = new Rect(10, 10, 100, 30) };
			rootBox.Children.Add(_button);
			_button.ClickController.Clicked += (s, e) => _clicks++;
		}

		/// <summary>
		/// Field initializers run before the constructor body, so this mouse is installed before
		/// the root above is built, even though it is declared below.
		/// </summary>
		private readonly TestMouse _mouse = TestMouse.Install();

		private void Frame(int x, int y, bool leftDown)
		{
			_mouse.Set(x, y, leftDown);
			_root.Input();
		}

		[Fact]
		public void PressAndReleaseOverTheButtonClicksOnce()
		{
			Frame(20, 20, false);
			Assert.Equal(InputState.Highlighted, _button.InputStateController.InputState);

			Frame(20, 20, true);
			// A press inside makes the button Pressed; no click is counted until the release.
			Assert.Equal(InputState.Pressed, _button.InputStateController.InputState);
			Assert.Equal(0, _clicks);

			Frame(21, 20, false);
			// The release at (21,20) is still inside, so it counts one click and the state returns
			// to Highlighted.
			Assert.Equal(1, _clicks);
			Assert.Equal(InputState.Highlighted, _button.InputStateController.InputState);
		}

		[Fact]
		public void ReleasingAwayFromTheButtonDoesNotClick()
		{
			Frame(20, 20, false);
			Frame(20, 20, true);
			Frame(400, 400, true);
			// Moving off while the button is held drops the state to Normal; releasing outside and
			// then coming back gives no click.
			Assert.Equal(InputState.Normal, _button.InputStateController.InputState);
			Frame(400, 400, false);
			Frame(20, 20, false);
			Assert.Equal(0, _clicks);
		}

		[Fact]
		public void PressStartedElsewhereDoesNotPressTheButton()
		{
			Frame(400, 400, true);
			Frame(20, 20, true);
			// Entering with the button already held only highlights; a press has to start over the
			// button to count.
			Assert.Equal(InputState.Highlighted, _button.InputStateController.InputState);
			Frame(20, 20, false);
			Assert.Equal(0, _clicks);
		}

		[Fact]
		public void TwoQuickClicksMakeADoubleClickAndADisabledButtonIgnoresTheMouse()
		{
			int doubles = 0;
			_button.ClickController.DoubleClicked += (s, e) => doubles++;
			Frame(20, 20, false);
			Frame(20, 20, true);
			Frame(20, 20, false);
			Frame(20, 20, true);
			Frame(20, 20, false);
			// Two press-release pairs in consecutive frames count as two clicks, and the second
			// also counts as a double click.
			Assert.Equal(2, _clicks);
			Assert.Equal(1, doubles);

			_button.InputStateController.SelfActive = false;
			// Turning off the state controller disables the button, so the press and release that
			// follow add no click.
			Assert.Equal(InputState.Disabled, _button.InputStateController.InputState);
			Frame(20, 20, true);
			Frame(20, 20, false);
			Assert.Equal(2, _clicks);
		}
	}

	/// <summary>A list that reports its changes, as a game list would.</summary>
	internal class TestDataSource : IDataSource<string>
	{
		private readonly List<string> _items = new List<string>();

		public event EventHandler<DataRangeEventArgs> DataRangeAdding;
		public event EventHandler<DataRangeEventArgs> DataRangeAdded;
		public event EventHandler<DataRangeEventArgs> DataRangeUpdating;
		public event EventHandler<DataRangeEventArgs> DataRangeUpdated;
		public event EventHandler<DataRangeEventArgs> DataRangeRemoving;
		public event EventHandler<DataRangeEventArgs> DataRangeRemoved;

		public int Count => _items.Count;
		public string this[int index] => _items[index];

		/// <summary>
		/// Each change raises its "-ing" event before and its "-ed" event after the list is
		/// modified, each time with a range of one item at the index.
		/// </summary>
		public void Insert(int index, string item)
		{
			DataRangeAdding?.Invoke(this, new DataRangeEventArgs(index, 1));
			_items.Insert(index, item);
			DataRangeAdded?.Invoke(this, new DataRangeEventArgs(index, 1));
		}

		public void Set(int index, string item)
		{
			DataRangeUpdating?.Invoke(this, new DataRangeEventArgs(index, 1));
			_items[index] = item;
			DataRangeUpdated?.Invoke(this, new DataRangeEventArgs(index, 1));
		}

		public void RemoveAt(int index)
		{
			DataRangeRemoving?.Invoke(this, new DataRangeEventArgs(index, 1));
			_items.RemoveAt(index);
			DataRangeRemoved?.Invoke(this, new DataRangeEventArgs(index, 1));
		}

		public IEnumerator<string> GetEnumerator() => _items.GetEnumerator();
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => _items.GetEnumerator();
	}

	public class GuiDataBindingTests
	{
		[Fact]
		public void BoundChildrenFollowInsertsUpdatesAndRemovesOfTheSource()
		{
			var box = new TestBox();
			var fixedChild = new Widget(null) { Name = "header" };
			box.Children.Add(fixedChild);

			var source = new TestDataSource();
			source.Insert(0, "a");
			source.Insert(1, "c");
			// Bound widgets are placed after the existing header. Each item creates a widget named
			// after it, and an update renames that widget.
			var binder = box.Children.BindToData(source, s => new Widget(null) { Name = s }, (w, s) => w.Name = s);

			Assert.Equal(new[] { "header", "a", "c" }, Names(box));

			source.Insert(1, "b");
			// Source index 1 maps to box index 2, one past the header.
			Assert.Equal(new[] { "header", "a", "b", "c" }, Names(box));

			source.Set(2, "c2");
			Assert.Equal(new[] { "header", "a", "b", "c2" }, Names(box));
			// The update renamed the widget at box index 3; index 2 still maps to "b".
			Assert.Equal("b", binder.GetDataForWidget(box.Children[2]));

			source.RemoveAt(0);
			Assert.Equal(new[] { "header", "b", "c2" }, Names(box));

			binder.Dispose();
			// Disposing removes only the bound widgets and stops following the source, so later
			// inserts add nothing.
			Assert.Equal(new[] { "header" }, Names(box));
			source.Insert(0, "ignored");
			Assert.Single(box.Children);
		}

		private static string[] Names(TestBox box)
		{
			var names = new List<string>();
			// Names are read in list order, which is the order the bound widgets are kept in.
			foreach (Widget w in box.Children) names.Add(w.Name);
			return names.ToArray();
		}
	}

	public class GuiDrawOrderTests
	{
		[Fact]
		public void ChildrenAreDrawnInListOrderAndRaiseToFrontMovesAChildLast()
		{
			var box = new TestBox();
			var root = new GuiRoot<TestBox>(new SimpleRectProvider(new Rect(0, 0, 100, 100), null));
			root.RootWidget = box;
			var a = new Widget(null) { LocalRect = new Rect(0, 0, 10, 10) };
			var b = new Widget(null) { LocalRect = new Rect(0, 0, 10, 10) };
			box.Children.Add(a);
			box.Children.Add(b);

			Assert.Equal(new[] { a, b }, box.Children.VisibleChildren);

			// RaiseToFront moves a to the end of the children list; the end is drawn last, so a is
			// drawn on top.
			a.RaiseToFront();
			Assert.Equal(new[] { b, a }, box.Children.VisibleChildren);
			Assert.Same(a, box.Children[1]);

			b.SelfActive = false; // inactive children are not drawn
			Assert.Equal(new[] { a }, box.Children.VisibleChildren);
		}
	}
}
