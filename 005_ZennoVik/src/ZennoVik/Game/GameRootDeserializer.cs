/*
 * Deserializer that claims only the GameRoot type and builds it straight from the reader with the
 * given progress tracker. The constructor stores a messenger, server flag and game mode, and
 * rejects a null messenger.
 */
using System;
using Halfling.Network;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Network.Rpc;
using Halfling;
using Halfling.Input;
using Halfling.Gui;
using Halfling.Geometry;
using ZennoVik.Game;

namespace ZennoVik.Game
{
    internal class GameRootDeserializer : IGenericDeserializer
    {
        private readonly Messenger _messenger;
        private readonly bool _isServer;
        private readonly GameMode _mode;

        public GameRootDeserializer(Messenger messenger, bool isServer, GameMode mode)
        {
            if (messenger == null)
                throw new ArgumentNullException("messenger");

            _messenger = messenger;
            _isServer = isServer;
            _mode = mode;
        }

        public bool CanRead(Type type)
        {
            return type == typeof(GameRoot);
        }

        public object Read(GenericSerialReader reader, Type type, ProgressTracker progressTracker)
        {
            // All reading is delegated to the GameRoot constructor.
            return new GameRoot(reader, progressTracker);
        }
    }
}
