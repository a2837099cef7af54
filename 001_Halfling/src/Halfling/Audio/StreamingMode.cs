namespace Halfling.Audio
{
	/// <summary>
	/// How a sound's data is played: decoded into memory at once, or read from its stream while it plays.
	/// </summary>
	public enum StreamingMode
	{
		/// <summary>The sound factory picks: short sounds are simple, long ones are streamed.</summary>
		Auto,

		/// <summary>The whole sound is decoded into memory when it is created.</summary>
		Simple,

		/// <summary>The sound is read from its stream while it plays.</summary>
		Streaming,

		#region Alternate names
		Automatic = Auto,
		#endregion
	}
}
