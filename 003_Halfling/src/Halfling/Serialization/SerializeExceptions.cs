/*
 * An exception for failures while writing an object into a serialized form, with an optional
 * message and inner exception.
 */
using System;

namespace Halfling.Serialization
{
    public class SerializeException : ApplicationException
    {
        public SerializeException()
        {
        }

        public SerializeException(string message) : base(message)
        {
        }

        public SerializeException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
