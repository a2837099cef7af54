using System;
using JetBrains.Annotations;
using Halfling.Events;
using Halfling.Geometry;
using Halfling.Gui.Components.Input;
using Halfling.Input;
using Halfling.Serialization;

namespace Halfling.Gui.Components.DragAndDrop
{
	/// <summary>
	///     A <see cref="WidgetComponent" /> that adds drag-and-drop source functionality to a <see cref="Widget" />.
	/// </summary>
	[ SerializeContent( Explicit = true ) ]
	[ PublicAPI ]
	public partial class WidgetDragAndDropSource : WidgetComponent
	{
		/// <summary>
		///     Raised when, and if, a drag-and-drop process has started.
		/// </summary>
		public event EventHandler< DragAndDropEventArgs > DragAndDropStarted;

		/// <summary>
		///     Raised when, and if, a drag-and-drop process has moved.
		/// </summary>
		public event EventHandler< DragAndDropEventArgs > DragAndDropMoved;

		/// <summary>
		///     Raised when, and if, a drag-and-drop process has completed.
		/// </summary>
		public event EventHandler< DragAndDropEventArgs > DragAndDropCompleted;

		/// <summary>
		///     Raised when, and if, a drag-and-drop process has been canceled.
		/// </summary>
		public event EventHandler< DragAndDropEventArgs > DragAndDropCanceled;

		/// <summary>
		///     Raised when, and if, a drag-and-drop process has ended (regardless of whether or not it succeeded).
		/// </summary>
		public event EventHandler< DragAndDropEventArgs > DragAndDropEnded;

		/// <summary>
		///     Raised when, and if, the drag-and-drop state has changed.
		/// </summary>
		public event EventHandler< ValueChangedEventArgs< DragAndDropState > > DragAndDropStateChanged;

		/// <summary>
		///     Gets the current drag-and-drop behaviour state of the source.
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
		///     The mouse button that must be pressed to begin the drag process.
		///     Must not be <c>null</c>.
		/// </summary>
		[ Serialize( Optional = true ) ]
		[ PublicAPI ]
		public IInputButton MouseButton
		{
			get => p_mouseButton;
			set
			{
				if( value == null )
					throw new ArgumentNullException( nameof(value) );

				if( IsActive )
					Widget.UnregisterMouseButtonPressed( p_mouseButton, OnMouseButtonPressed );

				p_mouseButton = value;

				if( IsActive )
					Widget.RegisterMouseButtonPressed( p_mouseButton, OnMouseButtonPressed );
			}
		}

		public void CopySettingsFrom( WidgetDragAndDropSource other )
		{
			if( other == null )
				throw new ArgumentNullException( nameof(other) );

			base.CopySettingsFrom( other );

			MouseButton = other.MouseButton;
			Data = other.Data;
			ColorScaleWhileDragging = other.ColorScaleWhileDragging;
			DropSound = other.DropSound;
			AudioGroup = other.AudioGroup;
		}

		#region WidgetComponent implementation

		/// <inheritdoc />
		protected override void OnComponentActivated()
		{
			Widget.RegisterMouseButtonPressed( MouseButton, OnMouseButtonPressed );

			Widget.InputDeactivated += OnWidgetInputDeactivated;
		}

		/// <inheritdoc />
		protected override void OnComponentDeactivated()
		{
			EndDrag();
			Widget.UnregisterMouseButtonPressed( MouseButton, OnMouseButtonPressed );

			Widget.InputDeactivated -= OnWidgetInputDeactivated;
		}

		#endregion WidgetComponent implementation

		#region Internal methods

		private void OnWidgetInputDeactivated( [NotNull] object sender, [NotNull] EventArgs e )
		{
			EndDrag();
		}

		private void OnMouseButtonPressed( object sender, InputButtonEventArgs inputButtonEventArgs )
		{
			if( Widget.IsInputActive )
				StartPreDrag();
		}

		/// <summary>
		///     Begins the pre-dragging process, and begins tracking the mouse.
		/// </summary>
		private void StartPreDrag()
		{
			// If already in pre-drag or dragging mode, do nothing
			if( _isPreDragging || IsDragging )
				return;

			// Register to process input during the input stage
			Widget.BeforeFrameInput += ContinueDrag;

			// Note current mouse position
			_dragCursorStartLoc = Root.UIMouseLocation;
			_isPreDragging = true;
		}

		/// <summary>
		///     Continues the drag-and-drop process by checking the mouse and pre-drag or drag state.
		/// </summary>
		private void ContinueDrag( object sender, EventArgs eventArgs )
		{
			// If the mouse button was released, or we are undocked while dragging or pre-dragging, stop the drag
			if( MouseButton.IsDown && IsActive )
			{
				if( _isPreDragging )
				{
					// Until the cursor moves beyond the drag threshold distance, we're still in a "predrag" mode
					float dragDistance = ( Root.UIMouseLocation - _dragCursorStartLoc ).Magnitude;
					if( dragDistance >= DragThreshold )
					{
						// Start the drag
						_isPreDragging = false;
						IsDragging = true;

						Widget target = GetTarget()?.Widget;
						DragAndDropState = target != null ? DragAndDropState.DroppableOnActive : DragAndDropState.Active;

						DragAndDropStarted?.Invoke( this, new DragAndDropEventArgs( Widget, target, Data ) );
						Root.OnDragAndDropStarted( Widget, target, Data );

						// Tint the widget while it is being dragged
						_originalColorScale = Widget.RenderSettings.ColorScale;
						Widget.RenderSettings.ColorScale *= ColorScaleWhileDragging;

						if( DragWidget != null )
						{
							Root.AddDropTarget( DragWidget );

							Rect rect = Root.RectProvider.ScreenRect;
							var anchor = new Vector2D( Mathx.InverseLerp( rect.Left, rect.Right, Root.UIMouseLocation.X ),
							                           Mathx.InverseLerp( rect.Top, rect.Bottom, Root.UIMouseLocation.Y ) );
							DragWidget.AnchorRect = new Rect( anchor, Vector2D.Zero );
						}
					}
				}
				else if( IsDragging )
				{
					Widget target = GetTarget()?.Widget;
					DragAndDropState = target != null ? DragAndDropState.DroppableOnActive : DragAndDropState.Active;

					// While in a drag, check for mouse movement and fire off the appropriate event
					if( !Root.UIMouseLocation.Equals( _dragCursorPrevLoc ) )
					{
						DragAndDropMoved?.Invoke( this, new DragAndDropEventArgs( Widget, target, Data ) );
						Root.OnDragAndDropMoved( Widget, target, Data );
					}

					// Update drag widget position
					if( DragWidget != null )
					{
						Rect rect = Root.RectProvider.ScreenRect;
						var anchor = new Vector2D( Mathx.InverseLerp( rect.Left, rect.Right, Root.UIMouseLocation.X ),
						                           Mathx.InverseLerp( rect.Top, rect.Bottom, Root.UIMouseLocation.Y ) );
						DragWidget.AnchorRect = new Rect( anchor, Vector2D.Zero );
					}
				}

				_dragCursorPrevLoc = Root.UIMouseLocation;
			}
			else
			{
				EndDrag();
			}
		}

		/// <summary>
		///     Ends the drag-and-drop process if one is under way; if one isn't in progress, this method will do nothing.
		/// </summary>
		private void EndDrag()
		{
			if( _isPreDragging )
			{
				Widget.BeforeFrameInput -= ContinueDrag;
				_isPreDragging = false;
			}
			else if( IsDragging )
			{
				Widget.BeforeFrameInput -= ContinueDrag;
				IsDragging = false;
				if( DragWidget != null )
					Root.RemoveDropTarget( DragWidget );

				DragAndDropState = DragAndDropState.None;

				WidgetDragAndDropTarget target = GetTarget();
				if( target != null )
				{
					target.ReceiveDrop( Widget, Data );
					DragAndDropCompleted?.Invoke( this, new DragAndDropEventArgs( Widget, target.Widget, Data ) );
					Root.OnDragAndDropCompleted( Widget, target.Widget, Data );
				}
				else
				{
					DragAndDropCanceled?.Invoke( this, new DragAndDropEventArgs( Widget, null, Data ) );
					Root.OnDragAndDropCanceled( Widget, Data );
				}

				DragAndDropEnded?.Invoke( this, new DragAndDropEventArgs( Widget, target?.Widget, Data ) );
				Root.OnDragAndDropEnded( Widget, target?.Widget, Data );

				Widget.RenderSettings.ColorScale = _originalColorScale;

				if( DropSound != null )
					App.Audio.Play( DropSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup, false );
			}
		}

		[ CanBeNull ]
		private WidgetDragAndDropTarget GetTarget()
		{
			foreach( Widget widget in Root.GetWidgetsUnderPoint( Root.UIMouseLocation, true, true, null ) )
			{
				foreach( WidgetDragAndDropTarget target in widget.Components.GetAll< WidgetDragAndDropTarget >() )
				{
					if( target.CanReceiveDropFrom( Widget, Data ) )
						return target;
				}
			}

			return null;
		}

		#endregion Internal methods
	}
}
