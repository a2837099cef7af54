/*
 * Keeps undo and redo histories as two stacks of reversible actions, with a null entry marking the
 * boundary between groups. Undo pops and invokes one group, pushing each returned action onto the
 * redo stack; redo does the reverse, and both then update the ship's blueprint validity.
 */
using System;
using System.Collections.Generic;
namespace ZennoVik.Ships.Blueprints
{
	internal class BlueprintHistoryManager : ShipComponent
	{
		public bool CanUndo
		{
			get
			{
				return _undoStack.Count > 0;
			}
		}

		public bool CanRedo
		{
			get
			{
				return _redoStack.Count > 0;
			}
		}

		public void PerformUndo()
		{
			if (!CanUndo)
				throw new InvalidOperationException("Nothing to undo!");

			// A separator on top is skipped so the loop below runs the latest group instead of
			// stopping at once.
			if (_undoStack.Peek() == null)
				_undoStack.Pop();

			PushRedoSeparator();

			while (_undoStack.Count > 0)
			{
				var action = _undoStack.Pop();
				if (action == null)
					break;

				var redoAction = action.Invoke();
				_redoStack.Push(redoAction);
			}

			PushRedoSeparator();
			Ship.UpdateBlueprintValidity();
		}

		public void PerformRedo()
		{
			if (!CanRedo)
				throw new InvalidOperationException("Nothing to redo!");

			if (_redoStack.Peek() == null)
				_redoStack.Pop();

			PushUndoSeparator();

			while (_redoStack.Count > 0)
			{
				var action = _redoStack.Pop();
				if (action == null)
					break;

				var undoAction = action.Invoke();
				_undoStack.Push(undoAction);
			}

			PushUndoSeparator();
			Ship.UpdateBlueprintValidity();
		}

		public void PushUndo(ReversibleAction undo)
		{
			if (undo == null)
				throw new ArgumentNullException("undo");

			_undoStack.Push(undo);
			// A new action makes the redo history stale.
			_redoStack.Clear();
		}

		public void PushUndoSeparator()
		{
			// No separator goes onto an empty stack or onto another separator, so empty groups
			// never form.
			if (_undoStack.Count > 0 && _undoStack.Peek() != null)
				_undoStack.Push(null);
		}

		public void ClearAllHistory()
		{
			_undoStack.Clear();
			_redoStack.Clear();
		}

		private void PushRedoSeparator()
		{
			if (_redoStack.Count > 0 && _redoStack.Peek() != null)
				_redoStack.Push(null);
		}

		private readonly Stack<ReversibleAction> _undoStack = new Stack<ReversibleAction>();
		private readonly Stack<ReversibleAction> _redoStack = new Stack<ReversibleAction>();
	}
}
