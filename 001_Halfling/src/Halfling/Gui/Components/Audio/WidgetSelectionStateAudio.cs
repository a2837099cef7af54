/*
 * Plays selected and deselected sounds for a widget, driven by an ISelectionStateProvider given at
 * construction. Weak subscriptions to the provider's Selected and Deselected events are held only
 * while the component is active. Activation adds them, deactivation removes them, and swapping
 * providers while active moves them to the new provider. Playback uses the component's audio
 * group, else the root's default, else the global default, and a null sound is skipped.
 */
using System;
using Halfling.Serialization;
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Components.Focus;
using Halfling.Events;


namespace Halfling.Gui.Components.Audio
{
	[ReflectiveSerialization(Explicit = true)]
	public partial class WidgetSelectionStateAudio : WidgetComponent
	{
		public ISelectionStateProvider SelectionStateProvider
		{
			get
			{
				return p_selectionStateProvider;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				// Setting the current provider again changes nothing, so no duplicate handlers are
				// attached.
				if (value != p_selectionStateProvider)
				{
					// The getter still returns the old provider at this point. The null check lets
					// the constructor's first assignment skip unsubscribing.
					if (p_selectionStateProvider != null && IsActive)
					{
						WeakEventHandler.Unsubscribe<ISelectionStateProvider, EventArgs>(SelectionStateProvider, "Selected", OnSelected, shouldKeepAlive: false);
						WeakEventHandler.Unsubscribe<ISelectionStateProvider, EventArgs>(SelectionStateProvider, "Deselected", OnDeselected, shouldKeepAlive: false);
					}
					p_selectionStateProvider = value;
					if (IsActive)
					{
						WeakEventHandler.Subscribe<ISelectionStateProvider, EventArgs>(SelectionStateProvider, "Selected", OnSelected, shouldKeepAlive: false);
						WeakEventHandler.Subscribe<ISelectionStateProvider, EventArgs>(SelectionStateProvider, "Deselected", OnDeselected, shouldKeepAlive: false);
					}
				}
			}
		}

		public WidgetSelectionStateAudio(ISelectionStateProvider selectionStateProvider)
		{
			if (selectionStateProvider == null)
			{
				throw new ArgumentNullException("selectionStateProvider");
			}
			// Goes through the setter, which subscribes only if the component is already active;
			// otherwise OnComponentActivated does it later.
			SelectionStateProvider = selectionStateProvider;
		}

		public void CopySettingsFrom(WidgetSelectionStateAudio other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			base.CopySettingsFrom(other);
			SelectedSound = other.SelectedSound;
			DeselectedSound = other.DeselectedSound;
			AudioGroup = other.AudioGroup;
		}

		/// <summary>
		/// Must stay paired with OnComponentDeactivated and the setter. All three use the same two
		/// events with the same handlers, so each subscribe has a matching unsubscribe.
		/// </summary>
		protected override void OnComponentActivated()
		{
			WeakEventHandler.Subscribe<ISelectionStateProvider, EventArgs>(SelectionStateProvider, "Selected", OnSelected, shouldKeepAlive: false);
			WeakEventHandler.Subscribe<ISelectionStateProvider, EventArgs>(SelectionStateProvider, "Deselected", OnDeselected, shouldKeepAlive: false);
		}

		protected override void OnComponentDeactivated()
		{
			WeakEventHandler.Unsubscribe<ISelectionStateProvider, EventArgs>(SelectionStateProvider, "Selected", OnSelected, shouldKeepAlive: false);
			WeakEventHandler.Unsubscribe<ISelectionStateProvider, EventArgs>(SelectionStateProvider, "Deselected", OnDeselected, shouldKeepAlive: false);
		}

		private void OnSelected(object sender, EventArgs e)
		{
			if (SelectedSound != null)
			{
				App.Audio.Play(SelectedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
			}
		}

		private void OnDeselected(object sender, EventArgs e)
		{
			if (DeselectedSound != null)
			{
				App.Audio.Play(DeselectedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
			}
		}
	}
}
