/*
 * Plays one of three sounds as an IInputStateProvider's InputState changes. The subscription
 * follows the component: activation wraps and hooks OnInputStateChanged, deactivation removes it,
 * and replacing the provider while active moves the hook. The sound for a change is chosen from
 * both the old and the new state. The group falls back from the component's own group to the
 * root's default and then to the global default.
 */
using System;
using Halfling.Audio;
using Halfling.Events;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Gui.Components.Animation;
using Halfling.Gui.Components.Dragging;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Resizing;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Audio
{
	/// <summary>
	///     A <see cref="WidgetComponent" /> that triggers audio based on <see cref="IInputState" /> changes.
	/// </summary>
	[ SerializeContent( Explicit = true ) ]
	[ PublicAPI ]
	public partial class WidgetInputStateAudio : WidgetComponent
	{
		/// <summary>
		///     Gets or sets the <see cref="IInputStateProvider" /> to which to attach.
		///     Must not be <c>null</c>.
		/// </summary>
		[ PublicAPI ]
		public IInputStateProvider InputStateProvider
		{
			get => p_inputStateProvider;
			set
			{
				if( value == null )
					throw new ArgumentNullException( nameof(value) );

				// Reassigning the same provider is a no-op. Otherwise the old provider is unhooked
				// first, since UnregisterOnInputStateChanged reads the property, and the new one
				// is hooked only while active.
				if( !ReferenceEquals( value, p_inputStateProvider ) )
				{
					if( p_inputStateProvider != null && IsActive )
						UnregisterOnInputStateChanged();

					p_inputStateProvider = value;

					if( IsActive )
						RegisterOnInputStateChanged();
				}
			}
		}

		public WidgetInputStateAudio( [NotNull] IInputStateProvider inputStateProvider )
		{
			if( inputStateProvider == null )
				throw new ArgumentNullException( nameof(inputStateProvider) );

			InputStateProvider = inputStateProvider;
		}

		public void CopySettingsFrom( WidgetInputStateAudio other )
		{
			if( other == null )
				throw new ArgumentNullException( nameof(other) );

			// The sounds and audio group are copied after the base settings; the provider is not
			// copied.
			base.CopySettingsFrom( other );
			NormalSound = other.NormalSound;
			HighlightedSound = other.HighlightedSound;
			PressedSound = other.PressedSound;
			AudioGroup = other.AudioGroup;
		}

		#region WidgetComponent overrides

		/// <inheritdoc />
		protected override void OnComponentActivated()
		{
			RegisterOnInputStateChanged();
		}

		/// <inheritdoc />
		protected override void OnComponentDeactivated()
		{
			UnregisterOnInputStateChanged();
		}

		#endregion WidgetComponent overrides

		#region Private implementation

		private void OnInputStateChanged( object sender, ValueChangedEventArgs< InputState > e )
		{
			InputState newState = e.NewValue;
			InputState oldState = e.OldValue;

			// Normal plays only when coming from Highlighted or Pressed. For example, a change
			// from HotkeyPressed to Normal plays nothing.
			if( newState == InputState.Normal && oldState == InputState.Highlighted ||
			    newState == InputState.Normal && oldState == InputState.Pressed )
			{
				if( NormalSound != null )
					App.Audio.Play( NormalSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup, false );
			}
			else if( newState == InputState.Highlighted && oldState == InputState.Normal )
			{
				// Highlighted plays only when coming from Normal, so a change from Pressed to
				// Highlighted is silent.
				if( HighlightedSound != null )
					App.Audio.Play( HighlightedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup, false );
			}
			else if( newState == InputState.Pressed || newState == InputState.HotkeyPressed )
			{
				// Any change into Pressed or HotkeyPressed plays the pressed sound, whatever the
				// old state was.
				if( PressedSound != null )
					App.Audio.Play( PressedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup, false );
			}
		}

		private void RegisterOnInputStateChanged()
		{
			// The handler is wrapped along with a callback that removes the wrapper from
			// InputStateChanged. The wrapper is stored so the unregister step removes the same
			// instance.
			_onInputStateChanged = WeakEventHandler< ValueChangedEventArgs< InputState > >.Create( OnInputStateChanged,
			                                                                                      e => InputStateProvider.InputStateChanged -= e );

			InputStateProvider.InputStateChanged += _onInputStateChanged;
		}

		private void UnregisterOnInputStateChanged()
		{
			InputStateProvider.InputStateChanged -= _onInputStateChanged;
			_onInputStateChanged = null;
		}

		#endregion Private implementation
	}
}
