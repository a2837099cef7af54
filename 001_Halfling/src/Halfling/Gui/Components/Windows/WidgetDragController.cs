using System;
using System.Linq;
using Halfling.Geometry;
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

		/// <summary>
		/// The mouse buttons that start a drag.
		/// </summary>
		public MouseButton[] MouseButtons { get; set; } = { MouseButton.Left };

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
		}

		#endregion

		#region Settings

		public void CopySettingsFrom(WidgetDragController other)
		{
			if (other == null)
				throw new ArgumentNullException(nameof(other));

			base.CopySettingsFrom(other);
			MouseButtons = (MouseButton[])other.MouseButtons.Clone();
			BoundsProvider = other.BoundsProvider;
		}

		#endregion

		#region Input

		protected internal override bool OnMouseEntered()
		{
			return OnMouseStayed();
		}

		protected internal override bool OnMouseStayed()
		{
			return Widget.IsInputEnabled;
		}

		protected internal override void OnMouseButtonPressed(MouseButton button)
		{
			if (!Widget.IsInputEnabled || _dragging || !MouseButtons.Contains(button))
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

			if (!MouseButtons.Any(b => App.Mouse.ButtonIsDown(b)))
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
