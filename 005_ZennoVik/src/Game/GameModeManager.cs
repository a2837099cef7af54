using System;
using Halfling;
using Halfling.Network;
using Halfling.Network.Rpc;
using Halfling.Serialization;
using Halfling.Serialization.Binary;
using Halfling.Serialization.Generic;

namespace ZennoVik.Game
{
	/// <summary>
	/// Manages game-mode-specific state, e.g., adding the player's starting ship for
	/// campaign mode.
	/// </summary>
	abstract class GameModeManager : IGenericSerializable
	{
		readonly bool _initializeModeState;

		/// <summary>
		/// Gets the game state.
		/// </summary>
		public GameState GameState { get; private set; }

		/// <summary>
		/// Gets the game root.
		/// </summary>
		public GameRoot GameRoot { get { return GameState.GameRoot; } }

		/// <summary>
		/// Gets the rpc manager for this game mode manager.
		/// </summary>
		public RpcManager RpcManager { get; private set; }

		/// <summary>
		/// Gets the RpcReflector to receive game-mode-specific Rpc messages.
		/// </summary>
		public RpcReflector RpcReflector { get; private set; }



		/// <summary>
		/// Creates a game mode manager.
		/// </summary>
		protected GameModeManager()
		{
			_initializeModeState = true;
		}

		/// <summary>
		/// Deserializes a mode manager.
		/// </summary>
		/// <exception cref="ArgumentNullException">reader is null.</exception>
		protected GameModeManager(GenericSerialReader reader)
		{
			#region Contracts

			if (reader == null)
				throw new ArgumentNullException("reader");

			#endregion

			reader.ReflectiveRead(this, false);
		}



		/// <summary>
		/// Writes the contents of this mode manager to a serializer.
		/// </summary>
		/// <param name="writer">The object to which the contents will be written.</param>
		/// <param name="pt">An object that tracks progress through complex writes.</param>
		/// <exception cref="ArgumentNullException">writer is null.</exception>
		public virtual void WriteTo(GenericSerialWriter writer, ProgressTracker pt = null)
		{
			#region Preconditions

			if (writer == null)
				throw new ArgumentNullException("writer");

			#endregion

			writer.ReflectiveWrite(this);
		}

		/// <summary>
		/// Sets the game state and messenger to be used.
		/// </summary>
		/// <param name="gameState">The game state.</param>
		/// <param name="mes">The messenger being used.</param>
		/// <exception cref="ArgumentNullException">gameState or mes is null.</exception>
		/// <exception cref="InvalidOperationException">
		/// The game state has already been set.</exception>
		public void SetGameState(GameState gameState, Messenger mes)
		{
			#region Preconditions

			if (gameState == null)
				throw new ArgumentNullException("gameState");
			if (mes == null)
				throw new ArgumentNullException("mes");
			if (GameState != null)
				throw new InvalidOperationException("The GameState has already been set.");

			#endregion

			GameState = gameState;

			// Open rpc channel.
			IChannel rpcChannel = mes.GetMulticastSplitter().OpenChannel(
				(byte)Networking.MulticastChannelType.Rpc);
			RpcManager = new RpcManager(mes, rpcChannel, gameState.GameRoot.RpcSerializer,
			                            gameState.IsServer, aliasSize: AliasSize.One);
			RpcReflector = new RpcReflector(RpcManager, this);

			OnGameStateSet();

			if (_initializeModeState)
				InitializeModeState();
		}

		/// <summary>
		/// Invoked when the game state has been set.
		/// </summary>
		protected virtual void OnGameStateSet() {}

		/// <summary>
		/// Initializes mode state information.
		/// </summary>
		protected abstract void InitializeModeState();
	}
}
