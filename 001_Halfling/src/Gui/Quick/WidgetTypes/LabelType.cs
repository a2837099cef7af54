/*
 * Supplies Label widgets for declarations, each built from a lazily made template sized 100 by 28.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a Label.
	/// </summary>
	public class LabelType : IQuickWidgetType<Label>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of LabelType.
		/// </summary>
		public static readonly LabelType Instance;

		private static Label p_defaultLabel;

		#endregion

		#region Static Properties

		public static Label DefaultLabel
		{
			get
			{
				// Built from Label.Default on first read; a null assignment causes a rebuild on
				// the next read.
				if (p_defaultLabel == null)
				{
					p_defaultLabel = new Label(Label.Default);
					p_defaultLabel.Width = 100;
					p_defaultLabel.Height = 28;
					// The text renderer's oversize mode is set to None on the template.
					p_defaultLabel.TextRenderer.OversizeMode = Graphics.Text.OversizeMode.None;
				}

				return p_defaultLabel;
			}
			set
			{				
				p_defaultLabel = value;
			}
		}

		#endregion


		private LabelType()
		{
			

		}

		
		#region QuickWidgetType

		public Label Create()
		{
			return new Label(DefaultLabel);
		}

		#endregion
		
		/// <summary>
		/// Declarations must pass this Instance, because reuse compares widget types by reference.
		/// </summary>
		static LabelType()
		{
			Instance = new LabelType();
		}
	}
}
