/*
 * Defines two exception types, one for serialization failures and one for deserialization
 * failures; each derives from ApplicationException and passes any message and inner exception to
 * its base.
 */
using System;

namespace Halfling.Serialization
{
    public class SerializeException : ApplicationException
    {
        public SerializeException() {}
        public SerializeException(string message) : base(message) {}
        public SerializeException(string message, Exception innerException) : base(message, innerException) {}
    }

    /// <summary>
    /// Neither type derives from the other, so a catch for one does not catch the other.
    /// </summary>
    public class DeserializeException : ApplicationException
    {
        public DeserializeException() {}
        public DeserializeException(string message) : base(message) {}
        public DeserializeException(string message, Exception innerException) : base(message, innerException) {}
    }
}
