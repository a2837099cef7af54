/*
 * Holds shared network constants: a default port and an application ID whose portable hash is
 * computed once, when the type is first used.
 */
using Halfling.PortableHashing;

namespace ZennoVik
{
    static class NetworkConfig
    {
        public const int DefaultPort = 19485;

        public const string AppID = "Zennovik";
        public static readonly int AppIDHash = new Halfling.PortableHashing.DefaultHashers.StringHasher().GetPortableHash( (PortableHasher)null, AppID, AppID.GetType() );
    }
}
