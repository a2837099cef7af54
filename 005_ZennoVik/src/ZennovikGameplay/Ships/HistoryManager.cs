using System;
using System.Collections.Generic;
using Halfling.Geometry;
using Halfling.Network.Rpc;
using Halfling.Serialization.Binary;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Ships
{
	/// <summary>
	/// Manages undo/redo activity.
	/// </summary>
	class HistoryManager : ShipComponent
	{
		/// <summary>
		/// True if an undo operation is legal, false otherwise.
		/// </summary>
		public bool CanUndo { get { return _hasUndo && !_hasDestroyed; } }

		/// <summary>
		/// True if a redo operation is legal, false otherwise.
		/// </summary>
		public bool CanRedo { get { return _hasRedo && !_hasDestroyed; } }

		/// <summary>
		/// True if parts or doors have been destroyed on the associated ship, false otherwise.
		/// </summary>
		public bool HasDestroyedParts { get { return _hasDestroyed; } }

		private readonly Stack<ReversibleAction> _undoStack = new Stack<ReversibleAction>();
		private readonly Stack<ReversibleAction> _redoStack = new Stack<ReversibleAction>();

		private readonly List<DestroyedPartInfo> _destroyedParts = new List<DestroyedPartInfo>();
		private readonly List<DoorLocation> _destroyedDoors = new List<DoorLocation>();

		private struct DestroyedPartInfo
		{
			public readonly PartRules Rules;
			public readonly IntVector2D Location;
			public readonly int Rotation;

			public DestroyedPartInfo(PartRules rules, IntVector2D location, int rotation)
			{
				Rules = rules;
				Location = location;
				Rotation = rotation;
			}
		}

		[RpcInvoker("RequestUndoRpc")]
		private RpcActionInvoker _requestUndoRpc;

		[RpcInvoker("RequestRedoRpc")]
		private RpcActionInvoker _requestRedoRpc;

		[RpcInvoker("RequestRestoreDestroyedRpc")]
		private RpcActionInvoker _requestRestoreDestroyedRpc;

		[RpcInvoker("RequestClearAllHistoryRpc")]
		private RpcActionInvoker _requestClearAllHistoryRpc;

		// When true, indicates there is undo information
		[RpcObject] [BinarySerial(ForceReflective = true)]
		private readonly RpcValue<bool> _hasUndo = new RpcValue<bool>(RpcAccessibility.OwnerReadWrite, false);

		// When true, indicates there is redo information
		[RpcObject] [BinarySerial(ForceReflective = true)]
		private readonly RpcValue<bool> _hasRedo = new RpcValue<bool>(RpcAccessibility.OwnerReadWrite, false);

		// When true, there are parts that have been destroyed
		[RpcObject] [BinarySerial(ForceReflective = true)]
		private readonly RpcValue<bool> _hasDestroyed = new RpcValue<bool>(RpcAccessibility.OwnerReadWrite, false);

		[RpcInvoker("UpdateValidityRpc")]
		private RpcActionInvoker _updateValidityRpc;

		/// <summary>
		/// Constructor.
		/// </summary>
		public HistoryManager() : base(true)
		{
		}

		/// <summary>
		/// Requests that the most recent action be undone.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Thrown if a call would be illegal because there is nothing to undo.</exception>
		public void RequestUndo()
		{
			if (!CanUndo) throw new InvalidOperationException("Nothing to undo!");
			if (HasDestroyedParts) throw new InvalidOperationException("Undo/redo history cannot be modified while there are destroyed parts.");
			_requestUndoRpc.Invoke(RpcReceivers.Owner);
		}

		/// <summary>
		/// Requests that the most recently undone action be redone.
		/// </summary>
		/// <exception cref="System.InvalidOperationException">Thrown if a call would be illegal because there is nothing to redo.</exception>
		public void RequestRedo()
		{
			if (!CanRedo) throw new InvalidOperationException("Nothing to redo!");
			if (HasDestroyedParts) throw new InvalidOperationException("Undo/redo history cannot be modified while there are destroyed parts.");
			_requestRedoRpc.Invoke(RpcReceivers.Owner);
		}

		/// <summary>
		/// Pushes an action onto the undo stack.
		/// </summary>
		/// <param name="undo">The undo action, which will clear the redo stack.</param>
		/// <exception cref="System.ArgumentNullException">Thrown if undo is null.</exception>
		/// <exception cref="System.InvalidOperationException">Thrown if undo/redo is illegal because there are destroyed parts on the ship.</exception>
		public void PushUndo(ReversibleAction undo)
		{
			if (undo == null) throw new ArgumentNullException("undo");
			if (HasDestroyedParts) throw new InvalidOperationException("Undo/redo history cannot be modified while there are destroyed parts.");
			if (!IsOwned) return;
			
			_undoStack.Push(undo);
			_redoStack.Clear();
			_hasUndo.RequestChange(true);
			_hasRedo.RequestChange(false);
		}

		/// <summary>
		/// Pushes the special sentinel onto the undo stack; this object encodes the idea that end-of-undo has been reached.
		/// </summary>
		public void PushUndoSeparator()
		{
			if (!IsOwned) return;

			// Only push the sentinel if we've pushed anything onto the undo stack
			if (_undoStack.Count > 0 && _undoStack.Peek() != null)
			{
				_undoStack.Push(null);
				_hasUndo.RequestChange(true);
			}
		}

		/// <summary>
		/// Records the destruction of a part on the associated ship.
		/// </summary>
		/// <param name="rules">The rules.</param>
		/// <param name="location">The location.</param>
		/// <param name="rotation">The rotation index.</param>
		public void RecordDestroyedPart(PartRules rules, IntVector2D location, int rotation)
		{
			if (rules == null) throw new ArgumentNullException("rules");
			if (!IsOwned) return;
			
			_destroyedParts.Add(new DestroyedPartInfo(rules, location, rotation));
			_hasDestroyed.RequestChange(true);
		}

		/// <summary>
		/// Records the destruction of a door on the associated ship.
		/// </summary>
		/// <param name="doorLoc">The location.</param>
		public void RecordDestroyedDoor(DoorLocation doorLoc)
		{
			if (!IsOwned) return;

			_destroyedDoors.Add(doorLoc);
			_hasDestroyed.RequestChange(true);
		}

		/// <summary>
		/// Requests that all destroyed parts be restored to their previous locations on the sip and the undo/redo history cleared to indicate as much.
		/// </summary>
		public void RequestRestoreDestroyed()
		{
			_requestRestoreDestroyedRpc.Invoke(RpcReceivers.Owner);
		}

		/// <summary>
		/// Clears undo/redo history without restoring destroyed parts and doors.
		/// </summary>
		public void RequestClearAllHistory()
		{
			_requestClearAllHistoryRpc.Invoke(RpcReceivers.Owner);
		}

		/// <summary>
		/// Performs a redo separator push, If legal.
		/// </summary>
		private void PushRedoSeparator()
		{
			if (_redoStack.Count > 0 && _redoStack.Peek() != null)
			{
				// Only push the sentinel if we've pushed anything onto the redo stack
				_redoStack.Push(null);
				_hasRedo.RequestChange(true);
			}
		}

		[Rpc]
		private void RequestUndoRpc()
		{
			if (!CanUndo || HasDestroyedParts) return;
			
			// Remove last separator if it's there
			if (_undoStack.Peek() == null) _undoStack.Pop();

			PushRedoSeparator();
			while (_undoStack.Count > 0)
			{
				ReversibleAction undoAction = _undoStack.Pop();
				if (undoAction == null) break; // separator reached
				ReversibleAction redoAction = undoAction.Invoke();
				_redoStack.Push(redoAction);
				_hasRedo.RequestChange(true);
			}
			PushRedoSeparator();

			_hasUndo.RequestChange(_undoStack.Count > 0);
			_updateValidityRpc.Invoke();
		}

		[Rpc]
		private void RequestRedoRpc()
		{
			if (!CanRedo || HasDestroyedParts) return;

			// Remove last separator if it's there
			if (_redoStack.Peek() == null) _redoStack.Pop();

			PushUndoSeparator();
			while (_redoStack.Count > 0)
			{
				ReversibleAction redoAction = _redoStack.Pop();
				if (redoAction == null) break; // separator reached
				ReversibleAction undoAction = redoAction.Invoke();
				_undoStack.Push(undoAction);
				_hasUndo.RequestChange(true);
			}
			PushUndoSeparator();

			_hasRedo.RequestChange(_redoStack.Count > 0);
			_updateValidityRpc.Invoke();
		}

		[Rpc]
		private void RequestRestoreDestroyedRpc()
		{
			foreach (DestroyedPartInfo info in _destroyedParts)
			{
				Ship.Parts.CreatePart(info.Rules, info.Location, info.Rotation, false, true, false);
			}

			foreach (DoorLocation loc in _destroyedDoors)
			{
				if (Ship.Doors.CanAddDoorAt(loc)) Ship.Doors.AddDoor(loc, false, true, false);
			}

			_destroyedParts.Clear();
			_destroyedDoors.Clear();
			_undoStack.Clear();
			_redoStack.Clear();
			_hasUndo.RequestChange(false);
			_hasRedo.RequestChange(false);
			_hasDestroyed.RequestChange(false); // set false after undoing
			_updateValidityRpc.Invoke();
		}

		[Rpc]
		private void RequestClearAllHistoryRpc()
		{
			_undoStack.Clear();
			_redoStack.Clear();
			_destroyedParts.Clear();
			_destroyedDoors.Clear();
			_hasUndo.RequestChange(false);
			_hasRedo.RequestChange(false);
			_hasDestroyed.RequestChange(false);
		}

		[Rpc(Accessibility = RpcAccessibility.OwnerReadWrite)]
		private void UpdateValidityRpc()
		{
			Ship.Parts.UpdateValidity();
		}
	}
}
