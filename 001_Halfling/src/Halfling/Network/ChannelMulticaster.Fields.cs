namespace Halfling.Network
{
	/// <summary>
	/// The rest of ChannelMulticaster: the combiner over the messenger's connections.
	/// </summary>
	public partial class ChannelMulticaster
	{
		readonly ChannelCombiner _combiner;
	}
}
