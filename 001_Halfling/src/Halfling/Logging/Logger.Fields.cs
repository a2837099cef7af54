using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Halfling.Gui.Components.DataBinding;

namespace Halfling.Logging
{
	public static partial class Logger
	{
		#region Fields

		private static readonly ConcurrentDictionary<TextWriter, LogTypes> _outputWriters;
		private static readonly TextWriter _logWriter;
		private static readonly TextWriter _logErrorWriter;
		private static readonly Action<string, LogTypes> _addToHistory;
		private static TextWriter _originalConsoleOut;
		private static TextWriter _originalConsoleError;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the entries logged so far (the newest <see cref="LogHistory.MaxLogEntries"/>).
		/// </summary>
		public static LogHistory History { get; private set; }

		#endregion

		#region Methods

		/// <summary>
		/// Sends what is written to the console to the log, and the log's standard and error output to the console.
		/// </summary>
		public static void SetupInterceptConsoleIO()
		{
			SetupConsoleInterception();
		}

		#endregion

		private partial class LogInputWriter
		{
			private readonly StringBuilder _sb;
			private readonly LogTypes _logType;
		}

		public partial class LogHistory
		{
			private readonly List<LogEntry> _logs;
			private int p_maxLogEntries;
			private EventHandler<DataRangeEventArgs> e_dataRangeAdding;
			private EventHandler<DataRangeEventArgs> e_dataRangeAdded;
			private EventHandler<DataRangeEventArgs> e_dataRangeRemoving;
			private EventHandler<DataRangeEventArgs> e_dataRangeRemoved;
		}
	}
}
