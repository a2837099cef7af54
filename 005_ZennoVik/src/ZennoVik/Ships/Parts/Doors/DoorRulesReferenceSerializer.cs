/*
 * Writes DoorRules as ID references rather than their contents and resolves them back on read.
 * Without a ShipRules it stores named ship and door IDs; with one it stores only an unnamed door
 * ID, so serializing and deserializing must use matching constructors.
 */
using System;
using ZennoVik.Ships;
using Halfling.Serialization;
using Halfling.Serialization.Generic;

namespace ZennoVik.Ships.Parts.Doors {
	internal class DoorRulesReferenceSerializer : IGenericSerializer, IGenericDeserializer {

		/// <summary>
		/// Null means each value carries its own ship ID, which is looked up through
		/// ZennoVikApp.Rules on read.
		/// </summary>
		private readonly ShipRules _shipRules;

		public DoorRulesReferenceSerializer(ShipRules shipRules) {
			this._shipRules = shipRules;
		}

		#region IGenericSerializer Members

		public bool CanWrite(Type type) {
			return type == typeof(DoorRules);
		}
		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker) {

			var rules = (DoorRules) obj;

			if(_shipRules == null) {
				writer.Write("ShipRules", rules.ShipRules.ID);
				writer.Write("DoorRules", rules.IDString);
			} else {
				writer.Write(rules.IDString);
			}

		}

		#endregion

		#region IGenericDeserializer Members

		public bool CanRead(Type type) {
			return type == typeof(DoorRules);
		}
		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker) {
			if(_shipRules == null) {
				string shipID = reader.Read<string>("ShipRules");
				string doorID = reader.Read<string>("DoorRules");
				ShipRules shipRules = ZennoVikApp.Rules.GetShipRules(shipID);
				return shipRules.GetDoorByID(doorID);
			} else {
				// This unnamed read mirrors the single unnamed write in Write.
				string doorID = reader.Read<string>();
				return _shipRules.GetDoorByID(doorID);
			}
		}

		#endregion
	}
}
