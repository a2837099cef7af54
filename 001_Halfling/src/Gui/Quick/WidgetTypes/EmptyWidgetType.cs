/*
 * Supplies plain Widget objects built from a template based on Widget.Default; no size is set
 * here.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a Widget.
	/// </summary>
	public class EmptyWidgetType : IQuickWidgetType<Widget>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of EmptyWidgetType.
		/// </summary>
		public static readonly EmptyWidgetType Instance;

		private static Widget p_defaultEmptyWidget;
		
		#endregion

		#region Static Properties

		public static Widget DefaultEmptyWidget
		{
			get
			{
				// Built on first read; a null assignment makes the next read rebuild it.
				if (p_defaultEmptyWidget == null)
				{
					p_defaultEmptyWidget = new Widget(Widget.Default);
				}

				return p_defaultEmptyWidget;
			}
			set
			{				
				p_defaultEmptyWidget = value;
			}
		}

		#endregion


		private EmptyWidgetType()
		{
			

		}

		
		#region QuickWidgetType

		public Widget Create()
		{
			return new Widget(DefaultEmptyWidget);
		}

		#endregion
		
		/// <summary>
		/// The one Instance made here is what QuickWidgetManager compares by reference to reuse
		/// declared widgets across frames.
		/// </summary>
		static EmptyWidgetType()
		{
			Instance = new EmptyWidgetType();
		}
	}
}
