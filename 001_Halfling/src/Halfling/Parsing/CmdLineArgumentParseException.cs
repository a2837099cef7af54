using System;

namespace Halfling.Parsing
{
    /// <summary>
    /// Represents an Exception type that occurs while parsing a command-line argument.
    /// </summary>
    public class CmdLineArgumentParseException : ParseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="CmdLineArgumentParseException"/> class.
        /// </summary>
        public CmdLineArgumentParseException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdLineArgumentParseException"/> class with the specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception</param>
        public CmdLineArgumentParseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdLineArgumentParseException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public CmdLineArgumentParseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
