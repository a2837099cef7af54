using System;

namespace Halfling.Gui.Components.Status
{
	public interface IWidgetStatus
	{
		/// <summary>
		/// Raised when the widget becomes active.
		/// </summary>
		event EventHandler<EventArgs> Activated;

		/// <summary>
		/// Raised when the widget becomes inactive.
		/// </summary>
		event EventHandler<EventArgs> Deactivated;

		/// <summary>
		/// Raised when the widget becomes input-enabled.
		/// </summary>
		event EventHandler<EventArgs> InputEnabled;

		/// <summary>
		/// Raised when the widget becomes input-disabled.
		/// </summary>
		event EventHandler<EventArgs> InputDisabled;

		bool IsActive
		{
			get;
		}

		bool IsInputEnabled
		{
			get;
		}
	}
}
