/*
 * Pooled roulette wheels: the static constructor registers an allocator and a Clear step for
 * recycling, Alloc takes a wheel from the current thread's pool, and Dispose returns it.
 */
using System;
using Halfling.Random;

namespace Halfling.Pooling
{
    public class TempRouletteWheel<T> : RouletteWheel<T>, IDisposable
    {
        static TempRouletteWheel()
        {
            ObjectPool<TempRouletteWheel<T>>.Allocator = () => new TempRouletteWheel<T>();
            ObjectPool<TempRouletteWheel<T>>.Deinitializer = obj => obj.Clear();
        }

        private TempRouletteWheel()
        {
        }

        public static TempRouletteWheel<T> Alloc()
        {
            return ObjectPool<TempRouletteWheel<T>>.Alloc();
        }

        public void Dispose()
        {
            ObjectPool<TempRouletteWheel<T>>.Recycle(this);
        }
    }
}
