using System;

namespace Halfling.Network.Rpc
{
    /// <summary>
    /// An attribute that marks a property or field to be seen as rpc-enabled, allowing references to this property or field to
    /// be sent as parameters over the network.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RpcObjectAttribute : Attribute
    {
        /// <summary>
        /// A network prefix for sending commands.
        /// </summary>
        public string Prefix { get; set; }
    }
}
