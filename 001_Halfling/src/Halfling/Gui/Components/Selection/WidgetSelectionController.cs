using System;
using Halfling.Events;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Selection
{
	/// <summary>
	/// Component that provides facilities to (de)select its parent Widget.
	/// This object may or may not be attached to a specific
	/// Selection Manager. If it is not attached, it is completly up to this
	/// object to define selection state.
	/// </summary>
	[SerializeContent(Explicit = true)]
	public partial class WidgetSelectionController : WidgetComponent
	{
		public event EventHandler<EventArgs> Selected;
		public event EventHandler<EventArgs> Deselected;
		
		[Serialize(Optional = true)]
		public bool IsSelected
		{
			get => p_isSelected;
			private set
			{
				if (value != p_isSelected)
				{
					p_isSelected = value;
					if (value)
						Selected?.Invoke(this, EventArgs.Empty);
					else
						Deselected?.Invoke(this, EventArgs.Empty);
				}
			}
		}

		public ISelectionManager SelectionManager
		{
			get => p_selectionManager;
			set
			{
				if (value != p_selectionManager)
				{
					if (p_selectionManager != null)
					{
						p_selectionManager.WidgetSelected -= _onManagerSelectedOrDeselectedWidget;
						p_selectionManager.WidgetDeselected -= _onManagerSelectedOrDeselectedWidget;
						_onManagerSelectedOrDeselectedWidget = null;
					}
					p_selectionManager = value;
					if (p_selectionManager != null)
					{
						_onManagerSelectedOrDeselectedWidget = WeakEventHandler<WidgetEventArgs>.Create(
							OnManagerSelectedOrDeselectedWidget,
							e => {
								p_selectionManager.WidgetSelected -= e;
								p_selectionManager.WidgetDeselected -= e;
							});
						p_selectionManager.WidgetSelected += _onManagerSelectedOrDeselectedWidget;
						p_selectionManager.WidgetDeselected += _onManagerSelectedOrDeselectedWidget;
						
						if (Widget != null)
							IsSelected = p_selectionManager.IsWidgetSelected(Widget);
						else
							IsSelected = false;
					}
					else
						IsSelected = false;
				}
			}
		}
		
		//////////////////////////////
		// Copying and Cloning //
		
		/// <summary>
		/// Copies all WidgetSelectionController specific
		/// settings from another.
		/// </summary>
		public void CopySettingsFrom(WidgetSelectionController other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));
			
			DeselectWhenDeactivated = other.DeselectWhenDeactivated;
		}
		
		/// <summary>
		/// Attempts to select the attached Widget, either accepting
		/// the attempt, or deferring to the selection manager.
		/// </summary>
		public bool AttemptToSelect()
		{
			if (SelectionManager != null)
				return (Widget != null && SelectionManager.AttemptToSelect(Widget));
			IsSelected = true;
			return true;
		}
		/// <summary>
		/// Attempts to deselect the attached Widget, either
		/// accepting the attempt, or deferring to the selection manager.
		/// </summary>
		public bool AttemptToDeselect()
		{
			if (SelectionManager != null)
				return (Widget == null || SelectionManager.AttemptToDeselect(Widget));
			IsSelected = false;
			return true;
		}

		//////////////////////////
		// IWidgetComponent impl. //
		
		protected override void OnComponentAttached(Widget widget)
		{
			if (SelectionManager != null)
				IsSelected = SelectionManager.IsWidgetSelected(widget);
			widget.Deactivated += OnWidgetDeactivated;
		}
		protected override void OnComponentDetached(Widget widget)
		{
			if (SelectionManager != null)
				IsSelected = false;
			widget.Deactivated -= OnWidgetDeactivated;
		}

		//////////////////
		// Event-based //
		
		private void OnManagerSelectedOrDeselectedWidget(object sender, WidgetEventArgs e)
		{
			if (Widget != null && e.Widget == Widget)
				IsSelected = SelectionManager.IsWidgetSelected(Widget);
		}
		private void OnWidgetDeactivated(object sender, EventArgs e)
		{
			if (SelfActive && DeselectWhenDeactivated)
				AttemptToDeselect();
		}
	}
}
