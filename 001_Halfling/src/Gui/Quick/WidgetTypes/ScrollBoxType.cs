/*
 * Supplies ScrollBox widgets sized 100 by 100, returned as ScrollBox<Widget>, each built from a
 * lazily made template.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a ScrollBox.
	/// </summary>
	public class ScrollBoxType : IQuickWidgetType<ScrollBox<Widget>>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of ScrollBoxType.
		/// </summary>
		public static readonly ScrollBoxType Instance;

		private static ScrollBox p_defaultScrollBox;
		
		#endregion

		#region Static Properties

		public static ScrollBox DefaultScrollBox
		{
			get
			{
				// Built from ScrollBox.Default on first read; assigning null makes the next read
				// build it again.
				if (p_defaultScrollBox == null)
				{
					p_defaultScrollBox = new ScrollBox(ScrollBox.Default);
					p_defaultScrollBox.Width = 100;
					p_defaultScrollBox.Height = 100;
				}

				return p_defaultScrollBox;
			}
			set
			{				
				p_defaultScrollBox = value;
			}
		}

		#endregion


		private ScrollBoxType()
		{
			

		}

		#region QuickWidgetType

		public ScrollBox<Widget> Create()
		{
			return new ScrollBox(DefaultScrollBox);
		}

		#endregion
		
		/// <summary>
		/// The Instance made here is the type object compared by reference during widget reuse.
		/// </summary>
		static ScrollBoxType()
		{
			Instance = new ScrollBoxType();
		}
	}
}
