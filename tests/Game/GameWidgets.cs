// Finds and clicks the game's widgets from the checks of the game tests: through each widget's own click path, without
// the mouse (headless text has no width to hit).
#if ZENNOVIK_GAME
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Application;
using Halfling.Geometry;
using Halfling.Gui;
using Halfling.Gui.Components.Hierarchy;

namespace ZennoVik.Tests
{
	public static class GameWidgets
	{
		/// <summary>The widgets of type T in a GUI state.</summary>
		public static IEnumerable<T> Find<T>(IAppState state) where T : Widget
		{
			return Find<T>((Widget)((IGuiRoot)state).RootWidget);
		}

		/// <summary>The widget and the widgets under it (chained children, and open menus' boxes) of type T.</summary>
		public static IEnumerable<T> Find<T>(Widget root) where T : Widget
		{
			var stack = new Stack<Widget>();
			stack.Push(root);
			while (stack.Count > 0)
			{
				Widget widget = stack.Pop();
				if (widget is T found)
					yield return found;
				foreach (Widget child in widget.GetChainedWidgets().Reverse())
					stack.Push(child);
				if (widget is MenuCategory menu && menu.MenuBox != null)
					stack.Push(menu.MenuBox);
			}
		}

		public static Button FindButton(IAppState state, string text)
		{
			Button button = Find<Button>(state).FirstOrDefault(b => b.Text == text);
			if (button == null)
				throw new InvalidOperationException("no button '" + text + "' in " + state.GetType().Name);
			return button;
		}

		/// <summary>Clicks the button with the given text in a GUI state.</summary>
		public static void Click(IAppState state, string text)
		{
			FindButton(state, text).ClickController.InvokeClicked();
		}

		/// <summary>The pixel at the middle of a widget, for the mouse.</summary>
		public static Vector2D Pixel(Widget widget)
		{
			return widget.ScreenRect.Center * widget.Root.UIScale;
		}

		/// <summary>How a widget's DockMode.Fill children lie, each to the next: "in a row", "in a column" or "overlapping".</summary>
		public static string FillLayout(Widget parent)
		{
			Rect[] r = parent.GetChainedWidgets().Where(w => w.DockMode == DockMode.Fill).Select(w => w.ScreenRect).ToArray();
			return string.Join(" ", r.Zip(r.Skip(1), (a, b) => a.Width > 0 && b.X >= a.Right ? "in a row" : a.Height > 0 && b.Y >= a.Bottom ? "in a column" : "overlapping").Distinct());
		}
	}
}
#endif
