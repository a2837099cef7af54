using System;

namespace Halfling.Network.Rpc
{
    /// <summary>
    /// An attribute that specifies that this field or property can be used to invoke remote method calls by calling its name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class RpcInvokerAttribute : Attribute
	{
        /// <summary>
        /// The name of the remote method call.
        /// </summary>
        public string RpcName { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:RpcInvokerAttribute"/> class.
        /// </summary>
        /// <param name="rpcName">The name of the remote method call.</param>
        public RpcInvokerAttribute(string rpcName)
		{
			RpcName = rpcName;
		}
	}
}
