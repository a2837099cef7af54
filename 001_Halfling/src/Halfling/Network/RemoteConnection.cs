using System.Net;

namespace Halfling.Network
{
    public abstract partial class RemoteConnection : Connection
    {
        protected RemoteConnection(MessengerID id, IPEndPoint endPoint, NetworkMessenger localMessenger) : base(id, localMessenger)
        {
            TargetEndPoint = endPoint;
            LocalMessenger = localMessenger;
        }

        public override void Close()
        {
            // Delegates to the one-argument Close overload, passing null.
            Close(null);
        }

        public override string GetDebugText()
        {
            // The custom format ".000" keeps three decimals and drops a zero integer part, so a
            // latency of 0.1234 prints as ".123" and 1.5 as "1.500".
            return base.GetDebugText() + " (Latency: " + Latency.ToString(".000") + " sec)";
        }
    }
}
