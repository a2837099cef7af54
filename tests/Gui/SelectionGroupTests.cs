/*
 * Tests the limits and events of SelectionGroup, and that a tree item can give up a child without
 * a selection manager. Adding an object to a group sets that object's SettableSelector to the
 * group, and selection then goes through that selector. Removing the object clears its selector
 * again.
 */
using System.Collections.Generic;
using Halfling.Gui;
using Xunit;

namespace Halfling.Tests.Gui
{
	public class SelectionGroupTests
	{
		private class Tool : ISelectable
		{
			public ISelector SettableSelector { get; set; }
		}

		[Fact]
		public void SelectingAToolDeselectsThePreviousOneAsTheGameStateGroupDoes()
		{
			// configured as GameState.StateSelectionGroup: one tool at a time, the old one dropped
			var group = new SelectionGroup { MinSelected = 0, MaxSelected = 1, AutoDeselect = true };
			Tool brush = new Tool(), eraser = new Tool();
			group.Add(brush);
			group.Add(eraser);
			Assert.Same(group, brush.SettableSelector);

			var changed = new List<ISelectable>();
			group.SubscribeSelectionChanged(brush, (s, e) => changed.Add(e.Object));
			group.SubscribeSelectionChanged(eraser, (s, e) => changed.Add(e.Object));

			Assert.True(brush.SettableSelector.SetSelected(brush, true));
			// With AutoDeselect on and a maximum of 1, selecting eraser first deselects brush.
			Assert.True(eraser.SettableSelector.SetSelected(eraser, true));

			Assert.Equal(new ISelectable[] { eraser }, group.SelectedObjects);
			Assert.False(brush.SettableSelector.GetSelected(brush));
			// The events are brush selected, brush deselected, then eraser selected, in that
			// order.
			Assert.Equal(new ISelectable[] { brush, brush, eraser }, changed);
		}

		[Fact]
		public void SelectionBeyondTheMaximumIsRefusedWithoutAutoDeselect()
		{
			var group = new SelectionGroup { MaxSelected = 1 };
			Tool a = new Tool(), b = new Tool();
			group.Add(a);
			group.Add(b);

			Assert.True(group.SetSelected(a, true));
			// Without AutoDeselect, a selection past MaxSelected is refused and returns false.
			Assert.False(group.SetSelected(b, true));
			Assert.Equal(new ISelectable[] { a }, group.SelectedObjects);

			group.Remove(a);
			// Removing an object clears its selector and drops its selection.
			Assert.Null(a.SettableSelector);
			Assert.Empty(group.SelectedObjects);
		}

		[Fact]
		public void ATreeItemOutsideATreeBoxLetsAChildGo()
		{
			// no selection manager is given to a tree item until a tree box takes it
			var parent = new TreeItem(null);
			var child = new TreeItem(null);
			parent.Children.Add(child);

			Assert.True(parent.Children.Remove(child));
			Assert.Empty(parent.Children);
		}
	}
}
