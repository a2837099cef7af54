/*
 * Holds the settings for an ammo converter component: source and target storage names, a quantity
 * for each that defaults to 1, and an Interval. Every field takes part in serialization and
 * portable hashing. Each AmmoConverter it creates receives both the part and this rules object.
 */
using System;
using System.Collections.Generic;
using Halfling.PortableHashing;
using Halfling.Serialization;
using Halfling.Timing;
using ZennoVik.Ships.Rendering;

namespace ZennoVik.Ships.Parts.Ammo
{
    [ReflectivePortableHashable]
    [ReflectiveSerializable(Explicit = true)]
    internal class AmmoConverterRules : PartComponentRules
    {
        #region FromStorage
        [Serial(Optional = true)]
        [PortableHash]
        public string FromStorage;
        #endregion

        #region ToStorage
        [Serial(Optional = true)]
        [PortableHash]
        public string ToStorage;
        #endregion

        #region FromQuantity
        [Serial(Optional = true, DefaultValue = 1)]
        [PortableHash]
        public int FromQuantity;
        #endregion

        #region ToQuantity
        [Serial(Optional = true, DefaultValue = 1)]
        [PortableHash]
        public int ToQuantity;
        #endregion

        #region Interval
        /// <summary>
        /// Interval is the only field here not marked Optional and has no default value.
        /// </summary>
        [Serial]
        [PortableHash]
        public Time Interval;
        #endregion

        /// <summary>
        /// The only type yielded is AmmoConverter, which matches what CreateComponent builds.
        /// </summary>
        public override IEnumerable<Type> ComponentTypes
        {
            get { yield return typeof(AmmoConverter); }
        }
        public override PartComponent CreateComponent(Part part)
        {
            return new AmmoConverter(part, this);
        }
    }
}
