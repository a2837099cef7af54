using System;
using Halfling.Gui.Components.Children;

namespace Halfling.Gui
{
	// Default and component properties of the box whose members are in Gui/Widgets/LayoutBox_TChildTDockedChild.cs.
	public partial class LayoutBox<TChild, TDockedChild>
	{
		private static LayoutBox<TChild, TDockedChild> p_default;

		/// <summary>Children docked to the edges of the box's inner rect.</summary>
		public WidgetDockedChildren<TDockedChild> DockedChildren { get; private set; }

		/// <summary>Children laid out by a layout algorithm in what the docked children leave.</summary>
		public WidgetLayoutChildren<TChild> Children { get; private set; }

		/// <summary>Copies the settings of a layout box of other child types (scroll and window boxes copy plain boxes).</summary>
		public void CopySettingsFrom<T1, T2>(LayoutBox<T1, T2> other)
			where T1 : Widget
			where T2 : Widget
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			DoCopySettingsFrom(base.CopySettingsFrom, other, () =>
			{
				DockedChildren.CopySettingsFrom(other.DockedChildren);
				Children.CopySettingsFrom(other.Children);
			});
		}
	}
}
