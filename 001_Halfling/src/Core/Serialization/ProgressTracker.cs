using System;
using Halfling.Pooling;

namespace Halfling.Serialization
{
    /// <summary>
    /// Allows tracking of significant long running or complex processes on a object instance.
    /// </summary>
    public partial class ProgressTracker : IDisposable
    {
        #region SubOperationEnder
        /// <summary>
        /// Helper class for the ProgressTracker that provides automatic sub-operation ending for using statements.
        /// </summary>
        public partial class SubOperationEnder : IDisposable
        {
            #region Constructor/Destructor
            /// <summary>
            /// Creates a new instance of the SubOperationEnder class that calls EndSubOperation on it's parent ProgressTracker.
            /// </summary>
            public SubOperationEnder( ProgressTracker pt )
            {
                if ( pt == null )
                    throw new ArgumentNullException( "pt" );
                _pt = pt;
            }
            #endregion
            #region IDisposable Members
            /// <summary>
            /// Ends the current sub-operation of the parent ProgressTracker.
            /// </summary>
            public void Dispose()
            {
                _pt.EndSubOperation();
            }
            #endregion
        }
        #endregion
        #region SubOperation
        private partial class SubOperation : IDisposable
        {
            #region Static constructor
            static SubOperation()
            {
                ObjectPool<SubOperation>.Allocator = () => new SubOperation();
                ObjectPool<SubOperation>.NewBatchCount = 32;
            }
            #endregion
            #region Constructor/Destructor
            private SubOperation()
            {
            }
            #endregion
            #region Methods
            public static SubOperation Alloc( float steps, float stepsInParent, string name )
            {
                var subOp = ObjectPool<SubOperation>.Alloc();
                subOp.StepsInParent = stepsInParent;
                subOp.MaxSteps = steps;
                subOp.Name = name;
                subOp.CurSteps = 0f;
                return subOp;
            }
            public void Dispose()
            {
                ObjectPool<SubOperation>.Recycle( this );
            }
            #endregion
        }
        #endregion
    }
}
