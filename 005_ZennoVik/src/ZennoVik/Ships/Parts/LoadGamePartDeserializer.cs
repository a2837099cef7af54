namespace ZennoVik.Ships.Parts {
	using System;
	using System.Collections.Generic;
	using Halfling.Serialization;
	using Halfling.Serialization.Generic;

	// Reads game in progress data for Part instances which are either seen as null,
	// or the head of a string of CrewmanLink linked-list entries.
	internal class LoadGamePartDeserializer : IGenericDeserializer {
		private readonly Dictionary<int, Part> _partsById = new Dictionary<int, Part>();

		public bool CanRead(Type type) {
			return type == typeof(Part);
		}

		public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker) {
			int id = reader.Read<int>("UniqueID");
			if(id == int.MaxValue) {
				// We only write this for nulls:
				return null;
			} else {
				Part part;
				if(!_partsById.TryGetValue(id, out part)) {
					part = new Part(reader, id, _partsById);
				}
				return part;
			}
		}
	}
}
