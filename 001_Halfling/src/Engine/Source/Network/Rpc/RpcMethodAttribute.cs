using System;

namespace Halfling.Network.Rpc
{
    /// <summary>
    /// An attribute that specifies that the attributed function should be exposed as a remote procedure call.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class RpcAttribute : Attribute
	{
        /// <summary>
        /// The communication mode of the remote procedure call.
        /// </summary>
        public TransmitMode Mode { get; set; }

        /// <summary>
        /// The accessibility of the remote procedure call.
        /// </summary>
        public RpcAccessibility Accessibility { get; set; }

        /// <summary>
        /// An alias for the name of the remote procedure call, should be the same across all instances that this method is exposed by.
        /// By default, the function's name will be used.
        /// </summary>
        public string Alias { get; set; }

		/// <summary>
		/// Sets the mode to "Reliable".
		/// </summary>
        public RpcAttribute()
		{
			Mode = TransmitMode.Reliable;
            Accessibility = RpcAccessibility.All;
		}
	}
}
