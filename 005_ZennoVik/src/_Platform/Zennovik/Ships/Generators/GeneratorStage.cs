/*
 * Base for the steps of a ship-generation process: each concrete stage turns the current ship and
 * a random source into a sequence of GeneratorCommand objects, usually built with the protected
 * factory helpers here. Each stage also carries an editable, serialized Name and an IsEnabled
 * flag. GetAllGeneratorStageTypes finds every concrete stage type by reflection over the
 * assemblies loaded in the current domain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Halfling.Developer.Editing;
using Halfling.Geometry;
using Halfling.Random;
using Halfling.Serialization;
using ZennoVik.Ships.Parts;
using ZennoVik.Ships.Parts.Doors;

namespace ZennoVik.Ships.Generators
{
    /// <summary>
    /// Represents part of a Ship generation process.
    /// </summary>
    [ReflectiveSerializable(Explicit = true)]
    [ExplicitEditable]
    internal abstract class GeneratorStage
    {
        public event EventHandler<EventArgs> NameChanged;

        private string p_name;

        [Editable(MultiLine = false)]
        [Serial(Optional = true)]
        public string Name
        {
            get
            {
                return p_name;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }
                // NameChanged fires only on a real change, so assigning the same string again
                // raises nothing.
                if (p_name != value)
                {
                    p_name = value;
                    InvokeNameChanged();
                }
            }
        }

        [Serial(Optional = true, DefaultValue = true)]
        public bool IsEnabled
        {
            get
            {
                return p_isEnabled;
            }
            set
            {
                p_isEnabled = value;
            }
        }
        private bool p_isEnabled = true;

        protected GeneratorStage()
        {
            // Uses the runtime subclass's type name, not GeneratorStage; no handlers can be
            // attached yet, so the event raised here reaches nobody.
            this.Name = this.GetType().Name;
        }

        public abstract IEnumerable<GeneratorCommand> Generate(Ship currentShip, IRand rand);

        public static IEnumerable<Type> GetAllGeneratorStageTypes()
        {
            foreach (Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                // IsSubclassOf also matches indirect subclasses and excludes GeneratorStage
                // itself; the abstract filter drops intermediate bases, so each yielded type is
                // concrete. Nothing is scanned until the result is enumerated.
                foreach (Type t in asm.GetTypes().Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(GeneratorStage))))
                {
                    yield return (t);
                }
            }
        }

        protected GeneratorCommand.AddPart AddPart(PartRules part, IntVector2D loc, int rot, bool noError = false, bool replaceExisting = false, bool autoDoors = true)
        {
            return new GeneratorCommand.AddPart(part, loc, rot, noError, replaceExisting, autoDoors);
        }

        /// <summary>
        /// Emits the ring of parts around an innerWidth by innerHeight gap, lazily. Example with a
        /// 1x1 part at (0,0), innerWidth 2, innerHeight 1: top row (0,0)-(3,0), left column
        /// (0,1),(0,2), bottom row (1,2)-(3,2), right column (3,1), ten parts in all, the perimeter
        /// of a 4x3 rectangle. addDoor is passed on as autoDoors.
        /// </summary>
        protected IEnumerable<GeneratorCommand.AddPart> AddHollowRect(int startX, int startY, int innerWidth, int innerHeight, PartRules part, int rot, bool noError = false, bool replaceExisting = false, bool addDoor = true)
        {
            // Offsets are multiples of the rotated part size, so loop indices count parts rather
            // than grid cells.
            var partSize = part.GetSize(rot);

            for (int x = 0; x < innerWidth + 2; x++)
            {
                yield return AddPart(part, new IntVector2D(startX + (x * partSize.X), startY), rot, noError, replaceExisting, addDoor);
            }
            for (int y = 1; y < innerHeight + 2; y++)
            {
                yield return AddPart(part, new IntVector2D(startX, startY + (y * partSize.Y)), rot, noError, replaceExisting, addDoor);
            }
            // The bottom row starts at 1 and the right column stops before innerHeight+1 because
            // the left column already placed the bottom-left corner and the rows placed both right
            // corners, so no position is emitted twice.
            for (int x = 1; x < innerWidth + 2; x++)
            {
                yield return AddPart(part, new IntVector2D(startX + (x * partSize.X), startY + ((innerHeight + 1) * partSize.Y)), rot, noError, replaceExisting, addDoor);
            }
            for (int y = 1; y < innerHeight + 1; y++)
            {
                yield return AddPart(part, new IntVector2D(startX + ((innerWidth + 1) * partSize.X), startY + (y * partSize.Y)), rot, noError, replaceExisting, addDoor);
            }
        }

        protected GeneratorCommand.RemovePart RemovePart(Part part)
        {
            return new GeneratorCommand.RemovePart(part);
        }

        protected GeneratorCommand.AddDoor AddDoor(DoorLocation doorLoc)
        {
            return new GeneratorCommand.AddDoor(doorLoc);
        }

        protected GeneratorCommand.RemoveDoor RemoveDoor(DoorLocation doorLoc)
        {
            return new GeneratorCommand.RemoveDoor(doorLoc);
        }

        private void InvokeNameChanged()
        {
            // Copying the delegate first means an unsubscribe between the null check and the call
            // cannot leave a null to invoke.
            EventHandler<EventArgs> handler = this.NameChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
