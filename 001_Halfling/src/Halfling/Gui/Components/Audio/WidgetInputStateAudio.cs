/*
 * Plays sounds as a widget's input state changes, reading transitions from an IInputStateProvider
 * passed in at construction. It holds a weak subscription to the provider's InputStateChanged
 * event only while the component is active. The setter moves that subscription when the provider
 * is replaced mid-activity. OnInputStateChanged picks at most one sound per transition, based on
 * both the old and the new state.
 */
using System;
using Halfling.Serialization;
using Halfling.Events;
using Halfling.Gui.Components.Input;


namespace Halfling.Gui.Components.Audio
{
	[ReflectiveSerialization(Explicit = true)]
	public partial class WidgetInputStateAudio : WidgetComponent
	{
		public IInputStateProvider InputStateProvider
		{
			get
			{
				return p_inputStateProvider;
			}
			set
			{
				if (value == null)
				{
					throw new ArgumentNullException("value");
				}
				if (value != p_inputStateProvider)
				{
					if (p_inputStateProvider != null && IsActive)
					{
						// This runs before the field is reassigned, so the getter still names the
						// old provider.
						WeakEventHandler.Unsubscribe<IInputStateProvider, ValueChangedEventArgs<InputState>>(InputStateProvider, "InputStateChanged", OnInputStateChanged, shouldKeepAlive: false);
					}
					p_inputStateProvider = value;
					if (IsActive)
					{
						WeakEventHandler.Subscribe<IInputStateProvider, ValueChangedEventArgs<InputState>>(InputStateProvider, "InputStateChanged", OnInputStateChanged, shouldKeepAlive: false);
					}
				}
			}
		}

		public WidgetInputStateAudio(IInputStateProvider inputStateProvider)
		{
			if (inputStateProvider == null)
			{
				throw new ArgumentNullException("inputStateProvider");
			}
			InputStateProvider = inputStateProvider;
		}

		public void CopySettingsFrom(WidgetInputStateAudio other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			base.CopySettingsFrom(other);
			NormalSound = other.NormalSound;
			HighlightedSound = other.HighlightedSound;
			PressedSound = other.PressedSound;
			AudioGroup = other.AudioGroup;
		}

		protected override void OnComponentActivated()
		{
			WeakEventHandler.Subscribe<IInputStateProvider, ValueChangedEventArgs<InputState>>(InputStateProvider, "InputStateChanged", OnInputStateChanged, shouldKeepAlive: false);
		}

		protected override void OnComponentDeactivated()
		{
			WeakEventHandler.Unsubscribe<IInputStateProvider, ValueChangedEventArgs<InputState>>(InputStateProvider, "InputStateChanged", OnInputStateChanged, shouldKeepAlive: false);
		}

		/// <summary>
		/// Traced examples: Highlighted to Normal plays NormalSound. Normal to Highlighted plays
		/// HighlightedSound. Any change into Pressed or HotkeyPressed plays PressedSound. Pressed
		/// to Highlighted plays nothing.
		/// </summary>
		private void OnInputStateChanged(object sender, ValueChangedEventArgs<InputState> e)
		{
			InputState newValue = e.NewValue;
			InputState oldValue = e.OldValue;
			if (newValue == InputState.Normal)
			{
				// A return to Normal from any other state, such as HotkeyPressed, skips this block
				// and falls through to branches that cannot match, so it is silent.
				if (oldValue == InputState.Highlighted || oldValue == InputState.Pressed)
				{
					if (NormalSound != null)
					{
						App.Audio.Play(NormalSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
					}
					return;
				}
			}
			if (newValue == InputState.Highlighted && oldValue == InputState.Normal)
			{
				if (HighlightedSound != null)
				{
					App.Audio.Play(HighlightedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
				}
			}
			else if ((newValue == InputState.Pressed || newValue == InputState.HotkeyPressed) && PressedSound != null)
			{
				App.Audio.Play(PressedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
			}
		}
	}
}
