namespace ZennoVik.Networking
{
    static class Channels
    {
        // same as default, just here for completeness
        public const byte GameRoot = 0;

        // used by GameScene.Rpc
        public const byte GameSceneRpc = 1;

        // used by GameScene.State
        public const byte GameSceneState = 2;

        // used by Game.State
        public const byte GameState = 3;

        // used by Game.GameMode
        public const byte GameMode = 4;

        // used by Ship.PlayerInterface
        public const byte PlayerShipInterfaces = 5;

        // used by SandboxEditor
        public const byte SandboxEditor = 6;

        // used by Ship.SandboxInterface
        public const byte SandboxShipInterfaces = 7;
    }
}
