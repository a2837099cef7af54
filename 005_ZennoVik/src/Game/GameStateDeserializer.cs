using System;
using System.IO;
using Halfling;
using Halfling.Network;
using Halfling.Network.Rpc;
using Halfling.Serialization;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;
using ZennoVik.Networking;

namespace ZennoVik.Game
{
	/// <summary>
	/// Aids in the deserialization of GameStates.
	/// </summary>
	class GameStateDeserializer : IGenericDeserializer, IBinaryDeserializer
	{
		readonly NetworkMessenger _messenger;
		readonly bool _isServer;



		/// <summary>
		/// Constructs a game state deserializer.
		/// </summary>
		/// <param name="messenger">The network messenger being used.</param>
		/// <param name="isServer">Whether or not the current player is the server.</param>
		/// <exception cref="ArgumentNullException">messenger is null.</exception>
		public GameStateDeserializer(NetworkMessenger messenger, bool isServer)
		{
			#region Preconditions

			if (messenger == null)
				throw new ArgumentNullException("messenger");

			#endregion

			_messenger = messenger;
			_isServer = isServer;
		}



		/// <summary>
		/// Returns whether or not objects of a type can be read by this serializer.
		/// </summary>
		public bool CanRead(Type type)
		{
			return type == typeof(GameState);
		}

		/// <summary>
		/// Reads an object from a reader.
		/// </summary>
		public object Read(GenericSerialReader reader, Type type,
		                   ProgressTracker progressTracker)
		{
			return new GameState(reader, _messenger, _isServer, forCampaignSave: false);
		}

		/// <summary>
		/// Reads an object from a reader.
		/// </summary>
		public object Read(BinarySerializer s, BinaryReader reader, Type type,
		                   ProgressTracker progressTracker)
		{
			bool forCampaignSave = reader.ReadBoolean();
			return new GameState(
				new BinarySerialReader(reader, s), _messenger, _isServer, forCampaignSave);
		}
	}
}
