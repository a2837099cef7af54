/*
 * Defines ship generation as configurable stages that produce commands, and the commands that
 * carry out each edit. A GeneratorStage subclass overrides Generate to yield GeneratorCommand
 * objects, usually built with the protected factory helpers. Each command hands itself back to an
 * ICommandExecutor through Execute, so the command only describes the edit and the executor
 * applies it to a ship. Multiple groups commands and either flattens into its children or stays a
 * single step. Because Generate is an iterator that is pulled one command at a time, a stage can
 * look at the ship as earlier commands left it.
 */
using System;
using System.Collections.Generic;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using JetBrains.Annotations;
using ZennoVik.Ships.Blueprints;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Ships.Generators
{
    [EditorInstantiateSubclasses]
    [ReflectiveSerializable(Explicit = true)]
    [ReflectiveEditable(Explicit = true)]
    [SerialBaseType(TypeFieldName = "Type", ValueFieldName = "")]
    internal abstract class GeneratorStage
    {
        /// <summary>
        /// Raised by the Name setter only when the new name differs from the stored one.
        /// </summary>
        public event EventHandler<EventArgs> NameChanged;

        private string p_name;

        [Serial(Optional = true)]
        [Editable(MultiLine = false)]
        public string Name
        {
            get => p_name;

            set
            {
                // Null is rejected, and assigning the current name again raises no NameChanged.
                if (value == null) throw new ArgumentNullException(nameof(value));
                if (p_name != value)
                {
                    p_name = value;
                    NameChanged?.Invoke(this, EventArgs.Empty);
                }
            }            
        }

        /// <summary>
        /// Disabled stages are filtered out by GeneratorProgress.GetCommands, so they produce no
        /// commands at all.
        /// </summary>
        [Serial(Optional = true, DefaultValue = true)]
        public bool IsEnabled { get; set; } = true;

        protected GeneratorStage()
        {
            // Goes through the setter, so the default name is the concrete subclass's type name;
            // no handler can be attached yet, so the event reaches nobody.
            Name = this.GetType().Name;
        }

        protected GeneratorCommand.AddPart AddPart(PartRules part, IntVector2D loc, int rot, bool noError = false,
            bool replaceExisting = false, bool autoDoors = true)
        {
            return new GeneratorCommand.AddPart(part, loc, rot, noError, replaceExisting, autoDoors);
        }

        /// <summary>
        /// Yields one AddPart per border cell of a rectangle that is innerWidth+2 parts wide and
        /// innerHeight+2 tall, stepping by the rotated part size. With a 1x1 part at (0,0),
        /// innerWidth 2 and innerHeight 1, the top gives 4 parts, the left 2, the bottom 3 and the
        /// right 1: 10 parts in all, each border cell once. addDoor is passed on as the command's
        /// autoDoors flag.
        /// </summary>
        protected IEnumerable<GeneratorCommand.AddPart> AddHollowRect(int startX, int startY, int innerWidth,
            int innerHeight, PartRules part, int rot, bool noError = false,
            bool replaceExisting = false, bool addDoor = true)
        {
            // Because this is an iterator, GetSize only runs when the sequence is first
            // enumerated, not when the method is called.
            var partSize = part.GetSize(rot);
            
            // ===
            // Top edge
            // ===
            for (var x = 0; x < innerWidth + 2; x++)
                yield return AddPart(part, new IntVector2D(startX + (x * partSize.X), startY), rot, noError, replaceExisting, addDoor);
            // ===
            // Left edge
            // ===
            for (var y = 1; y < innerHeight + 2; y++)
                yield return AddPart(part, new IntVector2D(startX, startY + (y * partSize.Y)), rot, noError, replaceExisting, addDoor);
            // ===
            // Bottom edge
            // ===
            for (var x = 1; x < innerWidth + 2; x++)
                yield return AddPart(part, new IntVector2D(startX + (x * partSize.X), startY + ((innerHeight + 1) * partSize.Y)), rot, noError, replaceExisting, addDoor);
            // ===
            // Right edge
            // ===
            for (var y = 1; y < innerHeight + 1; y++)
                yield return AddPart(part, new IntVector2D(startX + ((innerWidth + 1) * partSize.X), startY + (y * partSize.Y)), rot, noError, replaceExisting, addDoor);
        }

        protected GeneratorCommand.RemovePart RemovePart(Part part)
        {
            return new GeneratorCommand.RemovePart(part);
        }

        protected GeneratorCommand.AddDoor AddDoor(DoorRules door, DoorLocation doorLoc)
        {
            return new GeneratorCommand.AddDoor(door, doorLoc);
        }

        protected GeneratorCommand.RemoveDoor RemoveDoor(DoorLocation doorLoc)
        {
            return new GeneratorCommand.RemoveDoor(doorLoc);
        }

        /// <summary>
        /// GeneratorProgress pulls these commands lazily and executes each one before asking for
        /// the next, so code after a yield sees the ship with that command applied.
        /// </summary>
        public abstract IEnumerable<GeneratorCommand> Generate(Ship currentShip, Rand rand);
    }

    internal static class Extensions
    {
        public static GeneratorCommand.Multiple ToMultiple<T>(this IEnumerable<T> commands, bool executeAsOne = false)
            where T : GeneratorCommand
        {
            return new GeneratorCommand.Multiple(commands, executeAsOne);
        }

        /// <summary>
        /// Returns max without consuming a random value whenever max is not greater than min, e.g.
        /// SafeRange(5, 5) and SafeRange(7, 3) give 5 and 3.
        /// </summary>
        public static int SafeRange(this Rand rand, int min, int max)
        {
            if (rand == null) throw new ArgumentNullException(nameof(rand));
            return max > min ? rand.Int32(min, max) : max;
        }
    }

    /// <summary>
    /// With only a private constructor, the nested command classes are the only possible
    /// subclasses, and each of them matches one ICommandExecutor overload.
    /// </summary>
    internal abstract class GeneratorCommand
    {
        public class Multiple : GeneratorCommand
        {
            /// <summary>
            /// The sequence is stored as given, not copied, so a lazy sequence is enumerated again
            /// on every GetAllCommands or Execute.
            /// </summary>
            private readonly IEnumerable<GeneratorCommand> _commands;
            private readonly bool _executeAsOne;
            
            public Multiple([NotNull] IEnumerable<GeneratorCommand> commands, bool executeAsOne = false)
            {
                _commands = commands;
                _executeAsOne = executeAsOne;
            }

            /// <summary>
            /// When executeAsOne is set, the group is returned as one item and counts as one
            /// generator step. Otherwise nested groups are expanded recursively into single
            /// commands.
            /// </summary>
            public override IEnumerable<GeneratorCommand> GetAllCommands()
            {
                if (_executeAsOne)
                    yield return this;
                else foreach (var command in _commands)
                        foreach (var com in command.GetAllCommands())
                            yield return com;
            }

            /// <summary>
            /// Runs the children in order against the same executor; nested groups recurse through
            /// their own Execute.
            /// </summary>
            public override void Execute(ICommandExecutor executor)
            {
                foreach (var command in _commands)
                    command.Execute(executor);
            }
        }

        public class AddPart : GeneratorCommand
        {
            public readonly PartRules Part;
            public readonly IntVector2D Location;
            public readonly int Rotation;
            public readonly bool NoError;
            public readonly bool ReplaceExisting;
            public readonly bool AutoDoors;

            public AddPart(PartRules part, IntVector2D location, int rotation, bool noError, bool replaceExisting, bool autoDoors = true)
            {
                if (part == null) throw new ArgumentNullException(nameof(part));

                Part = part;
                Location = location;
                Rotation = rotation;
                NoError = noError;
                ReplaceExisting = replaceExisting;
                AutoDoors = autoDoors;
            }

            public override void Execute(ICommandExecutor executor)
            {
                if (executor == null) throw new ArgumentNullException(nameof(executor));
                executor.ExecuteCommand(this);
            }
        }

        public class RemovePart : GeneratorCommand
        {
            public readonly IntVector2D PartLoc;

            /// <summary>
            /// Only the part's location is kept, so at execution the executor removes whatever
            /// blueprint part is at that location then.
            /// </summary>
            public RemovePart([NotNull] CommonBasePart part)
            {
                if (part == null) throw new ArgumentNullException(nameof(part));
                PartLoc = part.Location;
            }

            public override void Execute(ICommandExecutor executor)
            {
                if (executor == null) throw new ArgumentNullException(nameof(executor));
                executor.ExecuteCommand(this);
            }
        }

        public class AddDoor : GeneratorCommand
        {
            public readonly DoorRules Door;
            public readonly DoorLocation DoorLoc;

            public AddDoor(DoorRules door, DoorLocation doorLoc)
            {
                Door = door;
                DoorLoc = doorLoc;
            }

            public override void Execute(ICommandExecutor executor)
            {
                if (executor == null) throw new ArgumentNullException(nameof(executor));
                executor.ExecuteCommand(this);
            }
        }

        public class RemoveDoor : GeneratorCommand
        {
            public readonly DoorLocation DoorLoc;

            public RemoveDoor(DoorLocation doorLoc)
            {
                DoorLoc = doorLoc;
            }

            public override void Execute(ICommandExecutor executor)
            {
                if (executor == null) throw new ArgumentNullException(nameof(executor));
                executor.ExecuteCommand(this);
            }
        }

        /// <summary>
        /// Double dispatch: each command's Execute picks the overload for its own type, so a new
        /// command type needs a new overload here.
        /// </summary>
        public interface ICommandExecutor
        {
            void ExecuteCommand(AddPart cmd);
            void ExecuteCommand(RemovePart cmd);
            void ExecuteCommand(AddDoor cmd);
            void ExecuteCommand(RemoveDoor cmd);
        }

        public abstract void Execute(ICommandExecutor executor);

        /// <summary>
        /// A plain command flattens to itself; only Multiple overrides this.
        /// </summary>
        public virtual IEnumerable<GeneratorCommand> GetAllCommands()
        {
            yield return this;
        }

        private GeneratorCommand() { }
    }
}
