using System;
using Halfling.Geometry;
using Halfling.Gui.Components.Input;
using Halfling.Gui.Components.Rects;
using Halfling.Input;

namespace Halfling.Gui.Components.Windows
{
	/// <summary>
	/// Lets the user drag a target widget around by pressing a mouse button over the widget this component is attached to
	/// (a window's title label, for instance), keeping the target inside an optional bounds rect.
	/// </summary>
	public class WidgetDragController : WidgetComponent
	{
		#region Fields

		private bool _dragging;
		private Vector2D _dragCursorStartLoc;
		private Vector2D _dragWidgetStartLoc;

		#endregion

		#region Events

		public event EventHandler<EventArgs> DragStarted;
		public event EventHandler<EventArgs> Dragged;
		public event EventHandler<EventArgs> DragEnded;

		#endregion

		#region Properties

		/// <summary>
		/// The widget that gets moved.
		/// </summary>
		public Widget DragTarget { get; set; }

		private IInputButton p_mouseButton;
		/// <summary>
		/// The button that drags while held down over the widget.
		/// </summary>
		public IInputButton MouseButton
		{
			get => p_mouseButton;
			set
			{
				if (value == null)
					throw new ArgumentNullException(nameof(value));

				if (IsActive)
					Widget?.UnregisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
				p_mouseButton = value;
				if (IsActive)
					Widget?.RegisterMouseButtonPressed(p_mouseButton, OnMouseButtonPressed);
			}
		}

		/// <summary>
		/// When set, the target is kept inside this provider's screen rect.
		/// </summary>
		public IRectProvider BoundsProvider { get; set; }

		/// <summary>
		/// Whether a drag is in progress.
		/// </summary>
		public bool IsDragging => _dragging;

		#endregion

		#region Ctors

		public WidgetDragController(Widget dragTarget)
		{
			DragTarget = dragTarget ?? throw new ArgumentNullException(nameof(dragTarget));
			p_mouseButton = Widget.GlobalDefaultInteractionButton;
		}

		#endregion

		#region Settings

		public void CopySettingsFrom(WidgetDragController other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
			MouseButton = other.MouseButton;
			BoundsProvider = other.BoundsProvider;
		}

		#endregion

		#region Input

		protected override void OnComponentActivated()
		{
			Widget.RegisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
		}

		protected override void OnComponentDeactivated()
		{
			Widget.UnregisterMouseButtonPressed(MouseButton, OnMouseButtonPressed);
			if (_dragging)
				EndDrag();
		}

		protected internal override bool OnMouseEntered()
		{
			return OnMouseStayed();
		}

		protected internal override bool OnMouseStayed()
		{
			return Widget.IsInputEnabled;
		}

		private void OnMouseButtonPressed(object sender, InputButtonEventArgs e)
		{
			if (!Widget.IsInputEnabled || _dragging)
				return;

			_dragging = true;
			_dragCursorStartLoc = Root.UIMouseLocation;
			_dragWidgetStartLoc = DragTarget.ScreenRect.Location;
			Widget.BeforeFrameInput += ContinueDrag;
			DragStarted?.Invoke(this, EventArgs.Empty);
		}

		private void ContinueDrag(object sender, EventArgs e)
		{
			if (!_dragging)
				return;

			if (!MouseButton.IsDown || !IsActive)
			{
				EndDrag();
				return;
			}

			var rect = DragTarget.ScreenRect;
			rect.Location = _dragWidgetStartLoc + (Root.UIMouseLocation - _dragCursorStartLoc);
			if (BoundsProvider != null)
			{
				var bounds = BoundsProvider.ScreenRect;
				rect.X = Math.Max(bounds.X, Math.Min(rect.X, bounds.X + bounds.Width - rect.Width));
				rect.Y = Math.Max(bounds.Y, Math.Min(rect.Y, bounds.Y + bounds.Height - rect.Height));
			}
			if (rect != DragTarget.ScreenRect)
			{
				DragTarget.ScreenRect = rect;
				Dragged?.Invoke(this, EventArgs.Empty);
			}
		}

		private void EndDrag()
		{
			_dragging = false;
			Widget.BeforeFrameInput -= ContinueDrag;
			DragEnded?.Invoke(this, EventArgs.Empty);
		}

		#endregion
	}
}
