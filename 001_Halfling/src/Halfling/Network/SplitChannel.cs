namespace Halfling.Network
{
    public abstract class SplitChannel<TIdentifier> : ChannelBase
    {
        public TIdentifier UniqueID { get; private set; } // id should be unique across all existing instances

        protected SplitChannel(TIdentifier id)
        {
            UniqueID = id;
        }
    }
}
