/*
 * Pools reusable memory streams: the pool creates them through the private constructor, Alloc
 * takes one out, and any dispose path returns it once, emptied to length zero.
 */
using System.IO;

namespace Halfling.Pooling
{
    public class TempMemoryStream : MemoryStream
    {
        static TempMemoryStream()
        {
            ObjectPool<TempMemoryStream>.Allocator = () => new TempMemoryStream();
            ObjectPool<TempMemoryStream>.Deinitializer = obj =>
            {
                obj.Position = 0;
                obj.SetLength(0);
            };
        }

        private bool recycled;

        private TempMemoryStream()
        {
        }

        public static TempMemoryStream Alloc()
        {
            TempMemoryStream obj = ObjectPool<TempMemoryStream>.Alloc();
            obj.recycled = false;
            return obj;
        }

        public void Dispose()
        {
            // A second dispose of the same checkout returns here, so the stream is not queued in
            // the pool twice.
            if (recycled)
                return;
            recycled = true;
            ObjectPool<TempMemoryStream>.Recycle(this);
        }

        protected override void Dispose(bool disposing)
        {
            // Close and using route here, so they recycle the stream instead of releasing it.
            Dispose();
        }
    }
}
