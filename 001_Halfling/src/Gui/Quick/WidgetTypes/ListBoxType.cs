/*
 * Supplies ListBox widgets for declarations, each built from a lazily made template sized 100 by
 * 100.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a ListBox.
	/// </summary>
	public class ListBoxType : IQuickWidgetType<ListBox>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of ListBoxType.
		/// </summary>
		public static readonly ListBoxType Instance;

		private static ListBox p_defaultListBox;
		
		#endregion

		#region Static Properties

		public static ListBox DefaultListBox
		{
			get
			{
				// Built from ListBox.Default on first read; assigning null makes the next read
				// rebuild the template.
				if (p_defaultListBox == null)
				{
					p_defaultListBox = new ListBox(ListBox.Default);
					p_defaultListBox.Width = 100;
					p_defaultListBox.Height = 100;
				}

				return p_defaultListBox;
			}
			set
			{				
				p_defaultListBox = value;
			}
		}

		#endregion


		private ListBoxType()
		{
			

		}

		#region QuickWidgetType

		public ListBox Create()
		{
			return new ListBox(DefaultListBox);
		}

		#endregion
		
		/// <summary>
		/// Reuse of declared list boxes compares this Instance by reference, so declarations always
		/// pass it.
		/// </summary>
		static ListBoxType()
		{
			Instance = new ListBoxType();
		}
	}
}
