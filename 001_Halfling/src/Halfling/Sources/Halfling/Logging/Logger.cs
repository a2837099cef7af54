/*
 * Buffers log text per log type until a newline, then stamps each line with the current time,
 * optionally hides the user's home folder path, and sends it to every registered output writer
 * whose type mask matches, to the debugger output and to an in-memory history. The history holds
 * at most a set number of entries, drops the oldest first, and raises removing/removed and
 * adding/added range events around each change so bound views can follow it. Console interception
 * swaps Console.Out and Console.Error for such writers and registers the original streams as
 * outputs. Cancelling it before it has been set up throws.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using Halfling.Gui.Components.DataBinding;
using Halfling.IO;
using Halfling.Platforms;

namespace Halfling.Logging
{
	public static partial class Logger
	{
		#region LogHistory (Inner Class)
		public partial class LogHistory : IEnumerable, IDataSource<LogEntry>
		{
			/// <summary>
			/// These explicit events pass subscriptions through to the backing delegates that
			/// Clear, AddLogEntry and CullOldestLogEntries raise.
			/// </summary>
			event EventHandler<DataRangeEventArgs> IDataSource<LogEntry>.DataRangeAdding
			{
				add    { e_dataRangeAdding += value;   }
				remove { e_dataRangeAdding -= value;   }
			}
			event EventHandler<DataRangeEventArgs> IDataSource<LogEntry>.DataRangeAdded
			{
				add    { e_dataRangeAdded += value;    }
				remove { e_dataRangeAdded -= value;    }
			}
			/// <summary>
			/// Handlers for the update events are discarded, so subscribers never receive them;
			/// entries are only appended or removed, never changed in place.
			/// </summary>
			event EventHandler<DataRangeEventArgs> IDataSource<LogEntry>.DataRangeUpdating
			{
				add { }
				remove { }
			}
			event EventHandler<DataRangeEventArgs> IDataSource<LogEntry>.DataRangeUpdated
			{
				add { }
				remove { }
			}
			event EventHandler<DataRangeEventArgs> IDataSource<LogEntry>.DataRangeRemoving
			{
				add    { e_dataRangeRemoving += value;   }
				remove { e_dataRangeRemoving -= value;   }
			}
			event EventHandler<DataRangeEventArgs> IDataSource<LogEntry>.DataRangeRemoved
			{
				add    { e_dataRangeRemoved += value;    }
				remove { e_dataRangeRemoved -= value;    }
			}


			/// <summary>
			/// Values below 1 throw; a smaller value culls at once, e.g. 10000 entries with a new
			/// maximum of 100 removes the first 9900.
			/// </summary>
			public int MaxLogEntries
			{
				get { return p_maxLogEntries;  }
				set
				{
					if (value < 1) throw new ArgumentOutOfRangeException(nameof(value));
					p_maxLogEntries = value;
					CullOldestLogEntries();
				}
			}

			public int Count { get { return _logs.Count; } }

			public LogEntry this[int index] { get { return _logs[index];  } }
			
			bool ICollection<LogEntry>.IsReadOnly { get { return true; } }
				
			LogEntry IList<LogEntry>.this[int index]
			{
				get { return _logs[index]; }
				set { throw new NotSupportedException(); }
			}

			/// <summary>
			/// AddLogEntry is private, so the delegate handed out here is the only way to append
			/// entries; the Logger static constructor keeps it.
			/// </summary>
			public LogHistory(out Action<string, LogTypes> addLogEntry)
			{
				_logs = new List<LogEntry>();
				p_maxLogEntries = 10000;
				addLogEntry = AddLogEntry;
			}

			/// <summary>
			/// Raises the removing and removed events with range (0, count); on an empty history
			/// they still fire, with a count of 0.
			/// </summary>
			public void Clear()
			{
				int count = _logs.Count;
				e_dataRangeRemoving?.Invoke(this, new DataRangeEventArgs(0, count));
				_logs.Clear();
				e_dataRangeRemoved?.Invoke(this, new DataRangeEventArgs(0, count));
			}

			public IEnumerator<LogEntry> GetEnumerator() { return _logs.GetEnumerator(); }
				
			IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
			
			public bool Contains(LogEntry entry) { return _logs.Contains(entry); }
			
			public int IndexOf(LogEntry entry) { return _logs.IndexOf(entry); }

			public void CopyTo(LogEntry[] array, int arrayIndex) { _logs.CopyTo(array, arrayIndex); }

			/// <summary>
			/// Entry texts are joined with no separator; lines written with WriteLine already end
			/// with their own newline.
			/// </summary>
			public override string ToString()
			{
				StringBuilder result = new StringBuilder();
				foreach( var entry in _logs) result.Append(entry.Text);
				return result.ToString();
			}

			void ICollection<LogEntry>.Add(LogEntry item) { throw new NotSupportedException(); }
			void IList<LogEntry>.Insert(int index, LogEntry item) { throw new NotSupportedException();  }
			bool ICollection<LogEntry>.Remove(LogEntry item) {throw new NotSupportedException();	}
			void IList<LogEntry>.RemoveAt(int index) { throw new NotSupportedException(); }

			/// <summary>
			/// Culls room for one entry first, so the list never exceeds MaxLogEntries once the new
			/// entry is added. Both events carry the new entry's index: Count before the add, then
			/// Count - 1 after it.
			/// </summary>
			private void AddLogEntry(string text, LogTypes logType)
			{
				lock (_logs)
				{
					CullOldestLogEntries(1);
					e_dataRangeAdding?.Invoke(this, new DataRangeEventArgs(_logs.Count, 1));
					_logs.Add(new LogEntry(text, logType));
					e_dataRangeAdded?.Invoke(this, new DataRangeEventArgs(_logs.Count - 1, 1));
				}
			}

			/// <summary>
			/// startCullingAt is the number of oldest entries to remove from index 0. Example:
			/// Count 10000, maximum 10000, willBeAdded 1 gives countAfterAdd 10001 and removes one
			/// entry.
			/// </summary>
			private void CullOldestLogEntries(int willBeAdded = 0)
			{
				int countAfterAdd = _logs.Count + willBeAdded;
				if (countAfterAdd > MaxLogEntries)
				{
					int startCullingAt = countAfterAdd - MaxLogEntries;
					e_dataRangeRemoving?.Invoke(this, new DataRangeEventArgs(0, startCullingAt));
					_logs.RemoveRange(0, startCullingAt);
					e_dataRangeRemoved?.Invoke(this, new DataRangeEventArgs(0, startCullingAt));
				}
			}
		}
		#endregion
		#region LogInputWriter (Inner Class)
		private partial class LogInputWriter : TextWriter
		{
			public override Encoding Encoding { get { return Encoding.Default; } }

			public LogInputWriter(LogTypes logType)
			{
				_sb = new StringBuilder();
				_logType = logType;
			}

			/// <summary>
			/// An empty buffer does nothing, so an explicit Flush makes no blank entries. The home
			/// folder is replaced before the timestamp is added. Each writer whose mask shares a
			/// bit with this writer's type gets the line and is flushed right away.
			/// </summary>
			public override void Flush()
			{
				lock (_sb)
				{
					if (_sb.Length > 0)
					{
						if (CensorUserFolder) CensorUserFolderIn(_sb);
						string text = DateTime.Now.ToString(CultureInfo.InvariantCulture) + "  |  " + _sb;
						_sb.Clear();
						foreach (var (writer, logTypes) in s_outputWriters)
						{
							if ((logTypes & _logType) != 0)
							{
								writer.Write(text);
								writer.Flush();
							}
						}
						System.Diagnostics.Debug.Write(text);
						s_addToHistory(text, _logType);
					}
				}
			}

			/// <summary>
			/// TextWriter's other Write and WriteLine overloads end up here one character at a
			/// time. A '\n' flushes the buffer while the lock is held, which Monitor allows because
			/// the lock is reentrant.
			/// </summary>
			public override void Write(char value)
			{
				lock (_sb)
				{
					_sb.Append(value);
					if (value == '\n') Flush();
				}
			}
		}
		#endregion
		#region Console Interception
		/// <summary>
		/// Throws if either original stream is already saved. The real stdout receives Standard and
		/// script input/output lines, and stderr receives Error and script error lines. Log output
		/// therefore still reaches the real console.
		/// </summary>
		public static void SetupConsoleInterception()
		{
			// Only do this once
			if (s_originalConsoleOut != null || s_originalConsoleError != null)
				throw new InvalidOperationException("Console IO interception has already been setup.");
			s_originalConsoleOut = Console.Out;
			s_originalConsoleError = Console.Error;
			RegisterLogOutputWriter(s_originalConsoleOut, LogTypes.Standard | LogTypes.ScriptInput | LogTypes.ScriptOutput);
			RegisterLogOutputWriter(s_originalConsoleError, LogTypes.Error | LogTypes.ScriptOutputError);
			Console.SetOut(CreateLogInputWriter(LogTypes.Standard));
			Console.SetError(CreateLogInputWriter(LogTypes.Error));
		}

		/// <summary>
		/// Clearing the saved streams lets SetupConsoleInterception run again.
		/// </summary>
		public static void CancelConsoleInterception()
		{
			// Only do this once
			if (s_originalConsoleOut == null || s_originalConsoleError == null)
				throw new InvalidOperationException("Console IO interception has not been setup.");
			UnregisterLogOutputWriter(s_originalConsoleOut);
			UnregisterLogOutputWriter(s_originalConsoleError);
			Console.SetOut(s_originalConsoleOut);
			Console.SetError(s_originalConsoleError);
			s_originalConsoleOut = null;
			s_originalConsoleError = null;
		}
		#endregion

		/// <summary>
		/// History is created after the writers, and s_addToHistory is set last. Flush relies on
		/// both that and s_userHome.
		/// </summary>
		static Logger()
		{
			s_outputWriters = new ConcurrentDictionary<TextWriter, LogTypes>();
			s_userHome = (string)App.Platform.GetSpecialFolder(SpecialFolder.UserHome);
			CensorUserFolder = true;
			s_logWriter = CreateLogInputWriter(LogTypes.Standard);
			s_logErrorWriter = CreateLogInputWriter(LogTypes.Error);
			History = new LogHistory(out var addLogEntry);
			s_addToHistory = addLogEntry;
		}

		/// <summary>
		/// Creates the target directory if needed and registers the file for all log types. It
		/// stays registered until UnregisterLogOutputWriter is called with the returned writer.
		/// </summary>
		public static StreamWriter SetupLogOutputFile(string filename)
		{
			Directory.CreateDirectory((string)new AbsolutePath(filename).Directory);
			var logFile = new StreamWriter(filename);
			RegisterLogOutputWriter(logFile, LogTypes.All);
			return logFile;
		}

		/// <summary>
		/// Writers are keyed by instance; registering the same one twice throws.
		/// </summary>
		public static void RegisterLogOutputWriter(TextWriter writer, LogTypes logTypes = LogTypes.All)
		{
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			if (!s_outputWriters.TryAdd(writer, logTypes))
				throw new InvalidOperationException("The specified TextWriter was already registered.");
		}
		public static void UnregisterLogOutputWriter(TextWriter writer)
		{
			if (writer == null) throw new ArgumentNullException(nameof(writer));
			if (!s_outputWriters.TryRemove(writer, out _))
				throw new InvalidOperationException("The specified TextWriter was not registered.");
		}

		/// <summary>
		/// Each call makes a separate writer with its own buffer and lock.
		/// </summary>
		public static TextWriter CreateLogInputWriter(LogTypes logType)
		{
			return new LogInputWriter(logType);
		}

		/// <summary>
		/// WriteLine ends the text with a newline, so each call produces one history entry.
		/// </summary>
		public static void Log(string text) { s_logWriter.WriteLine(text); }
		public static void Log(string format, object arg0) { s_logWriter.WriteLine(format, arg0); }
		public static void Log(string format, object arg0, object arg1) { s_logWriter.WriteLine(format, arg0, arg1); }
		public static void Log(string format, object arg0, object arg1, object arg2) { s_logWriter.WriteLine(format, arg0, arg1, arg2); }
		public static void Log(string format, params object[] arg) { s_logWriter.WriteLine(format, arg); }

		public static void LogError(string text) { s_logErrorWriter.WriteLine(text); }
		public static void LogError(string format, object arg0) { s_logErrorWriter.WriteLine(format, arg0); }
		public static void LogError(string format, object arg0, object arg1) { s_logErrorWriter.WriteLine(format, arg0, arg1); }
		public static void LogError(string format, object arg0, object arg1, object arg2) { s_logErrorWriter.WriteLine(format, arg0, arg1, arg2); }
		public static void LogError(string format, params object[] arg) { s_logErrorWriter.WriteLine(format, arg); }

		/// <summary>
		/// Callers' Debug calls are compiled away unless DEBUG is defined; otherwise they behave
		/// like Log.
		/// </summary>
		[Conditional("DEBUG")]
		public static void Debug(string text) { s_logWriter.WriteLine(text);}
		[Conditional("DEBUG")]
		public static void Debug(string format, object arg0) { s_logWriter.WriteLine(format, arg0);}
		[Conditional("DEBUG")]
		public static void Debug(string format, object arg0, object arg1) { s_logWriter.WriteLine(format, arg0, arg1); }
		[Conditional("DEBUG")]
		public static void Debug(string format, object arg0, object arg1, object arg2) { s_logWriter.WriteLine(format, arg0, arg1, arg2); }
		[Conditional("DEBUG")]
		public static void Debug(string format, params object[] arg) { s_logWriter.WriteLine(format, arg);}


		/// <summary>
		/// Pushes out any partial line left in the two shared writers, i.e. text not yet ended by a
		/// newline.
		/// </summary>
		public static void Flush()
		{
			s_logWriter.Flush();
			s_logErrorWriter.Flush();
		}

		/// <summary>
		/// Replaces every occurrence of the home folder path taken from the platform at startup.
		/// </summary>
		public static void CensorUserFolderIn(StringBuilder sb)
		{
			if (sb == null) throw new ArgumentNullException(nameof(sb));
			sb.Replace(s_userHome, "[user's home folder]");
		}

		public static string CensorUserFolderIn(string s)
		{
			if (s == null) throw new ArgumentNullException(nameof(s));
			return s.Replace(s_userHome, "[user's home folder]");
		}
	}
}
