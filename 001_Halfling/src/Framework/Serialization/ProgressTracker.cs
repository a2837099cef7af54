/*
 * Tracks nested progress as a stack of slices. Each slice counts its own progress up to
 * InternalSize, and when it is popped it adds SizeInParent to the slice below it. The root slice
 * is 1 in both scales, so GetProgress returns a fraction of the whole job. Callers push a slice
 * before a sub-task, report progress into it, and pop it when the sub-task is done, so each pop
 * must match a push. The methods lock the stack, so workers may report progress while another
 * thread reads progress or names.
 */
using System;
using System.Collections.Generic;

namespace Halfling.Serialization
{
    public class ProgressTracker
    {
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

        private readonly Stack<Slice> _slices
            = new Stack<Slice>();

        public ProgressTracker(string rootSliceName = null)
        {
            _slices.Push(new Slice(1f, 1f, rootSliceName));
        }

        public void PushSlice(float sizeInParent, float internalSize, string name = null)
        {
            lock (_slices)
            {
                _slices.Push(new Slice(sizeInParent, internalSize, name));
            }
        }

        public void IncreaseProgress(float progress)
        {
            lock (_slices)
            {
                var slice = _slices.Peek();
                // Progress is clamped at InternalSize, so extra reports past the end are ignored.
                slice.CurrentProgress = Math.Min(slice.CurrentProgress + progress, slice.InternalSize);
            }
        }

        public void PopSlice()
        {
            lock (_slices)
            {
                // The root slice can never be popped; a pop without a matching push throws
                // instead.
                if (_slices.Count <= 1)
                {
                    throw new InvalidOperationException("Too many calls to PopSlice().");
                }

                var topSlice = _slices.Pop();
                // The monitor is re-entrant, so IncreaseProgress can take the same lock again. The
                // popped slice counts as fully done, whatever progress it actually reached.
                IncreaseProgress(topSlice.SizeInParent);
            }
        }

        public float GetProgress()
        {
            lock (_slices)
            {
                float sum = 0;
                // The stack enumerates from the top down, and each slice's scaled share feeds into
                // the slice below. Example: the root (1,1) has 0.2 done, and a child (0.5,10) has
                // 5 done. The child gives (5+0)/10*0.5 = 0.25, and the root then gives
                // (0.2+0.25)/1*1 = 0.45.
                foreach (var slice in _slices)
                {
                    var val = slice.CurrentProgress + sum;
                    var ratio = val / slice.InternalSize;
                    sum = ratio * slice.SizeInParent;
                }
                return sum;
            }
        }

        public string GetCurrentName()
        {
            lock (_slices)
            {
                return _slices.Count > 0 ? _slices.Peek().Name ?? "" : "";
            }
        }

        public string GetFullName()
        {
            lock (_slices)
            {
                string ret = "";
                // The loop walks from the top down and prefixes each name, so the result reads
                // root->…->top. Slices with null or empty names are skipped.
                foreach (var slice in _slices)
                {
                    if (!string.IsNullOrEmpty(slice.Name))
                    {
                        ret = string.IsNullOrEmpty(ret) ? slice.Name : $"{slice.Name}->{ret}";
                    }
                }
                return ret;
            }
        }
    }
}
