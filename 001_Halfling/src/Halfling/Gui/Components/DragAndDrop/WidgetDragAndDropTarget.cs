/*
 * Marks a widget as a place where drag-and-drop data can land, and tracks its state during drags
 * started anywhere under the same root. While active it listens to the root's drag started, moved
 * and ended events. WidgetDragAndDropSource calls CanReceiveDropFrom while searching for a target,
 * and ReceiveDrop when the drag ends over this widget. Deactivation, or the widget losing input,
 * resets the state to None.
 */
using System;

using Halfling.Serialization;

using Halfling.Events;

namespace Halfling.Gui.Components.DragAndDrop
{
	[ReflectiveSerialization(Explicit = true)]
	public partial class WidgetDragAndDropTarget : WidgetComponent
	{
		public event EventHandler<DragAndDropEventArgs> ReceivedDrop;

		public event EventHandler<ValueChangedEventArgs<DragAndDropState>> DragAndDropStateChanged;

		public DragAndDropState DragAndDropState
		{
			get
			{
				return p_dndState;
			}
			private set
			{
				if (value != p_dndState)
				{
					var oldValue = p_dndState;
					p_dndState = value;
					DragAndDropStateChanged?.Invoke(this, new ValueChangedEventArgs<DragAndDropState>(oldValue, value));
				}
			}
		}

		public WidgetDragAndDropTarget(DragAndDropCondition dropCondition = null)
		{
			p_dndState = DragAndDropState.None;
			DropCondition = dropCondition;
		}

		public void CopySettingsFrom(WidgetDragAndDropTarget other)
		{
			if (other == null)
			{
				throw new ArgumentNullException("other");
			}
			base.CopySettingsFrom(other);
			DropCondition = other.DropCondition;
			DropSound = other.DropSound;
			AudioGroup = other.AudioGroup;
		}

		public bool CanReceiveDropFrom(Widget source, object data)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			// Rejects everything while the component is inactive or the widget's input is
			// inactive. With no DropCondition, any source and data are accepted.
			if (!IsActive || !Widget.IsInputActive)
			{
				return false;
			}
			return DropCondition?.Invoke(source, data) ?? true;
		}

		public void ReceiveDrop(Widget source, object data)
		{
			if (source == null)
			{
				throw new ArgumentNullException("source");
			}
			// Raises ReceivedDrop before the sound, with this widget as the target.
			ReceivedDrop?.Invoke(this, new DragAndDropEventArgs(source, Widget, data));
			if (DropSound != null)
			{
				App.Audio.Play(DropSound, AudioGroup ?? Root.DefaultAudioGroup ?? GuiRoot.GlobalDefaultAudioGroup);
			}
		}

		protected override void OnComponentActivated()
		{
			Root.DragAndDropStarted += OnDragAndDropInProgress;
			Root.DragAndDropMoved += OnDragAndDropInProgress;
			Root.DragAndDropEnded += OnDragAndDropEnded;
			Widget.InputDeactivated += OnInputDeactivated;
		}

		protected override void OnComponentDeactivated()
		{
			Root.DragAndDropStarted -= OnDragAndDropInProgress;
			Root.DragAndDropMoved -= OnDragAndDropInProgress;
			Root.DragAndDropEnded -= OnDragAndDropEnded;
			Widget.InputDeactivated -= OnInputDeactivated;
			DragAndDropState = DragAndDropState.None;
		}

		private void OnDragAndDropInProgress(object sender, DragAndDropEventArgs e)
		{
			// Only targets that would accept this drag change state; widgets that would refuse it
			// keep their current state.
			if (Widget.IsInputActive && CanReceiveDropFrom(e.SourceWidget, e.Data))
			{
				// Comparing as object makes reference identity decide. The widget the source
				// actually chose gets DropValid, and every other accepting target gets
				// DropInvalid.
				DragAndDropState = (object)e.TargetWidget == (object)Widget ? DragAndDropState.DropValid : DragAndDropState.DropInvalid;
			}
		}

		private void OnDragAndDropEnded(object sender, DragAndDropEventArgs e)
		{
			// Uses the same acceptance test as during the drag, so only widgets that could have
			// changed state are reset.
			if (Widget.IsInputActive && CanReceiveDropFrom(e.SourceWidget, e.Data))
			{
				DragAndDropState = DragAndDropState.None;
			}
		}

		private void OnInputDeactivated(object sender, EventArgs e)
		{
			DragAndDropState = DragAndDropState.None;
		}
	}
}
