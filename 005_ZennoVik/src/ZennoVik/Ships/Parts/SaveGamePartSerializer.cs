namespace ZennoVik.Ships.Parts {
	using System;
	using System.Collections.Generic;
	using Halfling.Serialization;
	using Halfling.Serialization.Generic;

	// Writes header part instances for game in progress start, serial linked-list entries for crew links,
	// and nulls for parts no crew are present on.
	// These are used to deserialize the crew map.
	internal class SaveGamePartSerializer : IGenericSerializer {
		private readonly Dictionary<Part, int> _idsByPart = new Dictionary<Part, int>();

		public bool CanWrite(Type type) {
			return type == typeof(Part);
		}

		public void Write(GenericSerialWriter writer, object obj, Type type, ProgressTracker progressTracker) {
			var part = (Part)obj;

			if(part != null) {
				int id;
				if(!_idsByPart.TryGetValue(part, out id)) {
					id = int.MinValue + _idsByPart.Count;
					_idsByPart.Add(part, id);

					writer.Write("UniqueID", id);

					// This will only serialize any non-null linked CrewmanLink structs.
					writer.Write(part, WriteFlags.ForceInline, progressTracker);
				} else {
					// Since we've already serialized the "header" for this part's links, we can just
					// reference it in the tile based on its unique ID to support nonlinear structures.
					writer.Write("UniqueID", id);
				}
			} else {
				// We use int.MaxValue as the canonical "null part" ID since the main unique ID
				// generator for this context counts up from int.MinValue.
				writer.Write("UniqueID", int.MaxValue);
			}
		}
	}
}
