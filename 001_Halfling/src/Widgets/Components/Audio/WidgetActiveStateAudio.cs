/*
 * Plays a sound when the widget this component is attached to raises Activated or Deactivated. The
 * handlers are hooked on attach and unhooked on detach, not on component activation, so each
 * handler checks SelfActive itself before playing. The audio group falls back from the component's
 * own group to the root's default and then to the global default.
 */
using System;
using Halfling.Audio;
using Halfling.Gui.Components.Dragging;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Resizing;
using Halfling.Serialization;

namespace Halfling.Gui.Components.Audio
{
	/// <summary>
	///     A <see cref="WidgetComponent" /> that triggers audio based on the active state of the container.
	/// </summary>
	[ PublicAPI ]
	public partial class WidgetActiveStateAudio : WidgetComponent
	{
		public void CopySettingsFrom( WidgetActiveStateAudio other )
		{
			if( other == null )
				throw new ArgumentNullException( nameof(other) );

			// A null other throws before anything changes; otherwise the base settings are copied
			// first, then both sounds and the group.
			base.CopySettingsFrom( other );

			ActivatedSound = other.ActivatedSound;
			DeactivatedSound = other.DeactivatedSound;
			AudioGroup = other.AudioGroup;
		}

		#region WidgetComponent overrides

		/// <inheritdoc />
		protected override void OnComponentAttached( Widget widget )
		{
			widget.Activated += OnWidgetActivated;
			widget.Deactivated += OnWidgetDeactivated;
		}

		/// <inheritdoc />
		protected override void OnComponentDetached( Widget widget )
		{
			widget.Activated -= OnWidgetActivated;
			widget.Deactivated -= OnWidgetDeactivated;
		}

		#endregion WidgetComponent overrides

		#region Private implementation

		private void OnWidgetActivated( object sender, EventArgs e )
		{
			if( SelfActive && ActivatedSound != null )
				App.Audio.Play( ActivatedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup, false );
		}

		private void OnWidgetDeactivated( object sender, EventArgs e )
		{
			if( SelfActive && DeactivatedSound != null )
				App.Audio.Play( DeactivatedSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup, false );
		}

		#endregion Private implementation
	}
}
