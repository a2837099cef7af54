namespace ZennoVik.Ships.Parts {
	using System;
	using Halfling.Serialization;
	using Halfling.Serialization.Generic;

	// Writes out a ShipRules + PartRules ID string pair, or just a PartRules ID string, to identify a specific
	// PartRules instance. Can deserialize either those two strings against live data to find the PartRules instance,
	// or can be initialized with a specific ship rules to deserialize against instead.

	internal class PartRulesReferenceSerializer : IGenericSerializer, IGenericDeserializer {
		private readonly ShipRules _shipRules;

		public PartRulesReferenceSerializer(ShipRules shipRules) {
			_shipRules = shipRules;
		}

		public bool CanWrite(Type type) {
			return type == typeof(PartRules);
		}

		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker) {
			var partRules = (PartRules)obj;

			if(_shipRules == null) {
				writer.Write("ShipRules", partRules.ShipRules.ID);
				writer.Write("PartRules", partRules.IDString);
			} else {
				writer.Write(partRules.IDString);
			}
		}

		public bool CanRead(Type type) {
			return type == typeof(PartRules);
		}

		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker) {
			if(_shipRules == null) {
				string shipRulesID = reader.Read<string>("ShipRules");
				string partRulesID = reader.Read<string>("PartRules");

				var shipRules = ZennoVikApp.Rules.GetShipRules(shipRulesID);
				return shipRules.GetPartByID(partRulesID);
			} else {
				string partRulesID = reader.Read<string>();
				return _shipRules.GetPartByID(partRulesID);
			}
		}
	}
}
