/*
 * Supplies LayoutBox widgets sized 100 by 100, returned as LayoutBox<Widget, Widget>, the form
 * QuickWidgetManager's second constructor accepts.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a LayoutBox.
	/// </summary>
	public class LayoutBoxType : IQuickWidgetType<LayoutBox<Widget, Widget>>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of LayoutBoxType.
		/// </summary>
		public static readonly LayoutBoxType Instance;

		private static LayoutBox p_defaultLayoutBox;
		
		#endregion

		#region Static Properties

		public static LayoutBox DefaultLayoutBox
		{
			get
			{
				// The template is built from LayoutBox.Default on first read; assigning null makes
				// the next read build it again.
				if (p_defaultLayoutBox == null)
				{
					p_defaultLayoutBox = new LayoutBox(LayoutBox.Default);
					p_defaultLayoutBox.Width = 100;
					p_defaultLayoutBox.Height = 100;
				}

				return p_defaultLayoutBox;
			}
			set
			{				
				p_defaultLayoutBox = value;
			}
		}

		#endregion


		private LayoutBoxType()
		{
			

		}

		
		#region QuickWidgetType

		public LayoutBox<Widget, Widget> Create()
		{
			return new LayoutBox(DefaultLayoutBox);
		}

		#endregion
		
		/// <summary>
		/// The single Instance made here is compared by reference during widget reuse.
		/// </summary>
		static LayoutBoxType()
		{
			Instance = new LayoutBoxType();
		}
	}
}
