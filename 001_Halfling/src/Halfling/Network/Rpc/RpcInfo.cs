namespace Halfling.Network.Rpc
{
    public class RpcInfo
    {
        /// <summary>
        /// ID of the network peer that called this method.
        /// </summary>
        public int SenderID { get; private set; }

        /// <summary>
        /// The communication mode of the remote procedure call.
        /// </summary>
        public TransmitMode Mode { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="T:RpcInfo"/> class.
        /// </summary>
        /// <param name="senderID">The ID of the network peer that sent this rpc.</param>
        /// <param name="mode">The communication mode of the remote procedure call.</param>
        public RpcInfo(int senderID, TransmitMode mode)
        {
            SenderID = senderID;
            Mode = mode;
        }
    }
}
