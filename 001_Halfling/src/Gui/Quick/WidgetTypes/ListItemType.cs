namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a ListItem.
	/// </summary>
	public class ListItemType : IQuickWidgetType<ListItem>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of ListItemType.
		/// </summary>
		public static readonly ListItemType Instance;

		private static ListItem p_defaultListItem;
		
		#endregion

		#region Static Properties

		public static ListItem DefaultListItem
		{
			get
			{
				if (p_defaultListItem == null)
				{
					p_defaultListItem = new ListItem(ListItem.Default);
				}

				return p_defaultListItem;
			}
			set
			{				
				p_defaultListItem = value;
			}
		}

		#endregion


		private ListItemType()
		{
			

		}

		#region QuickWidgetType

		public ListItem Create()
		{
			return new ListItem(DefaultListItem);
		}

		#endregion
		
		static ListItemType()
		{
			Instance = new ListItemType();
		}
	}
}
