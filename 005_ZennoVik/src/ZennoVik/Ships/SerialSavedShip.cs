/*
 * Holds a saved ship's file path for serialization, loads the ship from that file on its first
 * request and caches it, and through an implicit conversion can be passed wherever a Ship is
 * expected.
 */
using Halfling;
using Halfling.IO;
using Halfling.Serialization;


namespace ZennoVik.Ships
{
    [ReflectiveSerializable(Explicit = true)]
    class SerialSavedShip
    {
        /// <summary>
        /// Only the path is serialized and the cached ship is not, so a deserialized instance loads
        /// the file again on first use.
        /// </summary>
        [Serial(Alias = "")]
        public AbsolutePath Filepath { get; private set; }
        Ship _cachedShip;


        public SerialSavedShip(AbsolutePath filepath)
        {
            if (filepath == null)
                throw new System.ArgumentNullException("filepath");
            Filepath = filepath;
        }


        public Ship GetShipBlueprints()
        {
            if (_cachedShip == null)
                _cachedShip = Ship.Load(ShipRules.Player, (string)(Path)Filepath, 0, true, false, false);
            return _cachedShip;
        }


        public static implicit operator Ship(SerialSavedShip sss)
        {
            return sss.GetShipBlueprints();
        }
    }
}
