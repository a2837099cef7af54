/*
 * Abstract base for ship orders that go through the generic serializer and carry their issuing
 * ship and two timestamps. A command is built either with a ship, where both times start at
 * Time.MaxValue, or from a reader. Subclasses supply the world points that orders chain from, the
 * ship points that act on the order, optional drawing and a fresh copy used by Clone. Only
 * GameTimeGiven is a serial field, so PlayerTimeGiven does not survive a save and load.
 */
using Halfling;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Timing;
using ZennoVik.Ships.Parts.Weapons;
using System;
using System.Collections.Generic;

namespace ZennoVik.Ships.Commands {
    [ReflectiveSerializable(Explicit = true)]
    [SerialBaseType(Explicit = true, TypeFieldName = "Type", ValueFieldName = "", AllowNull = true, NullTypeName = "None")]
    abstract class MicroCommand : IGenericSerializable, ICloneable<MicroCommand>, ICloneable {

        public Ship Ship { get; }

        public Time PlayerTimeGiven { get; set; }

        [Serial]
        public Time GameTimeGiven { get; set; }

        public abstract Vector2D NextCommandOrigin { get; }

        protected MicroCommand(Ship ship) {
            if(ship is null) {
                throw new ArgumentNullException(nameof(ship));
            }
            Ship = ship;
            PlayerTimeGiven = Time.MaxValue;
            GameTimeGiven = Time.MaxValue;
        }
        protected MicroCommand(GenericSerialReader reader) {
            if(reader is null) {
                throw new ArgumentNullException(nameof(reader));
            }
            // Ship is read by name before the reflective pass, matching the order WriteTo uses:
            // Write, then ReflectiveWrite.
            Ship = reader.Read<Ship>(nameof(Ship));
            // PlayerTimeGiven has no [Serial] attribute, so a loaded command gets MinValue instead
            // of the MaxValue set by the other constructor.
            PlayerTimeGiven = Time.MinValue;
            reader.ReflectiveRead(this);
        }

        public virtual bool IsValid() {
            return true;
        }
        /// <summary>
        /// By default a command never reports itself complete; subclasses override this with their
        /// own end condition.
        /// </summary>
        public virtual bool IsSatisfied() {
            return false;
        }
        public abstract IEnumerable<Vector2D> GetOriginsOnShip();

        public virtual void DrawUnderlay(IEnumerable<Vector2D> origins, float cameraScale, Color colorFactor) { }
        public virtual void DrawOverlay(IEnumerable<Vector2D> origins, float cameraScale, Color colorFactor) { }

        protected abstract MicroCommand CloneSubclass();

        public virtual void WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker) {
            if(writer is null) {
                throw new ArgumentNullException(nameof(writer));
            }
            writer.Write(nameof(Ship), Ship);
            writer.ReflectiveWrite(this, progressTracker);
        }

        public MicroCommand Clone() {
            // Subclass constructors reset both times to MaxValue, so the times are copied onto the
            // fresh instance afterwards.
            MicroCommand clone = CloneSubclass();
            clone.PlayerTimeGiven = PlayerTimeGiven;
            clone.GameTimeGiven = GameTimeGiven;
            return clone;
        }
        object ICloneable.Clone() {
            return Clone();
        }
    }
    abstract class MicroCommandContext {
        /// <summary>
        /// The private constructor lets only nested types derive from this class.
        /// </summary>
        private MicroCommandContext() { }
        public class PartContext : MicroCommandContext {
            public readonly Parts.Part Target;
            public PartContext(Parts.Part target) {
                if(target is null) {
                    throw new ArgumentNullException(nameof(target));
                }
                Target = target;
            }
        }
    }
}
