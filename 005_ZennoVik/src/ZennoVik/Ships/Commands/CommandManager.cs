/*
 * Holds a ship's ordered queue of commands. The head of the queue is the command being executed,
 * and each later command starts where the one before it ends. Commands enter through GiveCommand,
 * InsertCommand or InsertCommandAfter. They leave through RemoveCommand, ClearCommands,
 * InputCommands or Update, and every entry or exit is paired with OnAssigned or OnUnassigned.
 * Update drops invalid commands and satisfied non-final ones, then updates the rest. FixedUpdate
 * lets the head command, or a NullCommand when the queue is empty, set thruster activations while
 * the required part categories are operational. A ship-center shift caused by part changes is
 * applied to the queued commands at the next enqueue, read or update.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Input;
using Halfling.Scene.Dim2;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZennoVik.Ships.Commands
{
    class CommandManager : ShipComponent
    {
        //
        //serialized
        //

        [Serial(Alias = "CommandQueue")]
        private readonly List<Command> _commandQueue = new List<Command>();



        //
        //public interface
        //

        public Command CurrentCommand
        {
            get
            {
                if (_commandQueue.Count <= 0)
                {
                    return null;
                }

                return _commandQueue[0];
            }
        }

        /// <summary>
        /// Yields lazily from the live list, so changing the queue while a caller is still
        /// enumerating makes the List enumerator throw.
        /// </summary>
        public IEnumerable<Command> CommandsInOrder
        {
            get
            {
                foreach (Command command in _commandQueue)
                {
                    yield return command;
                }
            }
        }

        public int CommandCount { get { return _commandQueue.Count; } }

        /// <summary>
        /// Chains GetNextCommandOrigin through every queued command, starting at the ship's world
        /// center, so a newly appended command starts where the last one leaves the ship. For an
        /// empty queue the result is WorldCenter; with a single MoveCommand it is that command's
        /// Location. Unlike the draw methods, this chain does not skip invalid commands.
        /// </summary>
        public Vector2D NextCommandOrigin
        {
            get
            {
                Vector2D nextCommandOrigin = Ship.WorldCenter;
                foreach (Command command in _commandQueue)
                {
                    nextCommandOrigin = command.GetNextCommandOrigin(nextCommandOrigin);
                }

                return nextCommandOrigin;
            }
        }

        /// <summary>
        /// Requires the command part categories to be operational. HasCommandParts only requires
        /// such parts to exist.
        /// </summary>
        public bool CanExecuteCommands
        {
            get
            {
                return Ship.Parts.HasOperationalPartsInCategories(
                    Ship.Rules.CommandRequiredCategories);
            }
        }

        public bool HasCommandParts
        {
            get
            {
                return Ship.Parts.HasPartsInCategories(
                    Ship.Rules.CommandRequiredCategories);
            }
        }

        public bool CanReceiveCommandsFromLocalPlayer
        {
            get
            {
                // False when there is no Game, for example before the ship belongs to one.
                return Game != null &&
                    CanReceiveCommandsFrom(Game.PlayerState.LocalPlayerIndex);
            }
        }

        public CommandRules Rules
        {
            get { return Ship.Rules.Commands; }
        }



        //
        //constructors
        //

        public CommandManager(Ship ship)
        {
            // Places this component's fixed updates in the Commands bucket.
            FixedUpdateBucket = FixedUpdateBuckets.Commands;
            _nullCommand = new NullCommand(ship);

            // Subscribing to PartsChanging captures the world center before parts change, so
            // queued commands can later be shifted by the difference.
            ship.Parts.PartsChanging +=
                OnShipPartsChanging;
        }



        //
        //public methods
        //

        public void GiveCommand(Command command, bool append,
            ref int playSoundCommandCount)
        {
            // Plays the sound only for the first command in a batch. The counter starts at 0, and
            // each call increments it, so five commands given in a loop with one counter produce a
            // single issue sound.
            GiveCommand(command, append, playSoundCommandCount == 0);
            ++playSoundCommandCount;
        }

        public void GiveCommand(Command command, bool append, bool playSound)
        {
            if (command is null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            // A command is bound to its ship when it is created, so a command built for another
            // ship is rejected.
            if (!ReferenceEquals(command.Ship, Ship))
            {
                throw new InvalidOperationException(
                    "Cannot enqueue a command created for a different ship.");
            }

            // A pending center shift is applied to the existing commands first. The new command
            // was created in current coordinates and is not shifted.
            HandleShipCenterChanges();

            // In replace mode every existing command is unassigned before the new one is added.
            if (!append)
            {
                ClearCommands();
            }

            _commandQueue.Add(command);
            command.OnAssigned();

            if (playSound)
            {
                // Rules may be null, as NullCommand's are, in which case the sound passed is null.
                App.Audio.Play(
                    command.Rules?.IssueSound,
                    AudioGroups.Interface);
            }
        }

        public void InsertCommand(int index, Command command)
        {
            if (command is null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            if (!ReferenceEquals(command.Ship, Ship))
            {
                throw new InvalidOperationException(
                    "Cannot enqueue a command created for a different ship.");
            }

            HandleShipCenterChanges();

            // Follows List.Insert: an index equal to Count appends, and an index outside 0..Count
            // throws ArgumentOutOfRangeException before OnAssigned runs.
            _commandQueue.Insert(index, command);
            command.OnAssigned();
        }

        public void InsertCommandAfter(Command command, Command afterCommand)
        {
            if (command is null)
            {
                throw new ArgumentNullException(nameof(command));
            }
            if (afterCommand is null)
            {
                throw new ArgumentNullException(nameof(afterCommand));
            }

            // IndexOf finds the first matching entry, so a command that appears twice is inserted
            // after its first occurrence.
            int index = _commandQueue.IndexOf(afterCommand);
            if (index < 0)
            {
                throw new InvalidOperationException(String.Concat(
                    "The specified 'afterCommand' is not in the ",
                    "command queue."));
            }

            // InsertCommand repeats the null and same-ship checks for the new command.
            InsertCommand(index + 1, command);
        }

        public void RemoveCommand(Command command)
        {
            // OnUnassigned runs only when a command was actually removed. A command that is not in
            // the queue throws instead.
            if (_commandQueue.Remove(command))
            {
                command.OnUnassigned();
            }
            else
            {
                throw new InvalidOperationException(String.Concat(
                    "The command queue does not contain the specified ",
                    "command."));
            }
        }

        public void ClearCommands()
        {
            // Every command is notified before the list is emptied. An empty queue does nothing.
            foreach (Command command in _commandQueue)
            {
                command.OnUnassigned();
            }

            _commandQueue.Clear();
        }

        public bool IsLastCommand(Command command)
        {
            // Uses a reference comparison and returns false for an empty queue.
            return
                _commandQueue.Count > 0 &&
                ReferenceEquals(
                    _commandQueue[_commandQueue.Count - 1],
                    command);
        }

        public bool CanReceiveCommandsFrom(int playerIndex)
        {
            // Both conditions must hold: command parts must be operational and the ship must be
            // selectable by that player.
            return
                CanExecuteCommands &&
                Ship.IsSelectableBy(playerIndex);
        }

        public void DrawCommandUnderlays(
            Vector2D worldMouseLoc,
            float cameraScale,
            float pixelToWorldScale,
            bool widgetMode)
        {
            // The origin chain starts at the ship's center. Invalid commands are neither drawn nor
            // allowed to advance the origin, so the next valid command draws from the end of the
            // previous valid one.
            Vector2D commandOrigin = Ship.WorldCenter;
            foreach (Command command in _commandQueue)
            {
                if (command.IsValid())
                {
                    command.DrawUnderlay(
                        commandOrigin,
                        worldMouseLoc,
                        cameraScale,
                        pixelToWorldScale,
                        widgetMode,
                        false);

                    commandOrigin = command.GetNextCommandOrigin(commandOrigin);
                }
            }
        }

        public void DrawCommandOverlays(
            Vector2D worldMouseLoc,
            float cameraScale,
            float pixelToWorldScale,
            bool widgetMode)
        {
            // Uses the same origin chaining and invalid-command skipping as DrawCommandUnderlays.
            Vector2D commandOrigin = Ship.WorldCenter;
            foreach (Command command in _commandQueue)
            {
                if (command.IsValid())
                {
                    command.DrawOverlay(
                        commandOrigin,
                        worldMouseLoc,
                        cameraScale,
                        pixelToWorldScale,
                        widgetMode,
                        false);

                    commandOrigin = command.GetNextCommandOrigin(commandOrigin);
                }
            }
        }

        public bool InputCommands(
            Vector2D worldMouseLoc,
            float cameraScale,
            float pixelToWorldScale,
            bool widgetMode,
            bool appendMode)
        {
            // Each command receives input and may replace itself through the ref argument, or set
            // it to null to delete itself. The |= operator still visits every command after one
            // has used the input, and the method returns true if any command did.
            bool usedInput = false;

            Vector2D commandOrigin = Ship.WorldCenter;
            for (int commandIndex = 0;
                commandIndex < _commandQueue.Count;
                ++commandIndex)
            {
                Command command = _commandQueue[commandIndex];
                Command newCommand = command;
                usedInput |= command.Input(
                    commandOrigin,
                    worldMouseLoc,
                    cameraScale,
                    pixelToWorldScale,
                    widgetMode,
                    appendMode,
                    ref newCommand);

                if (newCommand is null)
                {
                    // The post-decrement keeps the loop index on the element that shifted into the
                    // removed slot.
                    _commandQueue.RemoveAt(commandIndex--);
                    command.OnUnassigned();

                    continue;
                }

                // A replacement takes the same slot, unassigns the old command, assigns the new
                // one, stamps its issue time and plays its issue sound.
                if (!ReferenceEquals(newCommand, command))
                {
                    _commandQueue[commandIndex] = newCommand;
                    command.OnUnassigned();
                    newCommand.OnAssigned();

                    newCommand.PlayerTimeGiven = App.Clock.Time;
                    App.Audio.Play(
                        newCommand.Rules?.IssueSound,
                        AudioGroups.Interface);
                }

                // The origin advances from the surviving command, which is the replacement when
                // one was made.
                commandOrigin = newCommand.GetNextCommandOrigin(commandOrigin);
            }

            return usedInput;
        }



        //
        //methods
        //

        public Command CreateCommand(CommandContext context, bool appendMode)
        {
            // A null context yields no command.
            if (context is null)
            {
                return null;
            }

            // The body returns on the first match, so this acts as an Any check. No command is
            // created when a queued command already satisfies the context.
            foreach (Command command in _commandQueue.Where(
                c => c.AlreadySatisfiesContext(context)))
            {
                return null;
            }

            if (context is CommandContext.PointContext pointContext)
            {
                // A point context always yields a MoveCommand with no required rotation.
                return new MoveCommand(Ship, pointContext.Location, null);
            }
            else if (context is CommandContext.ShipContext shipContext)
            {
                // A ship context yields an attack only against an enemy. For any other ship,
                // execution falls through to return null.
                if (Ship.IsEnemiesWith(shipContext.Target))
                {
                    return new AttackCommand(Ship, shipContext.Target);
                }
            }
            else
            {
                throw new NotSupportedException(
                    $"Command context type '{context.GetType().FullName}' " +
                    $"is not supported.");
            }

            return null;
        }

        public override void ReadFrom(GenericSerialReader reader,
            ProgressTracker pt = null)
        {
            // Applies any pending center shift to the current commands before the base class reads
            // the serialized state.
            HandleShipCenterChanges();

            base.ReadFrom(reader, pt);
        }



        //
        //Node subclass
        //

        protected override void Update(SceneRoot root)
        {
            HandleShipCenterChanges();

            for (int commandIndex = 0;
                commandIndex < _commandQueue.Count;
                ++commandIndex)
            {
                Command command = _commandQueue[commandIndex];
                // Invalid commands are always removed. Satisfied commands are removed only when
                // they are not last, so the final command stays queued and keeps driving the
                // thrusters after it is satisfied. Count is read again on each pass, so "last"
                // follows removals made earlier in the loop.
                if (!command.IsValid() ||
                    (commandIndex < _commandQueue.Count - 1 &&
                    command.IsSatisfied()))
                {
                    // The post-decrement keeps the loop index on the element that shifted into the
                    // removed slot.
                    _commandQueue.RemoveAt(commandIndex--);
                    command.OnUnassigned();

                    continue;
                }

                command.Update();
            }
        }

        private void HandleShipCenterChanges()
        {
            // The shift is the new center minus the recorded one. For example, a recorded center
            // (10,0) and a new center (12,1) pass (2,1) to each command. Clearing the recorded
            // center afterwards ensures the shift is applied only once.
            if (_prevShipCenter != null)
            {
                var centerAdjust = Ship.WorldCenter - _prevShipCenter.Value;
                foreach (Command command in _commandQueue)
                {
                    command.OnShipPartsChanged(centerAdjust);
                }

                _prevShipCenter = null;
            }
        }

        protected override void FixedUpdate(FixedUpdater fixedUpdater,
            SceneRoot root)
        {
            // No thruster activations are set at all while the required categories are not
            // operational.
            if (CanExecuteCommands)
            {
                if (CurrentCommand != null)
                {
                    CurrentCommand.SetThrusterActivations();
                }
                else
                {
                    // With an empty queue, NullCommand sets the thruster activations instead.
                    _nullCommand.SetThrusterActivations();
                }
            }
        }



        //
        //event handlers
        //

        private void OnShipPartsChanging(object sender, EventArgs e)
        {
            // Only the first center is kept until it is handled. Several part changes before the
            // next handling therefore produce one combined shift, measured from the earliest
            // center.
            if (_prevShipCenter is null)
            {
                _prevShipCenter = Ship.WorldCenter;
            }
        }



        //
        //private fields
        //

        private readonly NullCommand _nullCommand;

        /// <summary>
        /// Null means no center shift is pending.
        /// </summary>
        private Vector2D? _prevShipCenter;
    }
}
