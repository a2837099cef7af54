namespace Halfling.Network
{
	/// <summary>
	/// The rest of MessengerID: the 64-bit value.
	/// </summary>
	public partial struct MessengerID
	{
		readonly ulong _id;
	}
}
