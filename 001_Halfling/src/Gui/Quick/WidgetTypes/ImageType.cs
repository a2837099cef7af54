namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a Image.
	/// </summary>
	public class ImageType : IQuickWidgetType<Image>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of ImageType.
		/// </summary>
		public static readonly ImageType Instance;

		private static Image p_defaultImage;
		
		#endregion

		#region Static Properties

		public static Image DefaultImage
		{
			get
			{
				if (p_defaultImage == null)
				{
					p_defaultImage = new Image(Image.Default);
					p_defaultImage.Width = 50;
					p_defaultImage.Height = 50;
				}

				return p_defaultImage;
			}
			set
			{				
				p_defaultImage = value;
			}
		}

		#endregion


		private ImageType()
		{
			

		}

		
		#region QuickWidgetType

		public Image Create()
		{
			return new Image(DefaultImage);
		}

		#endregion
		
		static ImageType()
		{
			Instance = new ImageType();
		}
	}
}
