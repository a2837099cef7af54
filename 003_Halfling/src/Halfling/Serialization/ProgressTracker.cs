/*
 * Tracks nested progress as a stack of slices. PushSlice opens a sub-range, IncreaseProgress
 * advances the top slice, and PopSlice closes the top slice by crediting its full SizeInParent to
 * the slice below. GetProgress folds the stack from top to bottom into one value for the root.
 * Every public method except the constructor locks the stack, so one tracker can be advanced and
 * polled from different threads.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Serialization
{
	public partial class ProgressTracker
	{
		/// <summary>
		/// CurrentProgress runs from 0 up to InternalSize, and SizeInParent is what the slice below
		/// gains when this one is popped.
		/// </summary>
		private class Slice
		{
			public readonly float SizeInParent;
			public readonly float InternalSize;
			public readonly string Name;
			public float CurrentProgress;

			public Slice(float sizeInParent, float internalSize, string name)
			{
				SizeInParent = sizeInParent;
				InternalSize = internalSize;
				Name = name;
			}
		}

		private readonly Stack<Slice> _slices = new Stack<Slice>();

		public ProgressTracker(string rootSliceName = null)
		{
			// This root slice is never popped, so Peek always finds a slice.
			_slices.Push(new Slice(1, 1, rootSliceName));
		}

		public void PushSlice(float sizeInParent, float internalSize, string name = null)
		{
			lock(_slices)
			{
				_slices.Push(new Slice(sizeInParent, internalSize, name));
			}
		}

		public void IncreaseProgress(float progress)
		{
			lock(_slices)
			{
				Slice slice = _slices.Peek();
				// Clamped: adding 3 to a slice at 9 of 10 leaves it at 10.
				slice.CurrentProgress = Math.Min(slice.CurrentProgress + progress, slice.InternalSize);
			}
		}

		public void PopSlice()
		{
			lock(_slices)
			{
				if(_slices.Count <= 1)
				{
					throw new InvalidOperationException("Too many calls to PopSlice().");
				}

				Slice slice = _slices.Pop();
				// Runs after the pop, so the credit lands on the new top. The lock is re-entrant,
				// so the nested lock in IncreaseProgress does not block.
				IncreaseProgress(slice.SizeInParent);
			}
		}

		public float GetProgress()
		{
			lock(_slices)
			{
				float internalProgress = 0;
				// Enumeration starts at the top. Example: a root (1,1) at 0 under a pushed
				// (0.5,10) slice at 4 gives 4/10*0.5 = 0.2 for the top slice, then (0+0.2)/1*1 =
				// 0.2 for the root.
				foreach(Slice c in _slices)
				{
					float progress2 = c.CurrentProgress + internalProgress;
					float progressPercentage = progress2 / c.InternalSize;
					internalProgress = progressPercentage * c.SizeInParent;
				}
				return internalProgress;
			}
		}

		public string GetCurrentName()
		{
			lock(_slices)
			{
				// A slice pushed without a name reports an empty string.
				return _slices.Count > 0 ? _slices.Peek().Name ?? "" : "";
			}
		}

		public string GetFullName()
		{
			lock(_slices)
			{
				string fullName = "";
				// Visiting the top first and prepending each name makes the result read from the
				// root outward. "Load" under "Level" gives "Load->Level", and unnamed slices are
				// skipped.
				foreach(Slice c in _slices)
				{
					if(!string.IsNullOrEmpty(c.Name))
					{
						if(string.IsNullOrEmpty(fullName))
						{
							fullName = c.Name;
						}
						else
						{
							fullName = c.Name + "->" + fullName;
						}
					}
				}
				return fullName;
			}
		}
	}
}
