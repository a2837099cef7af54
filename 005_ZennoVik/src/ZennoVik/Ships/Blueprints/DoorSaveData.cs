/*
 * Records a door's rules ID string and its location as a serializable value. Equality and hashing
 * use both fields, so two records match only when both the ID and the location agree.
 */
using System;
using JetBrains.Annotations;
using Halfling.Serialization;
using ZennoVik.Ships.Parts.Doors;
namespace ZennoVik.Ships.Blueprints
{
    [ReflectiveSerializable(Explicit = true)]
    internal struct DoorSaveData: IEquatable<DoorSaveData>
    {
        /// <summary>
        /// Optional in serialization, so this may be null; equality and hashing both allow for
        /// that.
        /// </summary>
        [Serial(Optional = true)]
        public string IDString;
        [Serial(Alias = "")]
        public DoorLocation Location;

        public DoorSaveData([NotNull] CommonBaseDoor door)
        {
            if (door == null)
                throw new ArgumentNullException("door");
            IDString = door.Rules.IDString;
            Location = door.Location;
        }

        public bool Equals(DoorSaveData other)
        {
            return string.Equals(IDString, other.IDString) && Location.Equals(other.Location);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            return obj is DoorSaveData && Equals((DoorSaveData)obj);
        }

        public override int GetHashCode()
        {
            unchecked {
                // A null IDString adds 0, so the hash is just Location's hash. Otherwise the ID
                // hash is multiplied by 397 and XORed with it, and unchecked lets that product
                // wrap instead of throwing.
                return ((IDString != null ? IDString.GetHashCode() : 0)*397)^Location.GetHashCode();
            }
        }

        public static bool operator==(DoorSaveData dsd1, DoorSaveData dsd2)
        {
            return dsd1.Equals(dsd2);
        }

        public static bool operator!=(DoorSaveData dsd1, DoorSaveData dsd2)
        {
            return !dsd1.Equals(dsd2);
        }
    }
}
