/*
 * Supplies DropList widgets for declarations, each built from a shared template sized 100 by 28.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a DropList.
	/// </summary>
	public class DropListType : IQuickWidgetType<DropList>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of DropListType.
		/// </summary>
		public static readonly DropListType Instance;

		private static DropList p_defaultDropList;

		#endregion

		#region Static Properties

		public static DropList DefaultDropList
		{
			get
			{
				// The template is made lazily from DropList.Default; assigning null triggers a
				// rebuild on the next read.
				if (p_defaultDropList == null)
				{
					p_defaultDropList = new DropList(DropList.Default);
					p_defaultDropList.Width = 100;
					p_defaultDropList.Height = 28;
				}

				return p_defaultDropList;
			}
			set
			{				
				p_defaultDropList = value;
			}
		}

		#endregion


		private DropListType()
		{
			

		}

		
		#region QuickWidgetType

		public DropList Create()
		{
			return new DropList(DefaultDropList);
		}

		#endregion
		
		/// <summary>
		/// Creates the Instance that widget matching compares by reference, so declarations must
		/// reuse it rather than build another type object.
		/// </summary>
		static DropListType()
		{
			Instance = new DropListType();
		}
	}
}
