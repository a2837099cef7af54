/*
 * Links a progress tracker's sub-operations to disposal. Disposing an ender ends the tracker's
 * current sub-operation, so a using block brackets one unit of work. Sub-operation records come
 * from an object pool and go back to it.
 */
using System;

namespace Halfling.Serialization
{
    /// <summary>
    /// Used to output progress of a long running operation to some log.
    /// A long running operation is sub divided into sub operations
    /// which can be tracked.
    /// </summary>
    public partial class ProgressTracker : IDisposable
    {
        public partial class SubOperationEnder : IDisposable
        {
            public SubOperationEnder(ProgressTracker pt)
            {
                // Rejecting null here lets Dispose call the tracker without a check.
                if (pt == null) throw new ArgumentNullException("pt");
                _pt = pt;
            }

            public void Dispose()
            {
                _pt.EndSubOperation();
            }
        }

        private partial class SubOperation : IDisposable
        {
            /// <summary>
            /// Registers the pool allocator, which can reach the private constructor, before any
            /// Alloc runs.
            /// </summary>
            static SubOperation()
            {
                Pooling.ObjectPool<SubOperation>.Allocator =
                    new Pooling.Allocator<SubOperation>(() => { return new SubOperation(); });
                Pooling.ObjectPool<SubOperation>.NewBatchCount = 32;
            }

            private SubOperation()
            {
                
            }

            public static SubOperation Alloc(float steps, float stepsInParent, string name)
            {
                // A pooled instance keeps its values from its last use, so every field is set
                // here.
                var so = Pooling.ObjectPool<SubOperation>.Alloc();
                so.StepsInParent = stepsInParent;
                so.MaxSteps = steps;
                so.Name = name;
                so.CurSteps = 0;
                return so;
            }

            public void Dispose()
            {
                // Returns this instance to the pool, so it must not be used afterward.
                Pooling.ObjectPool<SubOperation>.Recycle(this);
            }
        }
    }
}
