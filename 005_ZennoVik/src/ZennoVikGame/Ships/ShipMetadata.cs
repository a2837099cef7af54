/*
 * Ship component holding the ship's name and owning player index as RPC values that the server can
 * read and write. Both are serialized reflectively under fixed aliases. Renames requested over RPC
 * are checked against a file-name character filter and rejected by throwing. An accepted name
 * change is copied into Ship.Name with a "Ship: " prefix.
 */
using System;
using System.Linq;
using Halfling;
using Halfling.Gui;
using Halfling.Input;
using Halfling.Network.Rpc;
using Halfling.PortableMath;
using Halfling.Serialization;

namespace ZennoVik.Ships
{
    internal class ShipMetadata : ShipComponent
    {
        /// <summary>
        /// The alias fixes the stored field name, independent of the C# field name.
        /// </summary>
        [Serial(Alias = "ShipName", ForceReflective = true)]
        [RpcObject]
        private readonly RpcValue<string> p_shipName = new RpcValue<string>(RpcAccessibility.ServerReadWrite);

        [Serial(Alias = "PlayerIndex", ForceReflective = true)]
        [RpcObject]
        private readonly RpcValue<int> p_playerIndex = new RpcValue<int>(RpcAccessibility.ServerReadWrite);

        public ShipMetadata(string shipName, int playerIndex)
            : base(true)
        {
            if (shipName == null)
                throw new ArgumentNullException("shipName");

            // The handlers are attached after the initial value is set, so the constructor's name
            // passes through neither of them.
            this.ShipName.SetLocalValue(shipName);
            this.ShipName.ChangeRequested += OnShipNameChangeRequested;
            this.ShipName.Changed += this.OnShipNameChanged;
            this.PlayerIndex.SetLocalValue(playerIndex);
        }

        public static bool IsValidShipName(string shipName)
        {
            if (shipName == null)
                throw new ArgumentNullException("shipName");

            // Each character must pass the file-name filter, which returns '\0' for a rejected
            // character; an empty name passes, because All on no characters is true.
            return shipName.All(c => CharFilters.FileName(c) != '\0');
        }

        public RpcValue<string> ShipName { get { return p_shipName; } }
        public RpcValue<int> PlayerIndex { get { return p_playerIndex; } }

        private static void OnShipNameChangeRequested(object sender, RpcValueChangeRequestedEventArgs<string> e)
        {
            // Throwing here is how an invalid requested name is refused.
            if (!IsValidShipName(e.NewValue))
                throw new InvalidOperationException("Ship name '" + e.NewValue + "' is not a valid ship name.");
        }

        private void OnShipNameChanged(object sender, ValueChangedEventArgs<string> e)
        {
            // For example, a new name "Scout" sets Ship.Name to "Ship: Scout".
            this.Ship.Name = "Ship: " + e.NewValue;
        }
    }
}
