/*
 * Serializer hooks for saved games. Ships are written in full once and afterwards only by a
 * numeric ID, so a ship referenced from several places, or in a cycle, reads back as one object.
 * Ship rules are read normally and recorded by their ID in a table supplied by the caller.
 */
using System;
using System.Collections.Generic;
using Halfling.Serialization.Generic;
using ZennoVik.Ships.Parts;

namespace ZennoVik.Ships
{
	internal class LoadGameShipDeserializer : IGenericDeserializer
	{
		private readonly Dictionary<int, Ship> _shipsById = new Dictionary<int, Ship>();

		public bool CanRead(Type type)
		{
			return type == typeof (Ship);
		}

		public object Read(GenericSerialReader reader, System.Type type, Halfling.Serialization.ProgressTracker progressTracker)
		{
			// int.MaxValue marks a null ship; any other ID is looked up, so a ship already read is
			// returned again rather than rebuilt, and a new one receives the shared table.
			int id = reader.Read<int>("UniqueID");
			if (id != int.MaxValue)
			{
				Ship ship;
				if (!_shipsById.TryGetValue(id, out ship))
				{
					ship = new Ship(reader, id, _shipsById);
				}
				return ship;
			}
			return null;
		}
	}

	internal class SaveGameShipSerializer : IGenericSerializer
	{
		private readonly Dictionary<Ship, int> _idsByShip = new Dictionary<Ship, int>();

		public bool CanWrite(System.Type type)
		{
			return type == typeof (Ship);
		}

		public void Write(GenericSerialWriter writer, object obj, Type type, Halfling.Serialization.ProgressTracker progressTracker)
		{
			var ship = (Ship) obj;
			if (ship != null)
			{
				int id;
				if (_idsByShip.TryGetValue(ship, out id))
				{
					writer.Write("UniqueID", id);
				}
				else
				{
					// IDs count up from int.MinValue: the first ship gets int.MinValue, the second
					// int.MinValue + 1, staying far below the int.MaxValue null marker.
					id = int.MinValue + _idsByShip.Count;
					_idsByShip.Add(ship, id);
					writer.Write("UniqueID", id); // we write out id first so that we can a have circular reference between rule and part
					// Bypassing generic serializers writes the ship's own fields instead of
					// entering this method again for the same object.
					writer.Write(ship, Halfling.Serialization.WriteFlags.IgnoreGenericSerializers, progressTracker);
				}
			}
			else
			{
				writer.Write("UniqueID", int.MaxValue);
			}
		}
	}

	/// <summary>
	/// The cheating, lazy way of serializing ship rules.
	/// </summary>
	internal class ShipRulesDeserializer : IGenericDeserializer
	{
		private readonly System.Collections.Generic.IDictionary<string, ShipRules> _rulesById;

		public ShipRulesDeserializer(System.Collections.Generic.IDictionary<string, ShipRules> rulesById)
		{
			if (rulesById == null)
			{
				throw new ArgumentNullException("rulesById");
			}
			_rulesById = rulesById;
		}

		public bool CanRead(Type type)
		{
			return type == typeof (ShipRules);
		}

		public object Read(GenericSerialReader reader, System.Type type, Halfling.Serialization.ProgressTracker progressTracker)
		{
			// Bypasses generic serializers so this deserializer is not called again for the same
			// object.
			var rules = reader.Read<ShipRules>(Halfling.Serialization.ReadFlags.IgnoreGenericSerializers, progressTracker);
			_rulesById.Add(rules.ID, rules);
			return rules;
		}
	}
}
