using Halfling.Geometry;
using Halfling.Gui.Quick.WidgetModifiers;
using Halfling.Gui.Quick.WidgetTypes;
using System;
using System.Collections.Generic;

namespace Halfling.Gui.Quick
{
	/// <summary>
	/// Provides extension methods for list widgets in the Halfling.Gui.Quick.WidgetTypes namespace.
	/// </summary>
	public static class ListWidgetExtensions
	{
		/// <summary>
		/// Instructs the GUI to generate a list box. In the declaration phase, this declares the items, the selected index and the scroll offset.
		/// In the output phase, this will attempt to retrieve output from the GUI and if the attempt succeeds, the selected index
		/// and the scroll offset will be updated from the list box (i.e. they will be the values from the last render).
		/// If the attempt fails (i.e. the GUI did not generate any output), they will remain how they were.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="items">A list of strings that control what items are displayed. Will throw if null.</param>
		/// <param name="selectedIndex">The currently-selected index, or -1 for none. Will not be modified if the widget could not be retrieved.</param>
		/// <param name="scrollOffset">The current scroll offset. Will not be modified if the widget could not be retrieved.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		public static void ListBox(this IQuickGui gui, IList<string> items, ref int selectedIndex, ref Vector2D scrollOffset, params IQuickWidgetModifier<Gui.ListBox>[] modifiers)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:

					ListBox listBox = gui.DeclareWidget<Gui.ListBox>(ListBoxType.Instance, modifiers);
					listBox.HorizontalScrollBar.Value = scrollOffset.X;
					listBox.VerticalScrollBar.Value = scrollOffset.Y;
					int index;
					for (index = 0; index < items.Count; index++)
					{
						if (index < listBox.Children.Count)
						{
							listBox.Children[index].Text = items[index];
						}
						else
						{
							SelectableButton item = ListItemType.Instance.Create();
							item.Text = items[index];

							listBox.Children.Add(item);
						}
					}
					while (listBox.Children.Count > index)
						listBox.Children.RemoveAt(listBox.Children.Count - 1);

					if ((selectedIndex >= 0) && (selectedIndex < listBox.Children.Count))
						listBox.SelectedWidget = listBox.Children[selectedIndex];
					else
						listBox.SelectedWidget = null;

					break;

				case QuickGuiPhase.Output:
					ListBox output;
					if (gui.TryRetrieveWidget(ListBoxType.Instance, out output, modifiers))
					{
						SelectableButton selected = output.SelectedWidget;
						if (selected != null)
							selectedIndex = output.Children.IndexOf(selected);
						else
							selectedIndex = -1;

						output.HorizontalScrollBar.ClampValue();
						if (!output.HorizontalScrollBar.Value.Equals(scrollOffset.X))
						{
							scrollOffset.X = output.HorizontalScrollBar.Value;
							gui.InvalidateFutureRetrievals();
						}
						output.VerticalScrollBar.ClampValue();
						if (!output.VerticalScrollBar.Value.Equals(scrollOffset.Y))
						{
							scrollOffset.Y = output.VerticalScrollBar.Value;
							gui.InvalidateFutureRetrievals();
						}
					}
					break;

				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}
		}

		/// <summary>
		/// Instructs the GUI to generate a list box. In the declaration phase, this declares the items, the selected index and the scroll offset.
		/// In the output phase, this will attempt to retrieve output from the GUI and if the attempt succeeds, the selected index
		/// and the scroll offset will be updated from the list box (i.e. they will be the values from the last render).
		/// If the attempt fails (i.e. the GUI did not generate any output), they will remain how they were.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="items">A list of strings that control what items are displayed. Will throw if null.</param>
		/// <param name="selectedIndex">The currently-selected index, or -1 for none.</param>
		/// <param name="scrollOffset">The current scroll offset. Will not be modified if the widget could not be retrieved.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		/// <returns>The updated selected index.</returns>
		public static int ListBox(this IQuickGui gui, IList<string> items, int selectedIndex, ref Vector2D scrollOffset, params IQuickWidgetModifier<Gui.ListBox>[] modifiers)
		{
			ListBox(gui, items, ref selectedIndex, ref scrollOffset, modifiers);
			return selectedIndex;
		}

		/// <summary>
		/// Instructs the GUI to generate a list box with multiple selectable items. In the declaration phase, this declares the items,
		/// the selected indices and the scroll offset. In the output phase, this will attempt to retrieve output from the GUI and if
		/// the attempt succeeds, the selected indices and the scroll offset will be updated from the list box (i.e. they will be the
		/// values from the last render). If the attempt fails (i.e. the GUI did not generate any output), they will remain how they were.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="itemStyle">The style of the items in the list box.</param>
		/// <param name="items">A list of strings that control what items are displayed. Will throw if null.</param>
		/// <param name="selectedIndices">A set of indices, that control what items are selected. Will not be modified if the widget could not be retrieved. Will throw if null.</param>
		/// <param name="scrollOffset">The current scroll offset. Will not be modified if the widget could not be retrieved.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		public static void MultiListBox(this IQuickGui gui, ToggleButton.Style itemStyle, IList<string> items, ISet<int> selectedIndices, ref Vector2D scrollOffset, params IQuickWidgetModifier<Gui.ListBox>[] modifiers)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));
			if (selectedIndices == null)
				throw new ArgumentNullException(nameof(selectedIndices));

			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:

					ListBox listBox = gui.DeclareWidget<Gui.ListBox>(MultiListBoxType.Instance, modifiers);
					listBox.HorizontalScrollBar.Value = scrollOffset.X;
					listBox.VerticalScrollBar.Value = scrollOffset.Y;
					int index;
					for (index = 0; index < items.Count; index++)
					{
						SelectableButton item;

						if (index < listBox.Children.Count)
						{
							item = listBox.Children[index];
							item.Text = items[index];
						}
						else
						{
							item = ToggleButtonType.GetTypeInstanceForStyle(itemStyle).Create();
							item.Text = items[index];

							listBox.Children.Add(item);
						}

						item.IsSelected = selectedIndices.Contains(index);
					}
					while (listBox.Children.Count > index)
						listBox.Children.RemoveAt(listBox.Children.Count - 1);
					
					break;

				case QuickGuiPhase.Output:
					ListBox output;
					if (gui.TryRetrieveWidget(MultiListBoxType.Instance, out output, modifiers))
					{
						selectedIndices.Clear();
						for (int i = 0; i < output.Children.Count; i++)
						{
							if (output.Children[i].IsSelected)
								selectedIndices.Add(i);
						}

						output.HorizontalScrollBar.ClampValue();
						if (!output.HorizontalScrollBar.Value.Equals(scrollOffset.X))
						{
							scrollOffset.X = output.HorizontalScrollBar.Value;
							gui.InvalidateFutureRetrievals();
						}
						output.VerticalScrollBar.ClampValue();
						if (!output.VerticalScrollBar.Value.Equals(scrollOffset.Y))
						{
							scrollOffset.Y = output.VerticalScrollBar.Value;
							gui.InvalidateFutureRetrievals();
						}
					}
					break;

				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}
		}

		/// <summary>
		/// Instructs the GUI to generate a drop list. In the declaration phase, this declares the items and the selected index.
		/// In the output phase, this will attempt to retrieve output from the GUI and if the attempt succeeds, the selected index
		/// will be updated from the drop list (i.e. it will be the value from the last render).
		/// If the attempt fails (i.e. the GUI did not generate any output), the selected index will remain how it was.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="items">A list of strings that control what items are displayed. Will throw if null.</param>
		/// <param name="selectedIndex">The currently-selected index, or -1 for none. Will not be modified if the widget could not be retrieved.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		public static void DropList(this IQuickGui gui, IList<string> items, ref int selectedIndex, params IQuickWidgetModifier<Gui.DropList>[] modifiers)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));

			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:

					DropList dropList = gui.DeclareWidget<Gui.DropList>(DropListType.Instance, modifiers);

					int index;
					for (index = 0; index < items.Count; index++)
					{
						if (index < dropList.ListBox.Children.Count)
						{
							dropList.ListBox.Children[index].Text = items[index];
						}
						else
						{
							SelectableButton item = ListItemType.Instance.Create();
							item.Text = items[index];

							dropList.ListBox.Children.Add(item);
						}
					}
					while (dropList.ListBox.Children.Count > index)
						dropList.ListBox.Children.RemoveAt(dropList.ListBox.Children.Count - 1);

					if ((selectedIndex >= 0) && (selectedIndex < dropList.ListBox.Children.Count))
						dropList.ListBox.SelectedWidget = dropList.ListBox.Children[selectedIndex];
					else
						dropList.ListBox.SelectedWidget = null;

					break;

				case QuickGuiPhase.Output:
					DropList output;
					if (gui.TryRetrieveWidget(DropListType.Instance, out output, modifiers))
					{
						SelectableButton selected = output.ListBox.SelectedWidget;
						if (selected != null)
							selectedIndex = output.ListBox.Children.IndexOf(selected);
						else
							selectedIndex = -1;
					}
					break;

				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}
		}

		/// <summary>
		/// Instructs the GUI to generate a drop list. In the declaration phase, this declares the items and the selected index.
		/// In the output phase, this will attempt to retrieve output from the GUI and if the attempt succeeds, the selected index
		/// will be updated from the drop list (i.e. it will be the value from the last render).
		/// If the attempt fails (i.e. the GUI did not generate any output), the selected index will remain how it was.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="items">A list of strings that control what items are displayed. Will throw if null.</param>
		/// <param name="selectedIndex">The currently-selected index, or -1 for none.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		/// <returns>The updated selected index.</returns>
		public static int DropList(this IQuickGui gui, IList<string> items, int selectedIndex, params IQuickWidgetModifier<Gui.DropList>[] modifiers)
		{
			DropList(gui, items, ref selectedIndex, modifiers);
			return selectedIndex;
		}

		/// <summary>
		/// Instructs the GUI to generate a drop list with multiple selectable items. In the declaration phase, this declares the text,
		/// the items and the selected indices. In the output phase, this will attempt to retrieve output from the GUI and if the attempt
		/// succeeds, the selected indices will be updated from the drop list (i.e. they will be the values from the last render).
		/// If the attempt fails (i.e. the GUI did not generate any output), the selected indices will remain how they were.
		/// </summary>
		/// <param name="gui">The GUI that will display the widgets.</param>
		/// <param name="text">The text to display on the drop list's button.</param>
		/// <param name="itemStyle">The style of the items in the drop list.</param>
		/// <param name="items">A list of strings that control what items are displayed. Will throw if null.</param>
		/// <param name="selectedIndices">A set of indices, that control what items are selected. Will not be modified if the widget could not be retrieved. Will throw if null.</param>
		/// <param name="modifiers">A set of modifiers for updating the size of the widget.</param>
		public static void MultiDropList(this IQuickGui gui, string text, ToggleButton.Style itemStyle, IList<string> items, ISet<int> selectedIndices, params IQuickWidgetModifier<Gui.DropList>[] modifiers)
		{
			if (items == null)
				throw new ArgumentNullException(nameof(items));
			if (selectedIndices == null)
				throw new ArgumentNullException(nameof(selectedIndices));

			switch (gui.Phase)
			{
				case QuickGuiPhase.Declaration:

					DropList dropList = gui.DeclareWidget<Gui.DropList>(MultiDropListType.Instance, modifiers);
					dropList.Text = text;
					int index;
					for (index = 0; index < items.Count; index++)
					{
						SelectableButton item;

						if (index < dropList.ListBox.Children.Count)
						{
							item = dropList.ListBox.Children[index];
							item.Text = items[index];
						}
						else
						{
							item = ToggleButtonType.GetTypeInstanceForStyle(itemStyle).Create();
							item.Text = items[index];

							dropList.ListBox.Children.Add(item);
						}

						item.IsSelected = selectedIndices.Contains(index);
					}
					while (dropList.ListBox.Children.Count > index)
						dropList.ListBox.Children.RemoveAt(dropList.ListBox.Children.Count - 1);

					break;

				case QuickGuiPhase.Output:
					DropList output;
					if (gui.TryRetrieveWidget(MultiDropListType.Instance, out output, modifiers))
					{
						selectedIndices.Clear();
						for (int i = 0; i < output.ListBox.Children.Count; i++)
						{
							if (output.ListBox.Children[i].IsSelected)
								selectedIndices.Add(i);
						}
					}
					break;

				default:
					throw new NotSupportedException($"Unknown QuickGuiPhase '{gui.Phase}'.");
			}
		}
	}
}
