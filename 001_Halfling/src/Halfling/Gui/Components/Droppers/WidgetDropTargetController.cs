using System;
using Halfling.Gui.Components.Focus;

namespace Halfling.Gui.Components.Droppers
{
	/// <summary>
	/// Shows a drop target (such as a menu's box) at the top of the GUI root while a focus state provider has the
	/// focus, and takes it away when the focus goes. The drop target is drawn above all other widgets and is not
	/// clipped by the widget that owns it.
	/// </summary>
	public class WidgetDropTargetController : WidgetComponent
	{
		#region Fields

		private readonly IFocusStateProvider _focusStateProvider;
		private Widget p_dropTarget;
		private bool _shown;

		#endregion

		#region Constructors

		/// <summary>
		/// Creates a drop target controller that follows the focus of the given provider.
		/// </summary>
		public WidgetDropTargetController(IFocusStateProvider focusStateProvider)
		{
			_focusStateProvider = focusStateProvider ?? throw new ArgumentNullException(nameof(focusStateProvider));
			_focusStateProvider.Focused += OnFocused;
			_focusStateProvider.Defocused += OnDefocused;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets or sets the widget shown while the provider has the focus.
		/// </summary>
		public Widget DropTarget
		{
			get { return p_dropTarget; }
			set
			{
				if (value == p_dropTarget)
					return;
				Hide();
				p_dropTarget = value;
				Refresh();
			}
		}

		#endregion

		#region Methods

		public void CopySettingsFrom(WidgetDropTargetController other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
		}

		protected override void OnComponentActivated()
		{
			Refresh();
		}

		protected override void OnComponentDeactivated()
		{
			Hide();
		}

		/// <summary>The shown drop target is chained to the widget: input in it belongs to the widget.</summary>
		protected internal override System.Collections.Generic.IEnumerable<Widget> GetChainedWidgets()
		{
			if (_shown)
				yield return p_dropTarget;
		}

		private void OnFocused(object sender, EventArgs e)
		{
			Refresh();
		}

		private void OnDefocused(object sender, EventArgs e)
		{
			Hide();
		}

		private void Refresh()
		{
			if (_shown || p_dropTarget == null || !IsActive || !_focusStateProvider.IsFocused || Root == null)
				return;

			Root.AddDropTarget(p_dropTarget);
			p_dropTarget.SelfActive = true;
			_shown = true;
		}

		private void Hide()
		{
			if (!_shown)
				return;

			_shown = false;
			p_dropTarget.SelfActive = false;
			Root?.RemoveDropTarget(p_dropTarget);
		}

		#endregion
	}
}
