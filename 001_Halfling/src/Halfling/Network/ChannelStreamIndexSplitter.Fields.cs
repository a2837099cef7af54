namespace Halfling.Network
{
	/// <summary>
	/// The rest of ChannelStreamIndexSplitter: the next channel ID to try.
	/// </summary>
	public partial class ChannelStreamIndexSplitter
	{
		byte _nextChannelID;
	}
}
