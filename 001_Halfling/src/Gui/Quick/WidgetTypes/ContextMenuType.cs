/*
 * Supplies ContextMenu widgets built from a lazily made template based on ContextMenu.Default.
 * QuickWidgetManager checks for this exact Instance and gives such widgets no layout parent.
 */
namespace Halfling.Gui.Quick.WidgetTypes
{
	/// <summary>
	/// A widget type which produces a ContextMenu.
	/// </summary>
	public class ContextMenuType : IQuickWidgetType<ContextMenu>
	{
		#region Static Fields

		/// <summary>
		/// Gets teh singleton instance of ContextMenuType.
		/// </summary>
		public static readonly ContextMenuType Instance;

		private static ContextMenu p_defaultContextMenu;

		#endregion

		#region Static Properties

		public static ContextMenu DefaultContextMenu
		{
			get
			{
				// Created on first read; assigning null makes the next read build it again.
				if (p_defaultContextMenu == null)
				{
					p_defaultContextMenu = new ContextMenu(ContextMenu.Default);
				}

				return p_defaultContextMenu;
			}
			set
			{				
				p_defaultContextMenu = value;
			}
		}

		#endregion


		private ContextMenuType()
		{
			

		}

		
		#region QuickWidgetType

		public ContextMenu Create()
		{
			return new ContextMenu(DefaultContextMenu);
		}

		#endregion
		
		/// <summary>
		/// Declarations must pass this Instance for the context-menu parent rule and reuse matching
		/// to apply.
		/// </summary>
		static ContextMenuType()
		{
			Instance = new ContextMenuType();
		}
	}
}
