/*
 * Supplies single-line TextEditField widgets for number entry, each built from a lazily made
 * template sized 100 by 28.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a single-line TextEditField.
	/// </summary>
	public class NumberEditFieldType : IQuickWidgetType<TextEditField>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of NumberEditFieldType.
		/// </summary>
		public static readonly NumberEditFieldType Instance;

		private static TextEditField p_defaultNumberEditField;
		
		#endregion

		#region Static Properties

		public static TextEditField DefaultNumberEditField
		{
			get
			{
				// Assigning null to the property makes the next read build this template again.
				if (p_defaultNumberEditField == null)
				{
					// Starts from TextEditField.DefaultSingleLine rather than a multi-line
					// default.
					p_defaultNumberEditField = new TextEditField(TextEditField.DefaultSingleLine);
					p_defaultNumberEditField.Width = 100;
					p_defaultNumberEditField.Height = 28;
				}

				return p_defaultNumberEditField;
			}
			set
			{				
				p_defaultNumberEditField = value;
			}
		}

		#endregion


		private NumberEditFieldType()
		{
			

		}

		
		#region QuickWidgetType

		public TextEditField Create()
		{
			return new TextEditField(DefaultNumberEditField);
		}

		#endregion
		
		/// <summary>
		/// The single Instance keeps reference-based matching of declared number fields stable
		/// across frames.
		/// </summary>
		static NumberEditFieldType()
		{
			Instance = new NumberEditFieldType();
		}
	}
}
