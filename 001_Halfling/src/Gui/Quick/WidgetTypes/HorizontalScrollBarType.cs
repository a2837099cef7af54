/*
 * Supplies horizontal ScrollBar widgets, each built from a lazily made template sized 100 by 28.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a ScrollBar.
	/// </summary>
	public class HorizontalScrollBarType : IQuickWidgetType<ScrollBar>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of HorizontalScrollBarType.
		/// </summary>
		public static readonly HorizontalScrollBarType Instance;

		private static ScrollBar p_defaultHorizontalScrollBar;

		#endregion

		#region Static Properties

		public static ScrollBar DefaultHorizontalScrollBar
		{
			get
			{
				if (p_defaultHorizontalScrollBar == null)
				{
					// Starts from ScrollBar.DefaultHorizontal rather than a generic scroll bar
					// default.
					p_defaultHorizontalScrollBar = new ScrollBar(ScrollBar.DefaultHorizontal);
					p_defaultHorizontalScrollBar.Width = 100;
					p_defaultHorizontalScrollBar.Height = 28;
					// The paddle's pixel size is set to 28, the same as the bar's height.
					p_defaultHorizontalScrollBar.Paddle.RectController.PaddlePixelSize = 28;
				}

				return p_defaultHorizontalScrollBar;
			}
			set
			{				
				p_defaultHorizontalScrollBar = value;
			}
		}

		#endregion


		private HorizontalScrollBarType()
		{
			

		}

		
		#region QuickWidgetType

		public ScrollBar Create()
		{
			return new ScrollBar(DefaultHorizontalScrollBar);
		}

		#endregion
		
		/// <summary>
		/// The Instance made here is compared by reference during widget reuse, so declarations
		/// must always pass this object.
		/// </summary>
		static HorizontalScrollBarType()
		{
			Instance = new HorizontalScrollBarType();
		}
	}
}
