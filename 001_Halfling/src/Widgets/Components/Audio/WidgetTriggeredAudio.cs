/*
 * Plays a single sound each time an ITrigger raises Triggered. The trigger must be non-null. The
 * handler is hooked while the component is active and is moved to a new trigger if one is assigned
 * during that time. The audio group falls back from the component's own group to the root's
 * default and then to the global default.
 */
using System;
using Halfling.Audio;
using Halfling.Events;
using Halfling.Gui.Components.Dragging;
using Halfling.Gui.Components.Resizing;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Audio
{
	/// <summary>
	///     A <see cref="WidgetComponent" /> that triggers audio based on a custom <see cref="ITrigger" />.
	/// </summary>
	[ SerializeContent( Explicit = true ) ]
	[ PublicAPI ]
	public partial class WidgetTriggeredAudio : WidgetComponent
	{
		/// <summary>
		///     Gets or sets the <see cref="ITrigger" /> to which to attach.
		///     Must not be <c>null</c>.
		/// </summary>
		[ PublicAPI ]
		public ITrigger Trigger
		{
			get => p_trigger;
			set
			{
				if( value == null )
					throw new ArgumentNullException( nameof(value) );

				// Assigning the current trigger does nothing. Otherwise the old trigger is
				// unhooked before the field changes, because UnregisterOnTriggered reads Trigger.
				if( !ReferenceEquals( value, p_trigger ) )
				{
					if( p_trigger != null && IsActive )
						UnregisterOnTriggered();

					p_trigger = value;

					if( IsActive )
						RegisterOnTriggered();
				}
			}
		}

		public WidgetTriggeredAudio( [NotNull] ITrigger trigger )
		{
			if( trigger == null )
				throw new ArgumentNullException( nameof(trigger) );

			Trigger = trigger;
		}

		public void CopySettingsFrom( WidgetTriggeredAudio other )
		{
			if( other == null )
				throw new ArgumentNullException( nameof(other) );

			// After the base settings, only Sound is copied; the trigger is kept.
			base.CopySettingsFrom( other );
			Sound = other.Sound;
		}

		#region WidgetComponent overrides

		/// <inheritdoc />
		protected override void OnComponentActivated()
		{
			RegisterOnTriggered();
		}

		/// <inheritdoc />
		protected override void OnComponentDeactivated()
		{
			UnregisterOnTriggered();
		}

		#endregion WidgetComponent overrides

		#region Private implementation

		private void OnTriggered( object sender, EventArgs e )
		{
			if( Sound != null )
				App.Audio.Play( Sound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup, false );
		}

		private void RegisterOnTriggered()
		{
			// The wrapper gets a callback that removes it from Triggered, and it is stored so the
			// unregister step can remove the same instance.
			_onTriggered = WeakEventHandler< EventArgs >.Create( OnTriggered, e => Trigger.Triggered -= e );
			Trigger.Triggered += _onTriggered;
		}

		private void UnregisterOnTriggered()
		{
			Trigger.Triggered -= _onTriggered;
			_onTriggered = null;
		}

		#endregion Private implementation
	}
}
