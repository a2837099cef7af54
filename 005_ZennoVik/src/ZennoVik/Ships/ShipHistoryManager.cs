using System.Collections.Generic;
using System.Linq;

namespace ZennoVik.Ships
{
	/// <summary>
	/// Sister class of <see cref="ShipUpdateInfo" />, responsible for maintaining and managing undo and redo histories.
	/// </summary>
	internal class ShipHistoryManager
	{
		/// <summary>
		/// The maximum number of frames of undo to keep.
		/// </summary>
		private const int MAX_UNDO_HISTORY = 100; // Limits memory consumption due to undo histories.

		private readonly List<ShipUpdateInfo> _undoHistory;
		private readonly List<ShipUpdateInfo> _redoHistory;

		/// <summary>
		/// Gets whether there are any frames available to undo.
		/// </summary>
		public bool HasUndo
		{
			get { return _undoHistory.Count > 0; }
		}

		/// <summary>
		/// Gets whether there are any frames available to redo.
		/// </summary>
		public bool HasRedo
		{
			get { return _redoHistory.Count > 0; }
		}

		/// <summary>
		/// Gets the latest undo
		/// </summary>
		public ShipUpdateInfo LatestUndo
		{
			get { return _undoHistory.Last(); }
		}

		/// <summary>
		/// Gets the latest redo.
		/// </summary>
		public ShipUpdateInfo LatestRedo
		{
			get { return _redoHistory.Last(); }
		}

		public ShipHistoryManager()
		{
			_undoHistory = new List<ShipUpdateInfo>();
			_redoHistory = new List<ShipUpdateInfo>();
		}

		public void Clear()
		{
			ClearUndo();
			ClearRedo();
		}

		public void ClearUndo()
		{
			for (int i = 0; i < _undoHistory.Count; i++)
			{
				_undoHistory[i].Release();
			}
			_undoHistory.Clear();
		}

		public void ClearRedo()
		{
			for (int i = 0; i < _redoHistory.Count; i++)
			{
				_redoHistory[i].Release();
			}
			_redoHistory.Clear();
		}

		/// <summary>
		/// Registers an update with the history manager.
		/// </summary>
		/// <param name="sui">The update.</param>
		public void RegisterUpdate(ShipUpdateInfo sui)
		{
			if (sui == null)
			{
				throw new System.ArgumentNullException("sui");
			}

			// Don't register unnecessary updates.
			if (!sui.HasModifications)
			{
				return;
			}

			// Create an update for the change we just made.
			var otherSui = sui.Reverse();
			if (otherSui.HasModifications)
			{
				ClearRedo();
				TrimOldUndo(1);
				_undoHistory.Add(otherSui);
			}
			else
			{
				otherSui.Release(); // return that history object back to the cache.
			}
		}

		/// <summary>
		/// Performs an undo.
		/// </summary>
		public void PerformUndo()
		{
			if (!HasUndo)
			{
				throw new System.InvalidOperationException("Nothing to undo!");
			}
			using (ShipUpdateInfo sui = Pop(_undoHistory))
			{
				_redoHistory.Add(sui.Reverse());
				sui.Apply(false, false);
			}
		}

		/// <summary>
		/// Performs a redo.
		/// </summary>
		public void PerformRedo()
		{
			if (!HasRedo)
			{
				throw new System.InvalidOperationException("Nothing to redo!");
			}
			using (ShipUpdateInfo sui = Pop(_redoHistory))
			{
				_undoHistory.Add(sui.Reverse());
				sui.Apply(false, false);
			}
		}

		private static ShipUpdateInfo Pop(List<ShipUpdateInfo> history)
		{
			ShipUpdateInfo result = history[history.Count - 1];
			history.RemoveAt(history.Count - 1);
			return result;
		}

		/// <summary>
		/// Removes the oldest undo frames until we're at or below <see cref="MAX_UNDO_HISTORY" />.
		/// </summary>
		private void TrimOldUndo(int toBeAdded)
		{
			while (_undoHistory.Count > 0 && _undoHistory.Count + toBeAdded > MAX_UNDO_HISTORY)
			{
				_undoHistory[0].Release();
				_undoHistory.RemoveAt(0);
			}
		}
	}
}
