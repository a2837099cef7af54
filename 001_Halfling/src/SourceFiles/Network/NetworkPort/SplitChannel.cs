/*
 * Protected constructor stores the given identifier as UniqueID for derived channel types.
 */
namespace Halfling.Network
{
    public abstract partial class SplitChannel<TIdentifier> : ChannelBase
    {
        protected SplitChannel(TIdentifier id)
        {
            UniqueID = id;
        }
    }
}
