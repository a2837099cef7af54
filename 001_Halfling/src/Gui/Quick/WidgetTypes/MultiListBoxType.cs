/*
 * Supplies ListBoxes set up for multiple selection, each built from a lazily made 100 by 100
 * template.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a ListBox optimized for multi-select.
	/// </summary>
	public class MultiListBoxType : IQuickWidgetType<ListBox>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of MultiListBoxType.
		/// </summary>
		public static readonly MultiListBoxType Instance;

		private static ListBox p_defaultQuickListBox;
		
		#endregion

		#region Static Properties

		public static ListBox DefaultQuickListBox
		{
			get
			{
				// Built from ListBox.Default on first read; assigning null makes the next read
				// rebuild it.
				if (p_defaultQuickListBox == null)
				{
					p_defaultQuickListBox = new ListBox(ListBox.Default);
					p_defaultQuickListBox.Width = 100;
					p_defaultQuickListBox.Height = 100;
					// Selection may range from no items up to int.MaxValue items.
					p_defaultQuickListBox.SelectionManager.MinSelected = 0;
					p_defaultQuickListBox.SelectionManager.MaxSelected = int.MaxValue;
				}

				return p_defaultQuickListBox;
			}
			set
			{				
				p_defaultQuickListBox = value;
			}
		}

		#endregion


		private MultiListBoxType()
		{
			

		}

		#region QuickWidgetType

		public ListBox Create()
		{
			return new ListBox(DefaultQuickListBox);
		}

		#endregion
		
		/// <summary>
		/// A separate Instance from ListBoxType's, so reuse never swaps a multi-select list box for
		/// a plain one.
		/// </summary>
		static MultiListBoxType()
		{
			Instance = new MultiListBoxType();
		}
	}
}
