using System;
using Halfling.Serialization;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;
using ZennoVik.Game.Campaign;

namespace ZennoVik.Game
{
	/// <summary>
	/// Provides serialization for GameModeManagers.
	/// </summary>
	[DefaultSerializer]
	class GameModeManagerSerializer : IGenericSerializer, IGenericDeserializer
	{
		/// <summary>
		/// The different classes of GameModeManager.
		/// </summary>
		public enum GameModeClass : byte
		{
			None = 0,
			Campaign
		}


		
		/// <summary>
		/// Constructs a game mode manager serializer.
		/// </summary>
		public GameModeManagerSerializer() {}



		/// <summary>
		/// Returns whether or not objects of a type can be written by this serializer.
		/// </summary>
		public bool CanWrite(Type type)
		{
			return type == typeof(GameModeManager);
		}

		/// <summary>
		/// Writes an object to a writer.
		/// </summary>
		public void Write(GenericSerialWriter writer, object obj, Type type,
		                  ProgressTracker progressTracker)
		{
			GameModeClass gmc;

			if (obj == null)
				gmc = GameModeClass.None;
			else if (obj.GetType() == typeof(CampaignModeManager))
				gmc = GameModeClass.Campaign;
			else
				throw new NotSupportedException(
					"Unknown GameModeManager class '" + obj.GetType() + "'.");

			writer.Write("Class", gmc);

			if (obj != null)
				writer.Write(obj);
		}

		/// <summary>
		/// Returns whether or not objects of a type can be read by this serializer.
		/// </summary>
		public bool CanRead(Type type)
		{
			return type == typeof(GameModeManager);
		}

		/// <summary>
		/// Reads an object from a reader.
		/// </summary>
		public object Read(GenericSerialReader reader, Type type,
		                   ProgressTracker progressTracker)
		{
			var gmc = reader.Read<GameModeClass>("Class");
			switch (gmc)
			{
				case GameModeClass.None:
					return null;
				case GameModeClass.Campaign:
					return reader.Read<CampaignModeManager>();
				default:
					throw new NotSupportedException(
						"Unknown GameModeClass '" + gmc + "'.");
			}
		}
	}
}
