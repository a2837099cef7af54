/*
 * Pooled MemoryStream that is rewound and truncated to zero length on recycle, so each Alloc
 * starts empty.
 */
using System.IO;

namespace Halfling.Pooling
{
    public class TempMemoryStream : MemoryStream
    {
        static TempMemoryStream()
        {
            ObjectPool<TempMemoryStream>.Allocator = () => new TempMemoryStream();
            ObjectPool<TempMemoryStream>.Deinitializer = obj => { obj.Position = 0; obj.SetLength(0); };
        }

        private TempMemoryStream() : base()
        {
        }

        public new static TempMemoryStream Alloc()
        {
            return ObjectPool<TempMemoryStream>.Alloc();
        }

        public new void Dispose()
        {
            ObjectPool<TempMemoryStream>.Recycle(this);
        }
        /// <summary>
        /// Close and using blocks reach this override, so they recycle the stream instead of
        /// closing it, and it stays usable in the pool.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            Dispose();
        }
    }
}
