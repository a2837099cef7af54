/*
 * Plays a sound when an ISelectionStateProvider raises Selected or Deselected. The provider may
 * never be null. The handlers are subscribed in OnComponentActivated, removed in
 * OnComponentDeactivated, and moved across when the provider is replaced while the component is
 * active. The audio group falls back from the component's own group to the root's default and then
 * to the global default.
 */
using System;
using Halfling.Audio;
using Halfling.Events;
using Halfling.Gui.Components.Dragging;
using Halfling.Gui.Components.Resizing;
using Halfling.Gui.Components.Selection;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Audio
{
	/// <summary>
	///     A <see cref="WidgetComponent" /> that triggers audio based on <see cref="ISelectionStateProvider" /> changes.
	/// </summary>
	[ SerializeContent( Explicit = true ) ]
	[ PublicAPI ]
	public partial class WidgetSelectionStateAudio : WidgetComponent
	{
		/// <summary>
		///     Gets or sets the <see cref="ISelectionStateProvider" /> to which to attach.
		///     Must not be <c>null</c>.
		/// </summary>
		[ PublicAPI ]
		public ISelectionStateProvider SelectionStateProvider
		{
			get => p_selectionStateProvider;
			set
			{
				if( value == null )
					throw new ArgumentNullException( nameof(value) );

				// If the new value is the same reference, nothing happens, which avoids a second
				// subscription to one provider.
				if( !ReferenceEquals( value, p_selectionStateProvider ) )
				{
					// Unsubscribing must come before the field changes, because UnregisterEvents
					// goes through SelectionStateProvider. The null check covers the first
					// assignment, made from the constructor.
					if( p_selectionStateProvider != null && IsActive )
						UnregisterEvents();

					p_selectionStateProvider = value;

					if( IsActive )
						RegisterEvents();
				}
			}
		}

		public WidgetSelectionStateAudio( [NotNull] ISelectionStateProvider selectionStateProvider )
		{
			if( selectionStateProvider == null )
				throw new ArgumentNullException( nameof(selectionStateProvider) );

			SelectionStateProvider = selectionStateProvider;
		}

		public void CopySettingsFrom( WidgetSelectionStateAudio other )
		{
			if( other == null )
				throw new ArgumentNullException( nameof(other) );

			// The base settings are copied first, then the sounds and group; the provider itself
			// stays as it was.
			base.CopySettingsFrom( other );
			SelectedSound = other.SelectedSound;
			DeselectedSound = other.DeselectedSound;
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

		private void OnSelected( object sender, EventArgs e )
		{
			if( SelectedSound != null )
				App.Audio.Play( SelectedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup, false );
		}

		private void OnDeselected( object sender, EventArgs e )
		{
			if( DeselectedSound != null )
				App.Audio.Play( DeselectedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup, false );
		}

		private void RegisterEvents()
		{
			// Each handler is wrapped with a callback that removes the wrapper from the matching
			// event. The wrapper is kept in a field so UnregisterEvents removes that same
			// instance.
			_onSelected = WeakEventHandler< EventArgs >.Create( OnSelected, e => SelectionStateProvider.Selected -= e );
			SelectionStateProvider.Selected += _onSelected;

			_onDeselected = WeakEventHandler< EventArgs >.Create( OnDeselected, e => SelectionStateProvider.Deselected -= e );
			SelectionStateProvider.Deselected += _onDeselected;
		}

		private void UnregisterEvents()
		{
			// The fields are cleared after removal, so each activation creates fresh wrappers.
			SelectionStateProvider.Selected -= _onSelected;
			_onSelected = null;

			SelectionStateProvider.Deselected -= _onDeselected;
			_onDeselected = null;
		}

		#endregion Private implementation
	}
}
