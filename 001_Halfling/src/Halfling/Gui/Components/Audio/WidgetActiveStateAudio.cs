/*
 * Plays a sound when its widget is activated or deactivated. The sound goes to the first non-null
 * audio group among the component's own, the root's default and the global default. The handlers
 * are hooked on attach and unhooked on detach, so they stay on the widget for as long as the
 * component is attached.
 */
using System;

using Halfling.Serialization;

namespace Halfling.Gui.Components.Audio
{
	public partial class WidgetActiveStateAudio : WidgetComponent
	{
		public void CopySettingsFrom(WidgetActiveStateAudio other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			base.CopySettingsFrom(other);
			ActivatedSound = other.ActivatedSound;
			DeactivatedSound = other.DeactivatedSound;
			AudioGroup = other.AudioGroup;
		}

		protected override void OnComponentAttached(Widget widget)
		{
			widget.Activated += OnWidgetActivated;
			widget.Deactivated += OnWidgetDeactivated;
		}

		protected override void OnComponentDetached(Widget widget)
		{
			widget.Activated -= OnWidgetActivated;
			widget.Deactivated -= OnWidgetDeactivated;
		}

		private void OnWidgetActivated(object sender, EventArgs e)
		{
			// Because the handlers stay hooked while attached, SelfActive is what gates playback
			// here.
			if (SelfActive && ActivatedSound != null)
			{
				App.Audio.Play(ActivatedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
			}
		}

		private void OnWidgetDeactivated(object sender, EventArgs e)
		{
			if (SelfActive && DeactivatedSound != null)
			{
				App.Audio.Play(DeactivatedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
			}
		}
	}
}
