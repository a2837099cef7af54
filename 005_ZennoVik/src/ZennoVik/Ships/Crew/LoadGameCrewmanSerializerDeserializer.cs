/*
 * Saves and loads Crewman references so that each crewman's body is written once and repeated
 * references share one instance. The writer assigns ids and writes the id before the body, and the
 * reader maps ids back to instances. Int32.MaxValue stands for null on both sides.
 */
namespace ZennoVik.Ships.Crew {
	using System;
	using System.Collections.Generic;
	using H = Halfling;
	using HS = Halfling.Serialization;
	using HSG = Halfling.Serialization.Generic;

	internal class LoadGameCrewmanDeserializer : HSG.IGenericDeserializer {
		private readonly Dictionary<int, Crewman> _crewById = new Dictionary<int, Crewman>();

		public bool CanRead(Type type) {
			return type == typeof(Crewman);
		}
		public object Read(HSG.GenericSerialReader reader, Type type, HS.ProgressTracker progressTracker) {
			int id = reader.Read<int>("UniqueID");
			// Int32.MaxValue is the writer's null marker.
			if (id != Int32.MaxValue) {
				Crewman crew;
				if (!_crewById.TryGetValue(id, out crew)) {
					// An unseen id means the body follows. The constructor reads it and is given
					// the shared map.
					crew = new Crewman(reader, id, _crewById);
				}
				return crew;
			}// else return null
			return null;
		}
	} // LoadGameCrewmanDeserializer

	// Serializes each crewman once; later references to the same crewman only write its id.
	internal class SaveGameCrewmanSerializer : HSG.IGenericSerializer {
		private readonly Dictionary<Crewman, int> _idsByCrewman = new Dictionary<Crewman, int>();

		public bool CanWrite(Type type) {
			return type == typeof(Crewman);
		}
		public void Write(HSG.GenericSerialWriter writer, object obj, Type type, HS.ProgressTracker progressTracker) {
			var crewman = (Crewman)obj;
			if (crewman != null) {
				int id;
				if (_idsByCrewman.TryGetValue(crewman, out id)) {
					writer.Write("UniqueID", id);
				} else {
					// Ids count up from Int32.MinValue: the first crewman gets MinValue, the
					// second MinValue + 1.
					id = Int32.MinValue + _idsByCrewman.Count; // these *mostly* shouldn't collide
					_idsByCrewman.Add(crewman, id);
					// Write it here.
					writer.Write("UniqueID", id);
					writer.Write(crewman, HS.WriteFlags.AllowRecursion, progressTracker);
				}
			} else writer.Write("UniqueID", Int32.MaxValue);
		}
	} // SaveGameCrewmanSerializer
} // ZennoVik.Ships.Crew
