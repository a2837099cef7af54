/*
 * Toggles the parent Widget's selection each time an ITrigger fires, handing the actual change to
 * the base controller's AttemptToSelect and AttemptToDeselect. The trigger subscription follows
 * activation: OnComponentActivated registers it, OnComponentDeactivated removes it, and the
 * Trigger setter moves it only while the component is active.
 */
using System;
using Halfling.Events;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Selection
{
	/// <summary>
	/// WidgetSelectionController that listens to a Trigger
	/// instance to influence when selection occurs.
	/// 
	/// Triggers can be toggled.
	/// </summary>
	[SerializeContent(Explicit = true)]
	public partial class WidgetTriggeredSelectionController : WidgetSelectionController
	{
		public ITrigger Trigger
		{
			get => p_trigger;
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));
				
				// Switching triggers while active moves the handler from the old trigger to the
				// new one; while inactive only the field changes, and activation registers on the
				// new trigger later.
				if (value != p_trigger)
				{
					if (IsActive && p_trigger != null)
						UnregisterOnTriggered();
					p_trigger = value;
					if (IsActive)
						RegisterOnTriggered();
				}
			}
		}
		
		//////////////////////////////
		// Copying and Cloning //
		
		/// <summary>
		/// Copies all WidgetTriggeredSelectionController
		/// specific settings from another.
		/// </summary>
		public void CopySettingsFrom(WidgetTriggeredSelectionController other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));
			
			base.CopySettingsFrom(other);
			EnableSelect = other.EnableSelect;
			EnableDeselect = other.EnableDeselect;
		}
		
		/////////////////////////////////////
		// Conditions dependent on states. //
		
		protected override void OnComponentActivated()
		{
			RegisterOnTriggered();
		}
		protected override void OnComponentDeactivated()
		{
			UnregisterOnTriggered();
		}
		
		private void OnTriggered(object sender, EventArgs e)
		{
			// With EnableDeselect off, a selected widget falls through to AttemptToSelect; with
			// both flags off, a trigger does nothing.
			if (IsSelected && EnableDeselect)
				AttemptToDeselect();
			else if (EnableSelect)
				AttemptToSelect();
		}
		
		private void RegisterOnTriggered()
		{
			_onTriggered = WeakEventHandler<EventArgs>.Create(OnTriggered,
				e => Trigger.Triggered -= e);
			Trigger.Triggered += _onTriggered;
		}
		/// <summary>
		/// Removes the exact delegate that RegisterOnTriggered stored, which is why that delegate
		/// is kept in a field.
		/// </summary>
		private void UnregisterOnTriggered()
		{
			Trigger.Triggered -= _onTriggered;
			_onTriggered = null;
		}
	}
}
