/*
 * Keeps a ship's queue of commands and its separate queue of micro commands, removes entries that
 * are finished or no longer valid, and has the current command drive the thrusters. Each kind has
 * a master list, which is serialized and is changed only inside the Rpc handlers, and a local list
 * used for drawing, input and the current entry. After every master change, and after ReadFrom,
 * the local list is reset to a copy of the master list. The GiveLocal, UpdateLocal and RemoveLocal
 * methods change only the local list, so they last only until the next master change. When parts
 * change, the center shift is applied to queued commands before anything relies on their
 * positions.
 */
using System;
using System.Collections.Generic;

using Halfling.Collections;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Network.Rpc;
using Halfling.Scene;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;

namespace ZennoVik.Ships.Commands
{
    // Manages and updates the commands assigned to a ship.
    //
    // Requirements: The CommandRequiredCategories prerequisites must be operational.
    internal class CommandManager : ShipComponent
    {
        /// <summary>
        /// Authoritative command order: only the Rpc handlers and deserialization change it, and
        /// every handler that changes it then copies it into _localCommandQueue.
        /// </summary>
        [Serial(Alias = "CommandQueue")]
        private readonly List<Command> _masterCommandQueue;

        /// <summary>
        /// Working copy holding the same command objects as the master list after each sync. The
        /// local-only methods may add, replace or remove entries here until the next sync
        /// overwrites them.
        /// </summary>
        private readonly List<Command> _localCommandQueue;
        /// <summary>
        /// Scratch list for Update. It collects commands to remove, so the scan of
        /// _masterCommandQueue ends before any removal Rpc is invoked. It is cleared after each
        /// pass.
        /// </summary>
        private readonly List<Command> _tempCommands;

        /// <summary>
        /// Authoritative micro command order, kept in step with _localMicroCommandQueue in the same
        /// way as the command lists.
        /// </summary>
        [Serial(Alias = "MicroCommandQueue")]
        private readonly List<MicroCommand> _masterMicroCommandQueue;

        /// <summary>
        /// Local working copy of the micro command queue. Drawing and CurrentMicroCommand read this
        /// list.
        /// </summary>
        private readonly List<MicroCommand> _localMicroCommandQueue;
        /// <summary>
        /// Scratch list of micro commands to remove, filled and cleared within one Update pass.
        /// </summary>
        private readonly List<MicroCommand> _tempMicroCommands;

        /// <summary>
        /// Sets the thruster activations in FixedUpdate whenever the local command queue is empty.
        /// </summary>
        private readonly NullCommand _nullCommand;
        /// <summary>
        /// Ship center recorded by the first parts change since the last HandleShipCenterChanges.
        /// It stays null when no shift is pending.
        /// </summary>
        private Vector2D? _prevShipCenter;

        public Command CurrentCommand
        {
            // The head of the local queue, or null when it is empty. It can differ from the master
            // head while a local-only change is in effect.
            get { return _localCommandQueue.Count > 0 ? _localCommandQueue[0] : null; }
        }

        public IEnumerable<Command> CommandsInOrder
        {
            // Yields from the live local list, so changing the queue while a caller is still
            // enumerating makes List throw.
            get
            {
                foreach (var command in _localCommandQueue)
                    yield return command;
            }
        }

        public MicroCommand CurrentMicroCommand
        {
            get { return _localMicroCommandQueue.Count > 0 ? _localMicroCommandQueue[0] : null; }
        }

        public IEnumerable<MicroCommand> MicroCommandsInOrder
        {
            // Yields from the live local list, so the queue must not change while this is being
            // enumerated.
            get
            {
                foreach (var microCommand in _localMicroCommandQueue)
                    yield return microCommand;
            }
        }

        /// <summary>
        /// Where a newly appended command would start. Each queued command maps the previous origin
        /// to the next one. For example, with two commands, the first maps the ship center to A and
        /// the second maps A to B, so B is returned. An empty queue returns Ship.Center.
        /// </summary>
        public Vector2D NextCommandOrigin
        {
            get
            {
                // The chain starts at the ship center, the same start point used by the draw and
                // widget methods.
                var origin = Ship.Center;

                foreach (var command in _localCommandQueue)
                    origin = command.GetNextCommandOrigin(origin);

                return origin;
            }
        }

        public bool CanExecuteCommands
        {
            // True only while the parts in the rule's required categories are operational. Update,
            // FixedUpdate and CanReceiveCommandsFrom all depend on this.
            get { return Ship.Parts.HasOperationalPrerequisitCategories(Ship.Rules.CommandRequiredCategories); }
        }

        public CommandRules Rules { get { return Ship.Rules.Commands; } }

        public CommandManager(Ship ship)
            : base(true)
        {
            // Places this component's fixed update in bucket -4.
            FixedUpdateBucket = -4;

            _masterCommandQueue = new List<Command>();
            _localCommandQueue = new List<Command>();
            _tempCommands = new List<Command>();

            _masterMicroCommandQueue = new List<MicroCommand>();
            _localMicroCommandQueue = new List<MicroCommand>();
            _tempMicroCommands = new List<MicroCommand>();

            // Sets the thrusters in FixedUpdate whenever there is no current command.
            _nullCommand = new NullCommand(ship);
            // Records the ship center before a parts change, so the shift can be applied to queued
            // commands later.
            ship.Parts.PartsChanging += OnShipPartsChanging;
        }

        /// <summary>
        /// Checks against the master queue, then sends the change through the Rpc, whose handler
        /// repeats the checks. With append false the queue is replaced, but a command whose ID is
        /// already queued still throws. The duplicate check runs before any clearing.
        /// </summary>
        public void GiveCommand(Command command, bool append)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            else if (command.Ship != Ship)
                throw new InvalidOperationException("Cannot enqueue a command created for a different ship.");

            else if (_masterCommandQueue.Exists(c => command.UniqueID == c.UniqueID))
            {
                throw new InvalidOperationException("The command queue already contains a command with ID "
                    + command.UniqueID.ToString() + ".");
            }

            // The Rpc handler changes the master queue and then resyncs the local one. This method
            // does not touch the queues itself.
            _giveCommandRpc.Invoke(command, append);
        }

        /// <summary>
        /// Micro command counterpart of GiveCommand. It applies the same null, ship and duplicate
        /// ID checks against the master queue before invoking the Rpc.
        /// </summary>
        public void GiveMicroCommand(MicroCommand microCommand, bool append)
        {
            if (microCommand == null)
                throw new ArgumentNullException("microCommand");

            else if (microCommand.Ship != Ship)
                throw new InvalidOperationException("Cannot enqueue a micro command created for a different ship.");

            else if (_masterMicroCommandQueue.Exists(mc => microCommand.UniqueID == mc.UniqueID))
            {
                throw new InvalidOperationException("The micro command queue already contains a micro command with ID "
                    + microCommand.UniqueID.ToString() + ".");
            }

            _giveMicroCommandRpc.Invoke(microCommand, append);
        }

        /// <summary>
        /// Changes only the local queue, and checks for duplicates there rather than in the master
        /// queue. The next master change or ReadFrom discards the change.
        /// </summary>
        public void GiveLocalCommand(Command command, bool append)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            else if (command.Ship != Ship)
                throw new InvalidOperationException("Cannot enqueue a command created for a different ship.");

            else if (_localCommandQueue.Exists(c => command.UniqueID == c.UniqueID))
            {
                throw new InvalidOperationException("The command queue already contains a command with ID "
                    + command.UniqueID + ".");
            }

            // Without append, the local queue becomes just this command. The master queue keeps
            // its entries and will restore them at the next sync.
            if (!append)
                _localCommandQueue.Clear();

            _localCommandQueue.Add(command);
        }

        /// <summary>
        /// Local-only counterpart for micro commands. It is discarded by the next micro command
        /// master sync or by ReadFrom.
        /// </summary>
        public void GiveLocalMicroCommand(MicroCommand microCommand, bool append)
        {
            if (microCommand == null)
                throw new ArgumentNullException("microCommand");

            else if (microCommand.Ship != Ship)
                throw new InvalidOperationException("Cannot enqueue a micro command created for a different ship.");

            else if (_localMicroCommandQueue.Exists(mc => microCommand.UniqueID == mc.UniqueID))
            {
                throw new InvalidOperationException("The command queue already contains a micro command with ID "
                    + microCommand.UniqueID + ".");
            }

            if (!append)
                _localMicroCommandQueue.Clear();

            _localMicroCommandQueue.Add(microCommand);
        }

        /// <summary>
        /// Requires that the master queue already holds a command with this ID. The Rpc handler
        /// then replaces that entry in place, so its position in the queue is kept.
        /// </summary>
        public void UpdateCommand(Command command)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            else if (command.Ship != Ship)
                throw new InvalidOperationException("Cannot update a command for a different ship.");

            else if (!_masterCommandQueue.Exists(c => c.UniqueID == command.UniqueID))
            {
                throw new InvalidOperationException("The command queue does not contain a command with ID "
                    + command.UniqueID + ".");
            }

            _updateCommandRpc.Invoke(command);
        }

        /// <summary>
        /// Requires an existing master micro command with this ID. The Rpc handler replaces that
        /// entry at the same position.
        /// </summary>
        public void UpdateMicroCommand(MicroCommand microCommand)
        {
            if (microCommand == null)
                throw new ArgumentNullException("microCommand");

            else if (microCommand.Ship != Ship)
                throw new InvalidOperationException("Cannot update a micro command for a different ship.");

            else if (!_masterMicroCommandQueue.Exists(mc => mc.UniqueID == microCommand.UniqueID))
            {
                throw new InvalidOperationException("The micro command queue does not contain a micro command with ID "
                    + microCommand.UniqueID + ".");
            }

            _updateMicroCommandRpc.Invoke(microCommand);
        }

        /// <summary>
        /// Replaces the local entry with the matching UniqueID and keeps its position. The master
        /// entry is not changed.
        /// </summary>
        public void UpdateLocalCommand(Command command)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            else if (command.Ship != Ship)
                throw new InvalidOperationException("Cannot update a command for a different ship.");

            // IDs in the local queue are kept unique by GiveLocalCommand and the resyncs, so
            // FindIndex finds the only match.
            int localCommandIndex = _localCommandQueue.FindIndex(c => c.UniqueID == command.UniqueID);

            if (localCommandIndex < 0)
            {
                throw new InvalidOperationException("The command queue does not contain a command with ID "
                    + command.UniqueID + ".");
            }

            _localCommandQueue[localCommandIndex] = command;
        }

        /// <summary>
        /// Replaces only the local micro command entry with the matching ID. The master queue is
        /// not changed.
        /// </summary>
        public void UpdateLocalMicroCommand(MicroCommand microCommand)
        {
            if (microCommand == null)
                throw new ArgumentNullException("microCommand");

            else if (microCommand.Ship != Ship)
                throw new InvalidOperationException("Cannot update a micro command for a different ship.");

            int localMicroCommandIndex = _localMicroCommandQueue.FindIndex(mc => mc.UniqueID == microCommand.UniqueID);

            if (localMicroCommandIndex < 0)
            {
                throw new InvalidOperationException("The micro command queue does not contain a micro command with ID "
                    + microCommand.UniqueID + ".");
            }

            _localMicroCommandQueue[localMicroCommandIndex] = microCommand;
        }

        /// <summary>
        /// Throws unless the master queue holds the ID. The removal itself and the local resync
        /// happen in RemoveCommandRpc.
        /// </summary>
        public void RemoveCommand(long commandID)
        {
            if (!_masterCommandQueue.Exists(c => c.UniqueID == commandID))
            {
                throw new InvalidOperationException("The command queue does not contain a command with ID "
                    + commandID + ".");
            }

            _removeCommandRpc.Invoke(commandID);
        }

        /// <summary>
        /// Master-checked removal of a micro command by ID, carried out through the Rpc.
        /// </summary>
        public void RemoveMicroCommand(long microCommandID)
        {
            if (!_masterMicroCommandQueue.Exists(mc => mc.UniqueID == microCommandID))
            {
                throw new InvalidOperationException("The micro command queue does not contain a micro command with ID "
                    + microCommandID + ".");
            }

            _removeMicroCommandRpc.Invoke(microCommandID);
        }

        /// <summary>
        /// Removes the entry from the local queue only. A later master sync puts it back if the
        /// master queue still holds it.
        /// </summary>
        public void RemoveLocalCommand(long commandID)
        {
            int localCommandIndex = _localCommandQueue.FindIndex(c => c.UniqueID == commandID);

            if (localCommandIndex < 0)
            {
                throw new InvalidOperationException("The command queue does not contain a command with ID "
                    + commandID + ".");
            }

            _localCommandQueue.RemoveAt(localCommandIndex);
        }

        /// <summary>
        /// Removes a micro command from the local queue only, until the next master sync.
        /// </summary>
        public void RemoveLocalMicroCommand(long microCommandID)
        {
            int localMicroCommandIndex = _localMicroCommandQueue.FindIndex(mc => mc.UniqueID == microCommandID);

            if (localMicroCommandIndex < 0)
            {
                throw new InvalidOperationException("The micro command queue does not contain a micro command with ID "
                    + microCommandID + ".");
            }

            _localMicroCommandQueue.RemoveAt(localMicroCommandIndex);
        }

        public bool CanReceiveCommandsFrom(int playerIndex)
        {
            // Both parts must hold: the required parts are operational and the player can select
            // the ship.
            return CanExecuteCommands && Ship.IsSelectableBy(playerIndex);
        }

        /// <summary>
        /// Draws each valid command from the end point of the previous valid one. Invalid commands
        /// are skipped and do not advance the origin, so the next valid command draws from the last
        /// valid end point.
        /// </summary>
        public void DrawCommandUnderlays(float cameraScale, bool microMode)
        {
            var origin = Ship.Center;

            foreach (var command in _localCommandQueue) // Commands
            {
                if (command.IsValid())
                {
                    command.DrawUnderlay(origin, false, cameraScale, GameRoot.Messenger.UniqueID);
                    origin = command.GetNextCommandOrigin(origin);
                }
            }

            // In micro mode, micro commands are drawn with plain white. Otherwise they use the dim
            // color factor from the rules.
            var microCommandDimColor = (microMode) ? Color.White : Rules.MicroCommandDimColorFactor;

            // Null until the first valid micro command. That one draws from its own
            // GetOriginsOnShip, and each later one draws from the single NextCommandOrigin of the
            // previous valid micro command.
            IEnumerable<Vector2D> microCommandOrigins = null;

            foreach (var microCommand in _localMicroCommandQueue) // Micro commands
            {
                if (microCommand.IsValid())
                {
                    if (microCommandOrigins == null)
                        microCommandOrigins = microCommand.GetOriginsOnShip();

                    microCommand.DrawUnderlay(microCommandOrigins, cameraScale, GameRoot.Messenger.UniqueID,
                        microCommandDimColor);

                    microCommandOrigins = new SingleEnumerable<Vector2D>(microCommand.NextCommandOrigin);
                }
            }
        }

        /// <summary>
        /// Same origin chaining as DrawCommandUnderlays, but it calls DrawOverlay. Keeping the two
        /// loops alike keeps underlays and overlays aligned.
        /// </summary>
        public void DrawCommandOverlays(float cameraScale, bool microMode)
        {
            var origin = Ship.Center;

            foreach (var command in _localCommandQueue) // Commands
            {
                if (command.IsValid())
                {
                    command.DrawOverlay(origin, false, cameraScale, GameRoot.Messenger.UniqueID);
                    origin = command.GetNextCommandOrigin(origin);
                }
            }

            // The same dimming choice as the underlays: white in micro mode, otherwise the rules'
            // dim color factor.
            var microCommandDimColor = (microMode) ? Color.White : Rules.MicroCommandDimColorFactor;

            IEnumerable<Vector2D> microCommandOrigins = null;

            foreach (var microCommand in _localMicroCommandQueue) // Micro commands
            {
                if (microCommand.IsValid())
                {
                    if (microCommandOrigins == null)
                        microCommandOrigins = microCommand.GetOriginsOnShip();

                    microCommand.DrawOverlay(microCommandOrigins, cameraScale, GameRoot.Messenger.UniqueID,
                        microCommandDimColor);

                    microCommandOrigins = new SingleEnumerable<Vector2D>(microCommand.NextCommandOrigin);
                }
            }
        }

        /// <summary>
        /// Passes input to every local command, with each command starting at the previous one's
        /// next origin. Unlike the draw methods, it does not skip invalid commands. Changes to
        /// commit are added to toCommit by the commands. The result is true if any command reported
        /// a change.
        /// </summary>
        public bool InputCommandWidgets(float pixelToWorldScale, Vector2D worldMouseLoc,
            ICollection<Pair<Command, CommandUpdateType>> toCommit)
        {
            var changed = false;
            var originarigin = Ship.Center;

            foreach (var command in _localCommandQueue)
            {
                // Written without a short-circuit OR, so every command still gets InputWidgets
                // called after an earlier one reports a change.
                changed = command.InputWidgets(pixelToWorldScale, originarigin, worldMouseLoc, toCommit) ? true : changed;
                originarigin = command.GetNextCommandOrigin(originarigin);
            }

            return changed;
        }

        /// <summary>
        /// Resets AdjustmentCommand on every local command. Because local entries are the same
        /// objects as master entries after a sync, those master entries are affected too.
        /// </summary>
        public void ClearAdjustmentCommands()
        {
            foreach (var command in _localCommandQueue)
                command.AdjustmentCommand = null;
        }

        /// <summary>
        /// Draws the widgets, chaining origins from the ship center like InputCommandWidgets so
        /// widgets appear where input expects them.
        /// </summary>
        public void DrawCommandWidgets(float pixelToWorldScale)
        {
            var origin = Ship.Center;

            foreach (var command in _localCommandQueue)
            {
                command.DrawWidgets(pixelToWorldScale, origin);
                origin = command.GetNextCommandOrigin(origin);
            }
        }

        /// <summary>
        /// Maps a context to a new command without queuing it. A null context gives null, and a
        /// point gives a move to that location. A ship gives an attack only if it is an enemy,
        /// otherwise null. Any other context type throws NotSupportedException.
        /// </summary>
        public Command CreateCommand(CommandContext context)
        {
            if (context == null)
                return null;

            // The point case is tested first, so a point context never reaches the ship branch.
            var pointContext = context as CommandContext.PointContext;

            if (pointContext != null)
                return new MoveCommand(Ship, pointContext.Location, null, false);

            var shipContext = context as CommandContext.ShipContext;

            if (shipContext != null)
            {
                if (Ship.IsEnemiesWith(shipContext.Target))
                    return new AttackCommand(Ship, shipContext.Target);
            }

            else throw new NotSupportedException("Command context type '" + context.GetType().FullName + "' is not supported.");

            return null;
        }

        /// <summary>
        /// A null context gives null. A part context on an enemy ship gives a part-target micro
        /// command, and one on a non-enemy ship gives null. Any other context type throws.
        /// </summary>
        public MicroCommand CreateMicroCommand(MicroCommandContext context)
        {
            if (context == null)
                return null;

            var partContext = context as MicroCommandContext.PartContext;

            if (partContext != null)
            {
                if (Ship.IsEnemiesWith(partContext.Target.Ship))
                    return new PartTargetMicroCommand(Ship, partContext.Target);
            }

            else throw new NotSupportedException(
                "Micro command context type '" + context.GetType().FullName + "' is not supported.");

            return null;
        }

        /// <summary>
        /// After base deserialization fills the master queues, both local queues are reset to
        /// copies of them, which drops any local-only changes.
        /// </summary>
        public override void ReadFrom(GenericSerialReader reader, ProgressTracker pt = null)
        {
            // Must handle the Ship.Center change first so that we can get the
            // previous ship center for modifying all the queue entries' positions.
            HandleShipCenterChanges();

            base.ReadFrom(reader, pt);

            // Reset here because deserialization fills only the serialized master lists.
            _localCommandQueue.Clear();
            _localCommandQueue.AddRange(_masterCommandQueue);

            _localMicroCommandQueue.Clear();
            _localMicroCommandQueue.AddRange(_masterMicroCommandQueue);
        }

        /// <summary>
        /// Records the center only if no shift is pending. With several part changes before the
        /// next handling, the diff is measured from the earliest center.
        /// </summary>
        private void OnShipPartsChanging(object sender, EventArgs e)
        {
            if (_prevShipCenter == null)
                _prevShipCenter = Ship.Center;
        }

        /// <summary>
        /// Applies any pending center shift first, then the owning side with operational parts
        /// removes invalid entries. It also removes satisfied entries that are not last, so a
        /// satisfied last entry stays queued. For example, with three satisfied valid commands,
        /// indices 0 and 1 are removed and index 2 stays.
        /// </summary>
        protected override void Update(SceneRoot root)
        {
            HandleShipCenterChanges();

            if (CanExecuteCommands && Ship.IsOwned)
            {
                for (int i = 0; i < _masterCommandQueue.Count; i++)
                {
                    var command = _masterCommandQueue[i];

                    // Count - 1 is read while the list is unchanged during this scan, so the last
                    // entry is always the one at the end of the queue at the start of the pass.
                    if (!command.IsValid() || // Remove it if it is no longer valid.
                        (i < (_masterCommandQueue.Count - 1) && command.IsSatisfied()))
                    {
                        _tempCommands.Add(command);
                    }
                }

                // Removals go through the Rpc, so each one changes the master queue and resyncs
                // the local queue.
                for (int j = 0; j < _tempCommands.Count; j++)
                    _removeCommandRpc.Invoke(_tempCommands[j].UniqueID);

                _tempCommands.Clear();

                // Same pruning rule applied to the micro command master queue.
                for (int i = 0; i < _masterMicroCommandQueue.Count; i++)
                {
                    var microCommand = _masterMicroCommandQueue[i];

                    if (!microCommand.IsValid() || // Remove it if it is no longer valid.
                        (i < (_masterMicroCommandQueue.Count - 1) && microCommand.IsSatisfied()))
                    {
                        _tempMicroCommands.Add(microCommand);
                    }
                }

                for (int j = 0; j < _tempMicroCommands.Count; j++)
                    _removeMicroCommandRpc.Invoke(_tempMicroCommands[j].UniqueID);

                _tempMicroCommands.Clear();
            }
        }

        /// <summary>
        /// Moves the local commands by how far the ship center moved since the first part change.
        /// For example, a center that moved from (10, 0) to (12, 0) gives a diff of (2, 0). Because
        /// local and master hold the same command objects after a sync, master entries move too.
        /// </summary>
        private void HandleShipCenterChanges()
        {
            if (_prevShipCenter != null)
            {
                var diff = Ship.Center - _prevShipCenter.Value;

                foreach (var command in _localCommandQueue)
                    command.OnShipPartsChanged(diff);

                // Clearing the field makes the shift apply only once, and it lets the next parts
                // change record a new start center.
                _prevShipCenter = null;
            }
        }

        /// <summary>
        /// Only the owning side with operational required parts sets the thrusters. It uses the
        /// head of the local queue, or _nullCommand when the queue is empty.
        /// </summary>
        protected override void FixedUpdate(FixedUpdater fixedUpdater, SceneRoot root)
        {
            if (CanExecuteCommands && Ship.IsOwned)
            {
                if (CurrentCommand != null)
                    CurrentCommand.SetThrusterActivations();
                else
                    _nullCommand.SetThrusterActivations();
            }
        }

        /// <summary>
        /// Copies references, not commands, so the local and master lists share command objects
        /// until a local-only method replaces or adds one.
        /// </summary>
        private void UpdateLocalCommandQueue()
        {
            _localCommandQueue.Clear();
            _localCommandQueue.AddRange(_masterCommandQueue);
        }

        private void UpdateLocalMicroCommandQueue()
        {
            _localMicroCommandQueue.Clear();
            _localMicroCommandQueue.AddRange(_masterMicroCommandQueue);
        }

        /// <summary>
        /// Handler for GiveCommand, bound to _giveCommandRpc. It repeats the caller's checks before
        /// changing the master queue.
        /// </summary>
        [Rpc(Accessibility = RpcAccessibility.Local)]
        private void GiveCommandRpc(Command command, bool append)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            else if (command.Ship != Ship)
                throw new InvalidOperationException("Cannot enqueue a command created for a different ship.");

            else if (_masterCommandQueue.Exists(c => command.UniqueID == c.UniqueID))
            {
                throw new InvalidOperationException("The command queue already contains a command with ID "
                    + command.UniqueID + ".");
            }

            // The pending center shift applies only to commands already queued, so the new command
            // is not moved by it.
            HandleShipCenterChanges(); // Need to do this first! I.e., change the command positions.

            if (!append)
                _masterCommandQueue.Clear();

            // After the master queue changes, the local copy is rebuilt. This discards any
            // local-only changes to the command queue.
            _masterCommandQueue.Add(command);
            UpdateLocalCommandQueue();
        }

        /// <summary>
        /// Handler for GiveMicroCommand. It checks the arguments, optionally clears the master
        /// micro queue, appends, and resyncs the local micro queue.
        /// </summary>
        [Rpc(Accessibility = RpcAccessibility.Local)]
        private void GiveMicroCommandRpc(MicroCommand microCommand, bool append)
        {
            if (microCommand == null)
                throw new ArgumentNullException("microCommand");

            else if (microCommand.Ship != Ship)
                throw new InvalidOperationException("Cannot enqueue a micro command created for a different ship.");

            else if (_masterMicroCommandQueue.Exists(mc => microCommand.UniqueID == mc.UniqueID))
            {
                throw new InvalidOperationException("The micro command queue already contains a micro command with ID "
                    + microCommand.UniqueID + ".");
            }

            if (!append)
                _masterMicroCommandQueue.Clear();

            _masterMicroCommandQueue.Add(microCommand);
            UpdateLocalMicroCommandQueue();
        }

        /// <summary>
        /// Handler for UpdateCommand. It replaces the master entry with the same ID at its
        /// position, then resyncs the local queue.
        /// </summary>
        [Rpc(Accessibility = RpcAccessibility.Local)]
        private void UpdateCommandRpc(Command command)
        {
            if (command == null)
                throw new ArgumentNullException("command");

            else if (command.Ship != Ship)
                throw new InvalidOperationException("Cannot update a command for a different ship.");

            int masterCommandIndex = _masterCommandQueue.FindIndex(c => c.UniqueID == command.UniqueID);

            if (masterCommandIndex < 0)
            {
                throw new InvalidOperationException("The command queue does not contain a command with ID "
                    + command.UniqueID + ".");
            }

            _masterCommandQueue[masterCommandIndex] = command;
            UpdateLocalCommandQueue();
        }

        /// <summary>
        /// Handler for UpdateMicroCommand. It replaces the matching master micro command in place
        /// and resyncs.
        /// </summary>
        [Rpc(Accessibility = RpcAccessibility.Local)]
        private void UpdateMicroCommandRpc(MicroCommand microCommand)
        {
            if (microCommand == null)
                throw new ArgumentNullException("microCommand");

            else if (microCommand.Ship != Ship)
                throw new InvalidOperationException("Cannot update a micro command for a different ship.");

            int masterMicroCommandIndex = _masterMicroCommandQueue.FindIndex(mc => mc.UniqueID == microCommand.UniqueID);

            if (masterMicroCommandIndex < 0)
            {
                throw new InvalidOperationException("The micro command queue does not contain a micro command with ID "
                    + microCommand.UniqueID + ".");
            }

            _masterMicroCommandQueue[masterMicroCommandIndex] = microCommand;
            UpdateLocalMicroCommandQueue();
        }

        /// <summary>
        /// Handler for RemoveCommand and for Update's pruning. It throws if the ID is no longer in
        /// the master queue.
        /// </summary>
        [Rpc(Accessibility = RpcAccessibility.Local)]
        private void RemoveCommandRpc(long commandID)
        {
            int masterCommandIndex = _masterCommandQueue.FindIndex(c => c.UniqueID == commandID);

            if (masterCommandIndex < 0)
            {
                throw new InvalidOperationException("The command queue does not contain a command with ID "
                    + commandID + ".");
            }

            _masterCommandQueue.RemoveAt(masterCommandIndex);
            UpdateLocalCommandQueue();
        }

        /// <summary>
        /// Handler for RemoveMicroCommand and for micro command pruning in Update. It removes the
        /// matching entry and resyncs.
        /// </summary>
        [Rpc(Accessibility = RpcAccessibility.Local)]
        private void RemoveMicroCommandRpc(long microCommandID)
        {
            int masterMicroCommandIndex = _masterMicroCommandQueue.FindIndex(mc => mc.UniqueID == microCommandID);

            if (masterMicroCommandIndex < 0)
            {
                throw new InvalidOperationException("The micro command queue does not contain a micro command with ID "
                    + microCommandID + ".");
            }

            _masterMicroCommandQueue.RemoveAt(masterMicroCommandIndex);
            UpdateLocalMicroCommandQueue();
        }

        /// <summary>
        /// Each invoker field is bound to the private handler named in its attribute. The public
        /// methods and Update send changes through these fields.
        /// </summary>
        [RpcInvoker("GiveCommandRpc")]
        private RpcActionInvoker<Command, bool> _giveCommandRpc;

        [RpcInvoker("GiveMicroCommandRpc")]
        private RpcActionInvoker<MicroCommand, bool> _giveMicroCommandRpc;

        [RpcInvoker("UpdateCommandRpc")]
        private RpcActionInvoker<Command> _updateCommandRpc;

        [RpcInvoker("UpdateMicroCommandRpc")]
        private RpcActionInvoker<MicroCommand> _updateMicroCommandRpc;

        [RpcInvoker("RemoveCommandRpc")]
        private RpcActionInvoker<long> _removeCommandRpc;

        [RpcInvoker("RemoveMicroCommandRpc")]
        private RpcActionInvoker<long> _removeMicroCommandRpc;
    }
}
