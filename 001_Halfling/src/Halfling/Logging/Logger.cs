/*
 * Collects text from the Log, LogError and Debug methods, and from the console once interception
 * is set up, into line buffers. On each newline or explicit Flush, the buffered text gets the
 * current time as a prefix and is copied to every registered output writer whose LogTypes mask
 * overlaps the buffer's type. The same text also goes to the debugger output and into a bounded
 * in-memory history. The static constructor builds the shared writer registry, the standard and
 * error input writers, and the history, which hands back its private append method through an out
 * parameter. Console interception must be set up before it can be cancelled.
 */
using Halfling.Gui.Components.DataBinding;
using Halfling.IO;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;

namespace Halfling.Logging {
   public static partial class Logger {
      static Logger() {
         // Keyed by writer instance, so a given writer can hold at most one LogTypes mask at a
         // time.
         _outputWriters = new ConcurrentDictionary<TextWriter, LogTypes>();
         _logWriter = CreateLogInputWriter( LogTypes.Standard );
         _logErrorWriter = CreateLogInputWriter( LogTypes.Error );

         // _addToHistory is filled by the LogHistory constructor, so it is set before any flush
         // can call it.
         History = new LogHistory( out _addToHistory );
         }

      public static void SetupConsoleInterception() {
         // Both originals are captured together, so either one being non-null means a second setup
         // would lose the real console writers.
         if ( _originalConsoleOut != null || _originalConsoleError != null )
            throw new InvalidOperationException( "Console IO interception has already been setup." );
         _originalConsoleOut = Console.Out;
         _originalConsoleError = Console.Error;
         // The real console writers become ordinary outputs, so intercepted console text still
         // reaches the screen, filtered by these masks.
         RegisterLogOutputWriter( _originalConsoleOut, LogTypes.Standard | LogTypes.ScriptInput | LogTypes.ScriptOutput );
         RegisterLogOutputWriter( _originalConsoleError, LogTypes.Error | LogTypes.ScriptOutputError );
         // These are new input writers with their own buffers, separate from _logWriter, so
         // console text and Log calls interleave only at line boundaries.
         Console.SetOut( CreateLogInputWriter( LogTypes.Standard ) );
         Console.SetError( CreateLogInputWriter( LogTypes.Error ) );
         }
      public static void CancelConsoleInterception() {
         if ( _originalConsoleOut == null || _originalConsoleError == null )
            throw new InvalidOperationException( "Console IO interception has not been setup." );
         // Unregistering first means no further flush writes to the originals once they are put
         // back.
         UnregisterLogOutputWriter( _originalConsoleOut );
         UnregisterLogOutputWriter( _originalConsoleError );
         Console.SetOut( _originalConsoleOut );
         Console.SetError( _originalConsoleError );
         // Clearing both fields lets SetupConsoleInterception run again.
         _originalConsoleOut = null;
         _originalConsoleError = null;
         }

      public static StreamWriter SetupLogOutputFile( string filename ) {
         // Creates the file's folder first, so opening the StreamWriter does not fail on a missing
         // directory.
         Directory.CreateDirectory( new AbsolutePath( filename ).Directory );
         var writer = new StreamWriter( filename );
         // The caller owns the returned writer; it receives every log type until passed to
         // UnregisterLogOutputWriter.
         RegisterLogOutputWriter( writer, LogTypes.All );
         return writer;
         }
      public static void RegisterLogOutputWriter( TextWriter writer, LogTypes logTypes = LogTypes.All ) {
         if ( writer == null )
            throw new ArgumentNullException( nameof( writer ) );
         // TryAdd returns false when the same writer instance is already a key.
         if ( !_outputWriters.TryAdd( writer, logTypes ) )
            throw new InvalidOperationException( "The specified TextWriter was already registered." );
         }
      public static void UnregisterLogOutputWriter( TextWriter writer ) {
         if ( writer == null )
            throw new ArgumentNullException( nameof( writer ) );
         if ( !_outputWriters.TryRemove( writer, out _ ) )
            throw new InvalidOperationException( "The specified TextWriter was not registered." );
         }
      /// <summary>
      /// Each call returns a writer with its own buffer and a fixed type.
      /// </summary>
      public static TextWriter CreateLogInputWriter( LogTypes logType ) {
         return new LogInputWriter( logType );
         }

      public static void Log( string text ) {
         // WriteLine ends with a newline, which makes the input writer flush the finished line.
         _logWriter.WriteLine( text );
         }
      public static void Log( string format, object arg0 ) {
         _logWriter.WriteLine( format, arg0 );
         }
      public static void Log( string format, object arg0, object arg1 ) {
         _logWriter.WriteLine( format, arg0, arg1 );
         }
      public static void Log( string format, object arg0, object arg1, object arg2 ) {
         _logWriter.WriteLine( format, arg0, arg1, arg2 );
         }
      public static void Log( string format, params object[] arg ) {
         _logWriter.WriteLine( format, arg );
         }
      public static void LogError( string text ) {
         _logErrorWriter.WriteLine( text );
         }
      public static void LogError( string format, object arg0 ) {
         _logErrorWriter.WriteLine( format, arg0 );
         }
      public static void LogError( string format, object arg0, object arg1 ) {
         _logErrorWriter.WriteLine( format, arg0, arg1 );
         }
      public static void LogError( string format, object arg0, object arg1, object arg2 ) {
         _logErrorWriter.WriteLine( format, arg0, arg1, arg2 );
         }
      public static void LogError( string format, params object[] arg ) {
         _logErrorWriter.WriteLine( format, arg );
         }
      /// <summary>
      /// Calls to these are removed at compile time unless DEBUG is defined where they are called;
      /// otherwise they log as the Standard type.
      /// </summary>
      [Conditional( "DEBUG" )]
      public static void Debug( string text ) {
         _logWriter.WriteLine( text );
         }
      [Conditional( "DEBUG" )]
      public static void Debug( string format, object arg0 ) {
         _logWriter.WriteLine( format, arg0 );
         }
      [Conditional( "DEBUG" )]
      public static void Debug( string format, object arg0, object arg1 ) {
         _logWriter.WriteLine( format, arg0, arg1 );
         }
      [Conditional( "DEBUG" )]
      public static void Debug( string format, object arg0, object arg1, object arg2 ) {
         _logWriter.WriteLine( format, arg0, arg1, arg2 );
         }
      [Conditional( "DEBUG" )]
      public static void Debug( string format, params object[] arg ) {
         _logWriter.WriteLine( format, arg );
         }

      /// <summary>
      /// Pushes out partial lines that have no trailing newline yet; writers made by
      /// CreateLogInputWriter must be flushed by their holders.
      /// </summary>
      public static void Flush() {
         _logWriter.Flush();
         _logErrorWriter.Flush();
         }

      private partial class LogInputWriter : TextWriter {
         public override Encoding Encoding {
            get => Encoding.Default;
            }

         public LogInputWriter( LogTypes logType ) {
            _sb = new StringBuilder();
            _logType = logType;
            }

         public override void Flush() {
            // Write already holds this lock when it calls Flush; Monitor locks are re-entrant, so
            // this does not deadlock.
            lock ( _sb ) {
               if ( _sb.Length > 0 ) {
                  // For example, a buffer holding "Hello\n" becomes the invariant-culture
                  // timestamp, then "  |  Hello\n". The text keeps its newline, so outputs receive
                  // Write, not WriteLine.
                  var text = DateTime.Now.ToString( CultureInfo.InvariantCulture ) + "  |  " + _sb;
                  _sb.Clear();
                  // Every input writer locks this same dictionary, so lines from different writers
                  // reach the outputs and the history one at a time.
                  lock ( _outputWriters ) {
                     foreach ( var (writer, logTypes) in _outputWriters ) {
                        // A writer registered with Error | ScriptOutputError receives Error lines
                        // but not Standard ones.
                        if ( ( logTypes & _logType ) != 0 ) {
                           writer.Write( text );
                           // Flushing each output per line keeps files and the console current
                           // even if the process stops abruptly.
                           writer.Flush();
                           }
                        }
                     // The debugger output ignores masks and receives every line.
                     System.Diagnostics.Debug.Write( text );
                     _addToHistory( text, _logType );
                     }
                  }
               }
            }
         /// <summary>
         /// Only this overload is overridden, so the inherited TextWriter string and format methods
         /// pass their characters through here one at a time.
         /// </summary>
         public override void Write( char value ) {
            lock ( _sb ) {
               _sb.Append( value );
               // With "\r\n" line endings the flush happens after '\n', so the '\r' stays inside
               // the line.
               if ( value == '\n' )
                  Flush();
               }
            }
         }

      public partial class LogHistory : IList<LogEntry>, IDataSource<LogEntry> {
         /// <summary>
         /// The add, added, removing and removed events are backed by private delegate fields and
         /// are visible only through the interface.
         /// </summary>
         event EventHandler<DataRangeEventArgs> IDataSource<LogEntry>.DataRangeAdding {
            add => e_dataRangeAdding += value;
            remove => e_dataRangeAdding -= value;
            }
         event EventHandler<DataRangeEventArgs> IDataSource<LogEntry>.DataRangeAdded {
            add => e_dataRangeAdded += value;
            remove => e_dataRangeAdded -= value;
            }
         event EventHandler<DataRangeEventArgs> IDataSource<LogEntry>.DataRangeUpdating {
            // We don't need to invoke this event because we don't update any of the LogEntries.
            add {}
            remove {}
            }
         event EventHandler<DataRangeEventArgs> IDataSource<LogEntry>.DataRangeUpdated {
            // We don't need to invoke this event because we don't update any of the LogEntries.
            add {}
            remove {}
            }
         event EventHandler<DataRangeEventArgs> IDataSource<LogEntry>.DataRangeRemoving {
            add => e_dataRangeRemoving += value;
            remove => e_dataRangeRemoving -= value;
            }
         event EventHandler<DataRangeEventArgs> IDataSource<LogEntry>.DataRangeRemoved {
            add => e_dataRangeRemoved += value;
            remove => e_dataRangeRemoved -= value;
            }

         /// <summary>
         /// Lowering the limit trims at once; with 10000 entries, setting 100 removes the oldest
         /// 9900 in a single range.
         /// </summary>
         public int MaxLogEntries {
            get => p_maxLogEntries;
            set {
               if ( value < 1 )
                  throw new ArgumentOutOfRangeException( nameof( value ) );
               p_maxLogEntries = value;
               CullOldestLogEntries( 0 );
               }
            }
         public int Count {
            get => _logs.Count;
            }
         /// <summary>
         /// Read-only access; the list is changed only by the append delegate, Clear and trimming.
         /// </summary>
         public LogEntry this[int index] => _logs[index];

         bool ICollection<LogEntry>.IsReadOnly {
            get => true;
            }
         LogEntry IList<LogEntry>.this[int index] {
            get => _logs[index];
            set => throw new NotSupportedException();
            }

         /// <summary>
         /// The append method is handed out only through this delegate, so outside code cannot add
         /// entries through the public surface.
         /// </summary>
         public LogHistory( out Action<string, LogTypes> addLogEntry ) {
            _logs = new List<LogEntry>();
            p_maxLogEntries = 10000;
            addLogEntry = AddLogEntry;
            }

         /// <summary>
         /// The remove events are raised even when the count is zero.
         /// </summary>
         public void Clear() {
            int count = _logs.Count;
            e_dataRangeRemoving?.Invoke( this, new DataRangeEventArgs( 0, count ) );
            _logs.Clear();
            e_dataRangeRemoved?.Invoke( this, new DataRangeEventArgs( 0, count ) );
            }

         public IEnumerator<LogEntry> GetEnumerator() {
            return _logs.GetEnumerator();
            }
         IEnumerator IEnumerable.GetEnumerator() {
            return GetEnumerator();
            }

         public bool Contains( LogEntry entry ) {
            return _logs.Contains( entry );
            }
         public int IndexOf( LogEntry entry ) {
            return _logs.IndexOf( entry );
            }

         public void CopyTo( LogEntry[] array, int arrayIndex ) {
            _logs.CopyTo( array, arrayIndex );
            }

         /// <summary>
         /// Each entry's text already carries its timestamp and usually its newline, so no
         /// separator is added.
         /// </summary>
         public override string ToString() {
            var sb = new StringBuilder();
            foreach ( var log in _logs )
               sb.Append( log.Text );
            return sb.ToString();
            }

         /// <summary>
         /// These mutators throw, matching IsReadOnly returning true.
         /// </summary>
         void ICollection<LogEntry>.Add( LogEntry item ) {
            throw new NotSupportedException();
            }
         void IList<LogEntry>.Insert( int index, LogEntry item ) {
            throw new NotSupportedException();
            }
         bool ICollection<LogEntry>.Remove( LogEntry item ) {
            throw new NotSupportedException();
            }
         void IList<LogEntry>.RemoveAt( int index ) {
            throw new NotSupportedException();
            }

         private void AddLogEntry( string text, LogTypes logType ) {
            // Trimming happens before the add, so the count never exceeds MaxLogEntries. With a
            // limit of 3 and 3 entries, index 0 is removed and the new entry lands at index 2.
            CullOldestLogEntries( 1 );
            // The adding event reports the index the entry will take, and the added event reports
            // that same index after the add.
            e_dataRangeAdding?.Invoke( this, new DataRangeEventArgs( _logs.Count, 1 ) );
            _logs.Add( new LogEntry( text, logType ) );
            e_dataRangeAdded?.Invoke( this, new DataRangeEventArgs( _logs.Count - 1, 1 ) );
            }
         private void CullOldestLogEntries( int willBeAdded ) {
            // willBeAdded is 0 when the limit changes and 1 before an append.
            int count = _logs.Count + willBeAdded;
            if ( count > MaxLogEntries ) {
               int removeCount = count - MaxLogEntries;
               // The oldest entries are always at the front, so trimming removes a single range
               // starting at 0.
               e_dataRangeRemoving?.Invoke( this, new DataRangeEventArgs( 0, removeCount ) );
               _logs.RemoveRange( 0, removeCount );
               e_dataRangeRemoved?.Invoke( this, new DataRangeEventArgs( 0, removeCount ) );
               }
            }
         }
      }
   }
