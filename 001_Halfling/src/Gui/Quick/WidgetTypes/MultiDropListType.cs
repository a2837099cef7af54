/*
 * Supplies DropLists set up for multiple selection. The template is 100 by 28, allows any number
 * of selected items including none, keeps the list open after selection and does not match the
 * text to the selection.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a DropList optimized for multi-select.
	/// </summary>
	public class MultiDropListType : IQuickWidgetType<DropList>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of MultiDropListType.
		/// </summary>
		public static readonly MultiDropListType Instance;

		private static DropList p_defaultMultiDropList;
		
		#endregion

		#region Static Properties

		public static DropList DefaultMultiDropList
		{
			get
			{
				if (p_defaultMultiDropList == null)
				{
					p_defaultMultiDropList = new DropList(DropList.Default);
					p_defaultMultiDropList.Width = 100;
					p_defaultMultiDropList.Height = 28;
					// A minimum of 0 and a maximum of int.MaxValue lets the selection hold
					// anything from no items to every item.
					p_defaultMultiDropList.ListBox.SelectionManager.MinSelected = 0;
					p_defaultMultiDropList.ListBox.SelectionManager.MaxSelected = int.MaxValue;
					// The list stays open after an item is selected, so several items can be
					// picked in turn.
					p_defaultMultiDropList.HideListWhenSelected = false;
					p_defaultMultiDropList.MatchTextToSelection = false;
				}

				return p_defaultMultiDropList;
			}
			set
			{				
				p_defaultMultiDropList = value;
			}
		}

		#endregion


		private MultiDropListType()
		{
			

		}

		
		#region QuickWidgetType

		public DropList Create()
		{
			return new DropList(DefaultMultiDropList);
		}

		#endregion
		
		/// <summary>
		/// This Instance differs from DropListType's, so a multi drop list never matches a plain
		/// drop list during reuse.
		/// </summary>
		static MultiDropListType()
		{
			Instance = new MultiDropListType();
		}
	}
}
