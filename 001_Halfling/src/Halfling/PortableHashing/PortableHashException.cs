using System;

namespace Halfling.PortableHashing
{
    /// <summary>
    /// Represents an Exception that occurs when portable-hashing an Object.
    /// </summary>
    public class PortableHashException : ApplicationException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PortableHashException"/> class.
        /// </summary>
        public PortableHashException()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PortableHashException"/> class with the specified error message.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception</param>
        public PortableHashException(string message)
            : base(message)
        {
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="PortableHashException"/> class with a specified error message and a reference to the inner exception that is the cause of this exception.
        /// </summary>
        /// <param name="message">The error message that explains the reason for the exception</param>
        /// <param name="innerException">The exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
        public PortableHashException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
