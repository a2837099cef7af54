/*
 * An exception raised when stored data cannot be turned back into an object, such as a text node
 * of the wrong kind.
 */
using System;

namespace Halfling.Serialization
{
    public class DeserializeException : ApplicationException
    {
        public DeserializeException()
        {
        }

        public DeserializeException(string message) : base(message)
        {
        }

        public DeserializeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
