/*
 * Keeps undo and redo history as two stacks of ReversibleAction delegates. Calling an action
 * performs it and returns its inverse. Null entries act as separators, so that a run of actions
 * between two nulls is undone or redone as one step. PushUndo records actions, PushUndoSeparator
 * closes a group, and PerformUndo and PerformRedo replay one group from one stack while pushing
 * the inverses onto the other. Two networked boolean flags mirror whether each stack has something
 * to offer, and CanUndo and CanRedo read those flags rather than the stacks.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using Halfling.Network.Rpc;
using Halfling.Serialization.Binary;

#endregion

namespace ZennoVik.Ships.Blueprints
{
    internal class BlueprintHistoryManager : ShipComponent
    {
        #region Constructors

        public BlueprintHistoryManager()
            : base(true) { }

        #endregion

        #region Variables

        /// <summary>
        /// Undo entries with null separators between groups; the top may or may not be a separator,
        /// which is why the Perform methods drop a leading null first.
        /// </summary>
        private readonly Stack<ReversibleAction> _undoStack = new Stack<ReversibleAction>();
        private readonly Stack<ReversibleAction> _redoStack = new Stack<ReversibleAction>();

        /// <summary>
        /// Updated only through RequestChange after every stack change, so these flags, not the
        /// stack counts, are what CanUndo reports.
        /// </summary>
        [RpcObject]
        [BinarySerial(ForceReflective = true)]
        private readonly RpcValue<bool> _hasUndo = new RpcValue<bool>(RpcAccessibility.ServerWritable, false);

        [BinarySerial(ForceReflective = true)]
        [RpcObject]
        private readonly RpcValue<bool> _hasRedo = new RpcValue<bool>(RpcAccessibility.ServerWritable, false);

        #endregion

        #region Properties

        public bool CanUndo
        {
            get { return _hasUndo; }
        }

        public bool CanRedo
        {
            get { return _hasRedo; }
        }

        #endregion

        #region Methods

        public void PerformUndo()
        {
            if (!CanUndo)
                throw new InvalidOperationException("Nothing to undo!");

            // Pop the last undo separator off the undo stack (if it's there)
            if (_undoStack.Peek() == null)
                _undoStack.Pop();

            // Closes off any earlier redo group first, so the inverses pushed below form their own
            // group; the helper adds nothing if the redo stack is empty or already ends in a
            // separator.
            PushRedoSeparator();

            while (_undoStack.Count > 0)
            {
                ReversibleAction actionToUndo = _undoStack.Pop();

                // Stop at the first undo separator
                if (actionToUndo == null)
                    break;

                // Running the undo action returns the action that reapplies it, which becomes the
                // redo entry.
                ReversibleAction redo = actionToUndo();
                _redoStack.Push(redo);
                _hasRedo.RequestChange(true);
            }

            PushRedoSeparator();

            // Example: undo stack a, b, null (null on top) yields redo entries inv(b), inv(a),
            // null, and CanUndo becomes false because the undo stack is now empty.
            _hasUndo.RequestChange(_undoStack.Count > 0);
        }

        public void PerformRedo()
        {
            if (!CanRedo)
                throw new InvalidOperationException("Nothing to redo!");

            // Pop the last redo separator off the redo stack (if it's there)
            if (_redoStack.Peek() == null)
                _redoStack.Pop();

            PushUndoSeparator();

            // Pop items off the redo stack until we reach a separator
            while (_redoStack.Count > 0)
            {
                ReversibleAction actionToRedo = _redoStack.Pop();

                // Stop at the first redo separator
                if (actionToRedo == null)
                    break;

                ReversibleAction undo = actionToRedo();
                _undoStack.Push(undo);
                _hasUndo.RequestChange(true);
            }

            PushUndoSeparator();

            _hasRedo.RequestChange(_redoStack.Count > 0);
        }

        /// <summary>
        /// Null is rejected because null means separator; recording a new action discards the whole
        /// redo history.
        /// </summary>
        public void PushUndo(ReversibleAction undo)
        {
            if (undo == null)
                throw new ArgumentNullException("undo");
            // Non-owners record nothing, leaving their stacks untouched.
            if (!IsOwned)
                return;

            _undoStack.Push(undo);
            _redoStack.Clear();

            _hasUndo.RequestChange(true);
            _hasRedo.RequestChange(false);
        }

        public void PushUndoSeparator()
        {
            if (!IsOwned)
                return;

            // Only adds a separator after a real action, so repeated calls or calls on an empty
            // stack never stack up empty groups.
            if (_undoStack.Count > 0 && _undoStack.Peek() != null)
            {
                _undoStack.Push(null);
                _hasUndo.RequestChange(true);
            }
        }

        /// <summary>
        /// Unlike the push methods, this is not gated by IsOwned.
        /// </summary>
        public void ClearAllHistory()
        {
            _undoStack.Clear();
            _redoStack.Clear();

            _hasUndo.RequestChange(false);
            _hasRedo.RequestChange(false);
        }

        private void PushRedoSeparator()
        {
            if (_redoStack.Count > 0 && _redoStack.Peek() != null)
            {
                _redoStack.Push(null);
                _hasRedo.RequestChange(true);
            }
        }

        #endregion
    }
}
