/*
 * Applies a ShipGenerator's commands to an empty ship, a chosen number of commands at a time. The
 * constructor builds a lazy enumerator over every enabled stage's commands, flattened through
 * GetAllCommands, and moves it to the first one. Generate runs the current command through the
 * private CommandExecutor, counts it, and only then advances the enumerator, so the stages'
 * iterator code runs between commands. The executor turns each command into a blueprint change and
 * then calls MatchPhysicalToBlueprints so the physical ship follows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Random;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships.Generators
{
    internal class GeneratorProgress
    {
        public Ship Ship { get; private set; }
        public int StepsPerformed { get; private set; }
        /// <summary>
        /// Stays in step with the last MoveNext result; it is true from construction if no enabled
        /// stage yields anything.
        /// </summary>
        public bool IsFinished => !_hasMoreCommands;
        
        private readonly IEnumerator<GeneratorCommand> _commands;
        private readonly CommandExecutor _executor;

        private bool _hasMoreCommands;

        private class CommandExecutor : GeneratorCommand.ICommandExecutor
        {
            private readonly Ship _ship;
            private readonly bool _initializeToMax;

            public CommandExecutor(Ship ship, bool initializeToMax)
            {
                _ship = ship;
                _initializeToMax = initializeToMax;
            }
            
            public void ExecuteCommand(GeneratorCommand.AddPart cmd)
            {
                using (var buffer = ShipUpdateInfo.Alloc())
                {
                    // When the add fails, nothing is applied and the command still counts as a
                    // step.
                    if (buffer.TryAddBlueprintPart(_ship, cmd.Part, cmd.Location, cmd.Rotation, false,
                        cmd.ReplaceExisting, cmd.AutoDoors, false, cmd.NoError))
                    {
                        buffer.Apply(false, false);
                        _ship.MatchPhysicalToBlueprints(true);
                        
                        // The Parts lookup happens after the blueprint change has been matched to
                        // physical parts.
                        if (_initializeToMax)
                            _ship.Parts[cmd.Location, PartRectType.Normal].InitializeToMax();
                    }
                }
            }

            public void ExecuteCommand(GeneratorCommand.RemovePart cmd)
            {
                // The blueprint part is found by the location recorded when the command was made,
                // not by the original part reference.
                var part = _ship.BlueprintParts[cmd.PartLoc, PartRectType.Normal];
                _ship.BlueprintParts.RemoveBlueprintPart(part, true);
                _ship.MatchPhysicalToBlueprints(true);
            }

            public void ExecuteCommand(GeneratorCommand.AddDoor cmd)
            {
                _ship.BlueprintDoors.CreateBlueprintDoor(cmd.Door, cmd.DoorLoc);
                _ship.MatchPhysicalToBlueprints(true);
            }

            public void ExecuteCommand(GeneratorCommand.RemoveDoor cmd)
            {
                var door = _ship.BlueprintDoors[cmd.DoorLoc];
                _ship.BlueprintDoors.RemoveBlueprintDoor(door);
                _ship.MatchPhysicalToBlueprints(true);
            }
        }

        public GeneratorProgress(ShipGenerator generator, Ship ship, Rand rand, bool initializeToMax)
        {
            if (generator == null) throw new ArgumentNullException(nameof(generator));
            if (ship == null) throw new ArgumentNullException(nameof(ship));
            if (rand == null) throw new ArgumentNullException(nameof(rand));
            // Generation assumes a blank ship, so any existing part or door is rejected.
            if (ship.Parts.Count != 0 || ship.Doors.Count != 0)
                throw new ArgumentException("Can only generate a ship from an empty Ship object.", nameof(ship));

            Ship = ship;
            _commands = GetCommands(generator, ship, rand);
            // Moving to the first command already runs the first enabled stage's code up to its
            // first yield, inside the constructor.
            _hasMoreCommands = _commands.MoveNext();
            _executor = new CommandExecutor(ship, initializeToMax);
        }

        public bool Generate(int steps)
        {
            // Zero or negative steps run nothing, and the method just reports whether commands
            // remain.
            for (int i = 0; i < steps && _hasMoreCommands; i++)
            {
                if (_commands.Current == null)
                    throw new Exception("A null GeneratorCommand was returned.");

                _commands.Current.Execute(_executor);
                StepsPerformed++;
                _hasMoreCommands = _commands.MoveNext();
            }

            return _hasMoreCommands;
        }

        /// <summary>
        /// int.MaxValue works as "no limit"; the loop stops as soon as the enumerator is exhausted.
        /// </summary>
        public void GenerateToFinish()
        {
            Generate(int.MaxValue);
        }

        /// <summary>
        /// Stages run in list order, and each stage's commands are fully used up before the next
        /// stage's Generate starts.
        /// </summary>
        private static IEnumerator<GeneratorCommand> GetCommands(ShipGenerator generator, Ship ship, Rand rand)
        {
            foreach (var stage in generator.Stages.Where(s => s.IsEnabled))
            foreach (var cmd in stage.Generate(ship, rand))
            foreach (var singleCommand in cmd.GetAllCommands())
                yield return singleCommand;
        }
    }
}
