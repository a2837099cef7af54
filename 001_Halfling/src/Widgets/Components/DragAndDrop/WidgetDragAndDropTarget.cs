using System;
using JetBrains.Annotations;
using Halfling.Events;
using Halfling.Serialization;

namespace Halfling.Gui.Components.DragAndDrop
{
	/// <summary>
	///     A <see cref="WidgetComponent" /> that adds drag-and-drop target functionality to a <see cref="Widget" />.
	/// </summary>
	[ SerializeContent( Explicit = true ) ]
	[ PublicAPI ]
	public partial class WidgetDragAndDropTarget : WidgetComponent
	{
		/// <summary>
		///     Raised when, and if, the drag-and-drop source has dropped on the target.
		/// </summary>
		public event EventHandler< DragAndDropEventArgs > ReceivedDrop;

		/// <summary>
		///     Raised when, and if, the drag-and-drop state has changed.
		/// </summary>
		public event EventHandler< ValueChangedEventArgs< DragAndDropState > > DragAndDropStateChanged;

		/// <summary>
		///     Gets the current drag-and-drop behaviour state of the hot target.
		/// </summary>
		[ PublicAPI ]
		public DragAndDropState DragAndDropState
		{
			get => p_dndState;
			private set
			{
				if( value != p_dndState )
				{
					DragAndDropState oldState = p_dndState;
					p_dndState = value;
					DragAndDropStateChanged?.Invoke( this, new ValueChangedEventArgs< DragAndDropState >( oldState, value ) );
				}
			}
		}

		/// <summary>
		///     Initializes the drag-and-drop target.
		/// </summary>
		/// <param name="dropCondition">The conditions for drag-and-drop receiving.</param>
		public WidgetDragAndDropTarget( [CanBeNull] DragAndDropCondition dropCondition = null )
		{
			p_dndState = DragAndDropState.None;
			DropCondition = dropCondition;
		}

		public void CopySettingsFrom( WidgetDragAndDropTarget other )
		{
			if( other == null )
				throw new ArgumentNullException( nameof(other) );

			base.CopySettingsFrom( other );

			DropCondition = other.DropCondition;
			DropSound = other.DropSound;
			AudioGroup = other.AudioGroup;
		}

		/// <summary>
		///     Test whether or not the provided drag-and-drop source would meet the conditions to drop on this target.
		/// </summary>
		/// <param name="source">The widget being dragged (as the source).</param>
		/// <param name="data">The drag-and-drop data.</param>
		public bool CanReceiveDropFrom( [NotNull] Widget source, object data )
		{
			if( source == null )
				throw new ArgumentNullException( nameof(source) );

			return IsActive && Widget.IsInputActive && ( DropCondition?.Invoke( source, data ) ?? true );
		}

		public void ReceiveDrop( [NotNull] Widget source, object data )
		{
			if( source == null )
				throw new ArgumentNullException( nameof(source) );

			ReceivedDrop?.Invoke( this, new DragAndDropEventArgs( source, Widget, data ) );

			if( DropSound != null )
				App.Audio.Play( DropSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup, false );
		}

		#region WidgetComponent implementation

		/// <inheritdoc />
		protected override void OnComponentActivated()
		{
			Root.DragAndDropStarted += OnDragAndDropInProgress;
			Root.DragAndDropMoved += OnDragAndDropInProgress;
			Root.DragAndDropEnded += OnDragAndDropEnded;

			Widget.InputDeactivated += OnInputDeactivated;
		}

		/// <inheritdoc />
		protected override void OnComponentDeactivated()
		{
			Root.DragAndDropStarted -= OnDragAndDropInProgress;
			Root.DragAndDropMoved -= OnDragAndDropInProgress;
			Root.DragAndDropEnded -= OnDragAndDropEnded;

			Widget.InputDeactivated -= OnInputDeactivated;

			DragAndDropState = DragAndDropState.None;
		}

		#endregion WidgetComponent implementation

		#region Private methods

		private void OnDragAndDropInProgress( object sender, [NotNull] DragAndDropEventArgs e )
		{
			if( Widget.IsInputActive && CanReceiveDropFrom( e.SourceWidget, e.Data ) )
			{
				DragAndDropState = e.TargetWidget == Widget ? DragAndDropState.DroppableOnActive : DragAndDropState.Active;
			}
		}

		private void OnDragAndDropEnded( object sender, [NotNull] DragAndDropEventArgs e )
		{
			if( Widget.IsInputActive && CanReceiveDropFrom( e.SourceWidget, e.Data ) )
			{
				DragAndDropState = DragAndDropState.None;
			}
		}

		private void OnInputDeactivated( object sender, EventArgs e )
		{
			DragAndDropState = DragAndDropState.None;
		}

		#endregion Private methods
	}
}
