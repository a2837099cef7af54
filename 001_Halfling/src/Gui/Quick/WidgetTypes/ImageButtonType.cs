/*
 * Supplies ImageButton widgets for declarations, each built from a lazily made template based on
 * ImageButton.Default and sized 100 by 50.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a ImageButton.
	/// </summary>
	public class ImageButtonType : IQuickWidgetType<ImageButton>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of ImageButtonType.
		/// </summary>
		public static readonly ImageButtonType Instance;

		private static ImageButton p_defaultImageButton;

		#endregion

		#region Static Properties

		public static ImageButton DefaultImageButton
		{
			get
			{
				// Built on first read; assigning null makes the next read rebuild the template.
				if (p_defaultImageButton == null)
				{
					p_defaultImageButton = new ImageButton(ImageButton.Default);
					p_defaultImageButton.Width = 100;
					p_defaultImageButton.Height = 50;
				}

				return p_defaultImageButton;
			}
			set
			{				
				p_defaultImageButton = value;
			}
		}

		#endregion


		private ImageButtonType()
		{
			

		}

		
		#region QuickWidgetType

		public ImageButton Create()
		{
			return new ImageButton(DefaultImageButton);
		}

		#endregion
		
		/// <summary>
		/// The single Instance is what QuickWidgetManager compares by reference when reusing
		/// declared image buttons.
		/// </summary>
		static ImageButtonType()
		{
			Instance = new ImageButtonType();
		}
	}
}
