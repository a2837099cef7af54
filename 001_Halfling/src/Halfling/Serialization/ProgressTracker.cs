/*
 * Pools progress sub-operations, each holding a name, a step count and its weight in parent steps.
 * A separate disposable ends the tracker's current sub-operation when disposed, so a using block
 * can scope one.
 */
using System;

using Halfling.Pooling;

namespace Halfling.Serialization
{
	public partial class ProgressTracker : IDisposable
	{
		public partial class SubOperationEnder : IDisposable
		{
			public SubOperationEnder (ProgressTracker pt)
			{
				if (pt == null)
					throw new ArgumentNullException ("pt");

				_pt = pt;
			}
			public void Dispose ()
				{ _pt.EndSubOperation (); }
		}
		private partial class SubOperation : IDisposable
		{
			static SubOperation ()
			{
				// The pool can only build instances through this lambda, because the constructor
				// is private.
				ObjectPool<SubOperation>.Allocator = new Allocator<SubOperation> (()=> new SubOperation ());
				ObjectPool<SubOperation>.NewBatchCount = 32;
			}
			private SubOperation ()
				{ }

			public static SubOperation Alloc (float steps, float stepsInParent, string name)
			{
				SubOperation so = ObjectPool<SubOperation>.Alloc ();
				so.StepsInParent = stepsInParent;
				so.MaxSteps = steps;
				so.Name = name;
				// Pooled instances keep their earlier progress, so it is reset here.
				so.CurSteps = 0;
				return so;
			}
			/// <summary>
			/// Returns this instance to the pool, so it must not be used afterward.
			/// </summary>
			public void Dispose ()
				{ ObjectPool<SubOperation>.Recycle (this); }
		}
	}
}
