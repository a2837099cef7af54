using System;

namespace Halfling.Gui.Components.Status
{
	/// <summary>
	/// The active / input / rendering state of a widget or of something that parents widgets.
	/// "Self" values ignore the parent; the others are combined with the parent's.
	/// </summary>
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

		event EventHandler<EventArgs> SelfActivated;
		event EventHandler<EventArgs> SelfDeactivated;

		/// <summary>
		/// Raised when the widget becomes input-enabled.
		/// </summary>
		event EventHandler<EventArgs> InputActivated;

		/// <summary>
		/// Raised when the widget becomes input-disabled.
		/// </summary>
		event EventHandler<EventArgs> InputDeactivated;

		event EventHandler<EventArgs> SelfInputActivated;
		event EventHandler<EventArgs> SelfInputDeactivated;

		event EventHandler<EventArgs> RenderingActivated;
		event EventHandler<EventArgs> RenderingDeactivated;
		event EventHandler<EventArgs> SelfRenderingActivated;
		event EventHandler<EventArgs> SelfRenderingDeactivated;

		bool IsActive
		{
			get;
		}

		bool SelfActive { get; }

		bool IsInputActive
		{
			get;
		}

		bool SelfInputActive { get; }
		bool IsRenderingActive { get; }
		bool IsSelfRenderingActive { get; }
	}
}
