namespace Halfling.Logging
{
	/// <summary>
	/// One entry of the log history.
	/// </summary>
	public class LogEntry
	{
		/// <summary>Gets the text of the entry, with its time stamp.</summary>
		public string Text { get; private set; }

		/// <summary>Gets the kind of the entry.</summary>
		public LogTypes LogType { get; private set; }

		public LogEntry(string text, LogTypes logType)
		{
			Text = text;
			LogType = logType;
		}

		public override string ToString()
		{
			return Text;
		}
	}
}
