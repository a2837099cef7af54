using System;

namespace Halfling.Serialization
{
	public partial class ProgressTracker
	{
		/// <summary>
		/// Ends a sub-operation when disposed (for using statements).
		/// </summary>
		public class SubOperationEnder : IDisposable
		{
			private ProgressTracker _pt;

			public SubOperationEnder(ProgressTracker pt)
			{
				_pt = pt ?? throw new ArgumentNullException(nameof(pt));
			}

			public void Dispose()
			{
				_pt?.EndSubOperation();
				_pt = null;
			}
		}

		/// <summary>
		/// Starts a sub-operation of the specified number of steps, which counts as stepsInParent steps of the current one.
		/// </summary>
		public SubOperationEnder BeginSubOperation(float steps, string name = null, float stepsInParent = 1.0f)
		{
			PushSlice(stepsInParent, steps, name);
			return new SubOperationEnder(this);
		}

		/// <summary>
		/// Ends the current sub-operation; it counts as complete in its parent.
		/// </summary>
		public void EndSubOperation()
		{
			PopSlice();
		}

		/// <summary>
		/// Advances the current operation by one step.
		/// </summary>
		public void IncreaseProgress()
		{
			IncreaseProgress(1.0f);
		}
	}
}
