namespace Halfling.Network
{
	/// <summary>
	/// The rest of DeserializedMessage: the object read from the payload.
	/// </summary>
	public partial class DeserializedMessage<TObject>
	{
		/// <summary>
		/// Gets the object that the payload was deserialized into.
		/// </summary>
		public TObject Object { get; protected set; }
	}
}
