/*
 * Supplies ProgressBar widgets for declarations, each built from a lazily made template sized 100
 * by 28.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a ProgressBar.
	/// </summary>
	public class ProgressBarType : IQuickWidgetType<ProgressBar>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of ProgressBarType.
		/// </summary>
		public static readonly ProgressBarType Instance;

		private static ProgressBar p_defaultProgressBar;
		
		#endregion

		#region Static Properties

		public static ProgressBar DefaultProgressBar
		{
			get
			{
				// Built from ProgressBar.Default on first read; a null assignment makes the next
				// read rebuild it.
				if (p_defaultProgressBar == null)
				{
					p_defaultProgressBar = new ProgressBar(ProgressBar.Default);
					p_defaultProgressBar.Width = 100;
					p_defaultProgressBar.Height = 28;
				}

				return p_defaultProgressBar;
			}
			set
			{				
				p_defaultProgressBar = value;
			}
		}

		#endregion


		private ProgressBarType()
		{
			

		}

		
		#region QuickWidgetType

		public ProgressBar Create()
		{
			return new ProgressBar(DefaultProgressBar);
		}

		#endregion
		
		/// <summary>
		/// Declarations must pass this Instance, because QuickWidgetManager compares widget types
		/// by reference when reusing widgets.
		/// </summary>
		static ProgressBarType()
		{
			Instance = new ProgressBarType();
		}
	}
}
