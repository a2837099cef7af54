/*
 * Plays one sound each time an ITrigger fires, with the trigger supplied at construction and
 * replaceable later. The weak subscription to its Triggered event exists only while the component
 * is active. If the trigger is swapped mid-activity, the setter moves the subscription to the new
 * one.
 */
using System;
using Halfling.Serialization;
using Halfling.Events;


namespace Halfling.Gui.Components.Audio
{
	[ReflectiveSerialization(Explicit = true)]
	public partial class WidgetTriggeredAudio : WidgetComponent
	{
		public ITrigger Trigger
		{
			get
			{
				return p_trigger;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				if (value != p_trigger)
				{
					// The getter still returns the old trigger here. The field check lets the
					// first assignment skip unsubscribing.
					if (p_trigger != null && IsActive)
					{
						WeakEventHandler.Unsubscribe<ITrigger, EventArgs>(Trigger, "Triggered", OnTriggered, shouldKeepAlive: false);
					}
					p_trigger = value;
					if (IsActive)
					{
						WeakEventHandler.Subscribe<ITrigger, EventArgs>(Trigger, "Triggered", OnTriggered, shouldKeepAlive: false);
					}
				}
			}
		}

		public WidgetTriggeredAudio(ITrigger trigger)
		{
			if (trigger == null)
			{
				throw new ArgumentNullException("trigger");
			}
			Trigger = trigger;
		}

		public void CopySettingsFrom(WidgetTriggeredAudio other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			base.CopySettingsFrom(other);
			// Only the sound is copied, not the trigger or the audio group.
			Sound = other.Sound;
		}

		protected override void OnComponentActivated()
		{
			WeakEventHandler.Subscribe<ITrigger, EventArgs>(Trigger, "Triggered", OnTriggered, shouldKeepAlive: false);
		}

		protected override void OnComponentDeactivated()
		{
			WeakEventHandler.Unsubscribe<ITrigger, EventArgs>(Trigger, "Triggered", OnTriggered, shouldKeepAlive: false);
		}

		private void OnTriggered(object sender, EventArgs e)
		{
			if (Sound != null)
			{
				App.Audio.Play(Sound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
			}
		}
	}
}
