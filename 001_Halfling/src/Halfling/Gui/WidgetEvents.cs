/*
 * Event argument types whose constructors only store the widgets involved: one widget, or the
 * source and destination of a settings copy.
 */
namespace Halfling.Gui
{
	using System;

	public partial class WidgetEventArgs : EventArgs
	{
		public WidgetEventArgs(Widget widget)
		{
			this.Widget = widget;
		}
	}

	public partial class SettingsCopiedEventArgs : EventArgs
	{
		public SettingsCopiedEventArgs(Widget sourceWidget, Widget destWidget)
		{
			this.SourceWidget = sourceWidget;
			this.DestWidget = destWidget;
		}
	}
}
