/*
 * Plays a sound when an IFocusStateProvider raises Focused or Defocused. The provider must be
 * non-null, and the handlers are subscribed only while the component is active:
 * OnComponentActivated wraps and subscribes them, OnComponentDeactivated removes them, and
 * changing the provider while active moves the subscription from the old provider to the new one.
 * The audio group falls back from the component's own group to the root's default and then to the
 * global default.
 */
using System;
using Halfling.Audio;
using Halfling.Events;
using Halfling.Gui.Components.Dragging;
using Halfling.Gui.Components.Focus;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Resizing;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Audio
{
	/// <summary>
	///     A <see cref="WidgetComponent" /> that triggers audio based on <see cref="IFocusStateProvider" /> changes.
	/// </summary>
	[ SerializeContent( Explicit = true ) ]
	[ PublicAPI ]
	public partial class WidgetFocusStateAudio : WidgetComponent
	{
		/// <summary>
		///     Gets or sets the <see cref="IFocusStateProvider" /> to which to attach.
		///     Must not be <c>null</c>.
		/// </summary>
		[ PublicAPI ]
		public IFocusStateProvider FocusStateProvider
		{
			get => p_focusStateProvider;
			set
			{
				if( value == null )
					throw new ArgumentNullException( nameof(value) );

				// Assigning the provider already held does nothing, so no duplicate subscription
				// is made.
				if( !ReferenceEquals( value, p_focusStateProvider ) )
				{
					// The old provider is detached before the field is replaced, because
					// UnregisterEvents reads FocusStateProvider. On the first assignment the field
					// is null, so this step is skipped.
					if( p_focusStateProvider != null && IsActive )
						UnregisterEvents();

					p_focusStateProvider = value;

					if( IsActive )
						RegisterEvents();
				}
			}
		}

		public WidgetFocusStateAudio( [NotNull] IFocusStateProvider focusStateProvider )
		{
			if( focusStateProvider == null )
				throw new ArgumentNullException( nameof(focusStateProvider) );

			FocusStateProvider = focusStateProvider;
		}

		public void CopySettingsFrom( WidgetFocusStateAudio other )
		{
			if( other == null )
				throw new ArgumentNullException( nameof(other) );

			base.CopySettingsFrom( other );
			FocusedSound = other.FocusedSound;
			DefocusedSound = other.DefocusedSound;
			AudioGroup = other.AudioGroup;
		}

		#region WidgetComponent overrides

		/// <inheritdoc />
		protected override void OnComponentActivated()
		{
			RegisterEvents();
		}

		/// <inheritdoc />
		protected override void OnComponentDeactivated()
		{
			UnregisterEvents();
		}

		#endregion WidgetComponent overrides

		#region Private implementation

		private void OnFocused( object sender, EventArgs e )
		{
			if( FocusedSound != null )
				App.Audio.Play( FocusedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup, false );
		}

		private void OnDefocused( object sender, EventArgs e )
		{
			if( DefocusedSound != null )
				App.Audio.Play( DefocusedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup, false );
		}

		private void RegisterEvents()
		{
			// Each handler is wrapped, and the wrapper receives a callback that removes it from
			// the same event on the provider. The wrapper is kept in a field so UnregisterEvents
			// can remove that exact instance.
			_onFocused = WeakEventHandler< EventArgs >.Create( OnFocused, e => FocusStateProvider.Focused -= e );
			FocusStateProvider.Focused += _onFocused;

			_onDefocused = WeakEventHandler< EventArgs >.Create( OnDefocused, e => FocusStateProvider.Defocused -= e );
			FocusStateProvider.Defocused += _onDefocused;
		}

		private void UnregisterEvents()
		{
			FocusStateProvider.Focused -= _onFocused;
			_onFocused = null;

			FocusStateProvider.Defocused -= _onDefocused;
			_onDefocused = null;
		}

		#endregion Private implementation
	}
}
