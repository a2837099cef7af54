namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// Gets a singleton type instance for the specified style.
	/// </summary>
	public static class MenuToggleItemType
	{
		/// <summary>
		/// Gets the type instance for the specified style.
		/// </summary>
		public static IQuickWidgetType<MenuToggleItem> GetTypeInstanceForStyle(ToggleButton.Style style)
		{
			switch (style)
			{
				case ToggleButton.Style.Check:
					return Check.Instance;

				case ToggleButton.Style.Radio:
					return Radio.Instance;

				default:
					throw new System.NotSupportedException($"Unknown style '{style}'.");
			}
		}

		#region Check

		/// <summary>
		/// A widget type which produces a MenuToggleItem specialized for use within menu lists.
		///	Uses the ToggleButton.Style.Check.
		/// </summary>
		public class Check : IQuickWidgetType<MenuToggleItem>
		{
			#region Static Fields

			/// <summary>
			/// Gets teh singleton instance of Check.
			/// </summary>
			public static readonly Check Instance;

			private static MenuToggleItem p_defaultCheck;
			
			#endregion

			#region Static Properties

			public static MenuToggleItem DefaultCheck
			{
				get
				{
					if (p_defaultCheck == null)
					{
						p_defaultCheck = new MenuToggleItem(MenuToggleItem.DefaultCheck);
					}

					return p_defaultCheck;
				}
				set
				{				
					p_defaultCheck = value;
				}
			}

			#endregion


			private Check()
			{
				

			}

			
			#region QuickWidgetType

			public MenuToggleItem Create()
			{
				return new MenuToggleItem(DefaultCheck);
			}

			#endregion
			
			static Check()
			{
				Instance = new Check();
			}
		}

		#endregion

		#region Radio

		/// <summary>
		/// A widget type which produces a MenuToggleItem specialized for use within menu lists.
		///	Uses the ToggleButton.Style.Radio.
		/// </summary>
		public class Radio : IQuickWidgetType<MenuToggleItem>
		{
			#region Static Fields

			/// <summary>
			/// Gets teh singleton instance of Radio.
			/// </summary>
			public static readonly Radio Instance;

			private static MenuToggleItem p_defaultRadio;
			
			#endregion

			#region Static Properties

			public static MenuToggleItem DefaultRadio
			{
				get
				{
					if (p_defaultRadio == null)
					{
						p_defaultRadio = new MenuToggleItem(MenuToggleItem.DefaultRadio);
					}

					return p_defaultRadio;
				}
				set
				{				
					p_defaultRadio = value;
				}
			}

			#endregion


			private Radio()
			{
				

			}

			
			#region QuickWidgetType

			public MenuToggleItem Create()
			{
				return new MenuToggleItem(DefaultRadio);
			}

			#endregion
			
			static Radio()
			{
				Instance = new Radio();
			}
		}

		#endregion
	}
}
