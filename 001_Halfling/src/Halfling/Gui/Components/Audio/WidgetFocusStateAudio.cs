/*
 * Plays focused and defocused sounds for a widget, driven by an IFocusStateProvider supplied at
 * construction rather than by the widget itself. Weak subscriptions to the provider's Focused and
 * Defocused events exist only while the component is active. Activation subscribes, deactivation
 * unsubscribes, and replacing the provider while active moves both subscriptions to the new one.
 * Each sound plays through the component's audio group, falling back to the root default and then
 * the global default.
 */
using System;
using Halfling.Serialization;
using Halfling.Gui.Components.Selection;
using Halfling.Gui.Components.Focus;
using Halfling.Events;


namespace Halfling.Gui.Components.Audio
{
	[ReflectiveSerialization(Explicit = true)]
	public partial class WidgetFocusStateAudio : WidgetComponent
	{
		public IFocusStateProvider FocusStateProvider
		{
			get
			{
				return p_focusStateProvider;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				// Assigning the same provider again does nothing, so no second pair of handlers is
				// attached while active.
				if (value != p_focusStateProvider)
				{
					// This runs before the field changes, so the getter still returns the old
					// provider. The null check lets the first assignment from the constructor skip
					// unsubscribing.
					if (p_focusStateProvider != null && IsActive)
					{
						WeakEventHandler.Unsubscribe<IFocusStateProvider, EventArgs>(FocusStateProvider, "Focused", OnFocused, shouldKeepAlive: false);
						WeakEventHandler.Unsubscribe<IFocusStateProvider, EventArgs>(FocusStateProvider, "Defocused", OnDefocused, shouldKeepAlive: false);
					}
					p_focusStateProvider = value;
					if (IsActive)
					{
						WeakEventHandler.Subscribe<IFocusStateProvider, EventArgs>(FocusStateProvider, "Focused", OnFocused, shouldKeepAlive: false);
						WeakEventHandler.Subscribe<IFocusStateProvider, EventArgs>(FocusStateProvider, "Defocused", OnDefocused, shouldKeepAlive: false);
					}
				}
			}
		}

		public WidgetFocusStateAudio(IFocusStateProvider focusStateProvider)
		{
			if (focusStateProvider == null)
			{
				throw new ArgumentNullException("focusStateProvider");
			}
			// Uses the setter, which subscribes only if the component is already active; otherwise
			// OnComponentActivated subscribes later.
			FocusStateProvider = focusStateProvider;
		}

		public void CopySettingsFrom(WidgetFocusStateAudio other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			base.CopySettingsFrom(other);
			FocusedSound = other.FocusedSound;
			DefocusedSound = other.DefocusedSound;
			AudioGroup = other.AudioGroup;
		}

		protected override void OnComponentActivated()
		{
			WeakEventHandler.Subscribe<IFocusStateProvider, EventArgs>(FocusStateProvider, "Focused", OnFocused, shouldKeepAlive: false);
			WeakEventHandler.Subscribe<IFocusStateProvider, EventArgs>(FocusStateProvider, "Defocused", OnDefocused, shouldKeepAlive: false);
		}

		protected override void OnComponentDeactivated()
		{
			WeakEventHandler.Unsubscribe<IFocusStateProvider, EventArgs>(FocusStateProvider, "Focused", OnFocused, shouldKeepAlive: false);
			WeakEventHandler.Unsubscribe<IFocusStateProvider, EventArgs>(FocusStateProvider, "Defocused", OnDefocused, shouldKeepAlive: false);
		}

		private void OnFocused(object sender, EventArgs e)
		{
			if (FocusedSound != null)
			{
				App.Audio.Play(FocusedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
			}
		}

		private void OnDefocused(object sender, EventArgs e)
		{
			if (DefocusedSound != null)
			{
				App.Audio.Play(DefocusedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
			}
		}
	}
}
