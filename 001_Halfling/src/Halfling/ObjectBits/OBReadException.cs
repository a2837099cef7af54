using System;
using System.Linq;

namespace Halfling.ObjectBits
{
	// Exception to indicate some issue occurred while reading an OBNode from a stream.
	public class OBReadException : Exception
	{
		public OBReadException(string message) : base(message) { }

		public OBReadException(Exception innerException)
			: base("There was an error reading an OBNode from the stream.", innerException)
		{
		}
	}
}
