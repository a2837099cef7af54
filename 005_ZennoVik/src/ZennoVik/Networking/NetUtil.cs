/*
 * Sets up both sides of a network game. The static constructor hashes the rules once and builds a
 * join token for each supported mode, and GetJoinToken picks between them. A client calls
 * ConnectTo, which serializes the token into the connection message and then waits behind a
 * connecting dialog. OnConnectTo takes the result, reads the game mode from the reply, checks it
 * against the expected mode and pushes the loaded game state. Host opens networking for incoming
 * peers, the accept and deny helpers answer requests, and Shutdown keeps messages pumping behind a
 * status dialog until networking stops.
 */
using Halfling;
using Halfling.Network;
using Halfling.PortableHashing;
using Halfling.Serialization;
using ZennoVik.Game;
using ZennoVik.Menus;
using System;
using System.IO;
using System.Threading.Tasks;

namespace ZennoVik.Networking
{
    internal static class NetUtil
    {
        /// <summary>
        /// <see cref="JoinToken"/> for <see cref="GameMode.Campaign"/>.
        /// </summary>
        public static JoinToken CampaignJoinToken { get; private set; }
        /// <summary>
        /// <see cref="JoinToken"/> for <see cref="GameMode.Any"/>.
        /// </summary>
        public static JoinToken AnyJoinToken { get; private set; }

        static NetUtil()
        {
            // Both tokens carry the same hash of ZennoVikApp.Rules, so each token also reflects
            // the rules it was built with.
            PortableHasher hasher = new PortableHasher();
            int rulesHash = hasher.AutoHash(ZennoVikApp.Rules);

            CampaignJoinToken = new JoinToken(GameMode.Campaign, "dev", rulesHash);
            AnyJoinToken = new JoinToken(GameMode.Any, "dev", rulesHash);
        }

        /// <summary>
        /// Gets a <see cref="JoinToken"/> for <paramref name="gameMode"/>.
        /// </summary>
        /// <exception cref="NotSupportedException">
        /// The game mode is not supported.
        /// </exception>
        public static JoinToken GetJoinToken(GameMode gameMode)
        {
            // Only Campaign and Any have tokens, and any other mode throws.
            switch (gameMode)
            {
                case GameMode.Campaign:
                    return CampaignJoinToken;
                case GameMode.Any:
                    return AnyJoinToken;
                default:
                    throw new NotSupportedException(
                        "Unknown GameMode '" + gameMode + "'.");
            }
        }

        public static void Host(NetworkMessenger messenger)
        {
            if (messenger == null) { throw new ArgumentNullException("messenger"); }

            // Passes 19485, the same number ConnectTo later hands to messenger.ConnectTo, while
            // the client side passes 0 here.
            messenger.InitializeNetworking(
                NetworkConfig.AppIDHash,
                19485);
        }

        /// <summary>
        /// Connects to the specified target with the specified identifier.
        /// </summary>
        public static async Task<ConnectionResult> ConnectTo(
            NetworkMessenger messenger,
            string target,
            JoinToken joinToken)
        {
            if (messenger == null) { throw new ArgumentNullException("messenger"); }
            if (joinToken == null) { throw new ArgumentNullException("joinToken"); }

            messenger.InitializeNetworking(
                NetworkConfig.AppIDHash,
                0);
            
            // The task stays null if messenger.ConnectTo throws, and the error path returns before
            // anything awaits it.
            Task<ConnectionResult> connecting = null;
            {
                Exception connectingError = null;
                using (var msg = MessageData.GetRecycled(0))
                {
                    BinaryWriter w = msg.GetWriter(true);
                    // The join token is serialized into the message that is handed to
                    // messenger.ConnectTo.
                    App.BinarySerializer.Write(w, joinToken, false, false, default(ProgressTracker));
                    try
                    {
                        connecting = messenger.ConnectTo(
                            target,
                            msg,
                            19485);
                    }
                    catch (Exception ex)
                    {
                        // Holding the exception lets the dialog and shutdown run after the using
                        // block has disposed the message.
                        connectingError = ex;
                    }
                }

                // Cannot have await in the catch block; so just display
                // the exception from here.
                if (connectingError != null)
                {
                    await MessageDialog.Show(
                        connectingError.Message,
                        "Okay");

                    await Shutdown(messenger);
                    // A failure to start connecting returns a canceled result instead of throwing,
                    // so callers only need to inspect the result.
                    return ConnectionResult.CreateCanceled();
                }
            }
            
            // The connecting dialog is awaited first, and the connection result is read only after
            // the dialog returns.
            await ConnectingDialog.Show(messenger);

            var result = await connecting;
            // Any response other than Accepted shuts the messenger down, but the result is still
            // returned so the caller can see why.
            if (result.Response != ConnectionResponse.Accepted)
            {
                Shutdown(messenger);
            }
            return result;
        }

        public static async Task Shutdown(NetworkMessenger messenger)
        {
            if (messenger == null) { throw new ArgumentNullException("messenger"); }

            var wait = new StatusDialog("Disconnecting from the network...");
            // Hooking Updating to SendReceiveMessages keeps messages flowing while
            // ShutdownNetworking runs, and the dialog is popped once it completes.
            wait.Updating += messenger.SendReceiveMessages;
            App.Controller.PushState(wait);
            await messenger.ShutdownNetworking(false);
            App.Controller.PopState(wait);
        }

        public static void DenyRequest(ConnectionRequestedEventArgs e, JoinDenyCause cause)
        {
            if (e == null) { throw new ArgumentNullException("e"); }

            using (var msg = MessageData.GetRecycled(0))
            {
                var w = msg.GetWriter(true);
                // The denial payload is one byte holding the cause value.
                w.Write((byte)cause);

                e.Deny(msg);
            }
        }

        public static void AcceptRequest(ConnectionRequestedEventArgs e, MessageData msg = null)
        {
            if (e == null) { throw new ArgumentNullException("e"); }

            // A null msg is passed through as is, so an acceptance can carry no payload.
            e.Accept(msg);
        }

        public static async void OnConnectTo(ConnectionResult result, GameMode expectedMode)
        {
            if (result == null) { throw new ArgumentNullException("result"); }

            var r = result.Message.Data.GetReader(true);
            // The first byte of the accepted connection's message is taken as the host's game
            // mode.
            GameMode gameMode = (GameMode)r.ReadByte();

            // Any as the expected mode accepts whatever mode the host reports. For example, if
            // Campaign is expected and Any comes back, the player sees a dialog and networking
            // shuts down.
            if(expectedMode != GameMode.Any && gameMode != expectedMode)
            {
                await MessageDialog.Show(
                    "Attempted to join a '" + expectedMode + "' game but " +
                    "instead got a '" + gameMode + "' game.",
                    "Okay");
                await Shutdown(result.Connection.LocalMessenger);
                return;
            }

            // Only Campaign builds and pushes a game state, so any other mode that passed the
            // check above throws here.
            switch (gameMode)
            {
                case GameMode.Campaign:
                    {
                        var state = GameState.LoadFromConnection(result);
                        App.Controller.PushState(state);
                    }
                    break;
                default:
                    throw new NotSupportedException(
                        "Unknown GameMode '" + gameMode + "'.");
            }
        }
    }
}
