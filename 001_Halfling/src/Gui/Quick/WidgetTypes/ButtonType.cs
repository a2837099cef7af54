/*
 * Supplies Button widgets for declarations, each built from a lazily made shared template sized
 * 100 by 28.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a Button.
	/// </summary>
	public class ButtonType : IQuickWidgetType<Button>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of ButtonType.
		/// </summary>
		public static readonly ButtonType Instance;

		private static Button p_defaultButton;

		#endregion

		#region Static Properties

		public static Button DefaultButton
		{
			get
			{
				// The template is built from Button.Default on first read; assigning null makes
				// the next read rebuild it.
				if (p_defaultButton == null)
				{
					p_defaultButton = new Button(Button.Default);
					p_defaultButton.Width = 100;
					p_defaultButton.Height = 28;
				}

				return p_defaultButton;
			}
			set
			{				
				p_defaultButton = value;
			}
		}

		#endregion


		private ButtonType()
		{
			

		}

		
		#region QuickWidgetType

		public Button Create()
		{
			return new Button(DefaultButton);
		}

		#endregion
		
		/// <summary>
		/// The instance made here is the object QuickWidgetManager compares by reference when it
		/// matches declared buttons across frames.
		/// </summary>
		static ButtonType()
		{
			Instance = new ButtonType();
		}
	}
}
