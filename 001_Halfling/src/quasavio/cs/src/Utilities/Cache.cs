/*
 * Gives default constructors for two nested types of the read buffer; the wrapper starts with its
 * own lock object, the largest end offset and a reference count of one.
 */
using System;

namespace NVorbis
{
    partial class StreamReadBuffer : IDisposable
    {
        partial class StreamWrapper
        {
            public StreamWrapper()
            {
                LockObject = new object();
                EofOffset = Int64.MaxValue;
                RefCount = 1;
            }
        }

        class SavedBuffer
        {
            public SavedBuffer()
            {
            }
        }
    }
}
