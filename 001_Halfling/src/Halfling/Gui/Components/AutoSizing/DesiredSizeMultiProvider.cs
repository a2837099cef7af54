/*
 * Combines the desired screen sizes of several child providers into one, by summing them or taking
 * the largest or smallest, with separate rules for width and height. Results are cached. A child's
 * change event only marks the matching axis as stale and is passed on to this object's own
 * listeners. The next read of that axis re-reads every child and recombines them. Both axes start
 * stale, so the first read always computes.
 */
using Halfling.Events;

using System;
using System.Collections.Generic;

namespace Halfling.Gui.Components.AutoSizing
{
    public class DesiredSizeMultiProvider : IDesiredSizeProvider
    {
        /// <summary>
        /// A private copy of the caller's array, so later changes to that array don't alter the set
        /// of children.
        /// </summary>
        private readonly IDesiredSizeProvider[] _providers;
        private readonly DesiredSizeMultiOperation _widthOperation;
        private readonly DesiredSizeMultiOperation _heightOperation;
        /// <summary>
        /// Cached width, meaningful only while _needsRefreshWidth is false.
        /// </summary>
        private float p_desiredScreenWidth;
        private bool _needsRefreshWidth;
        private float p_desiredScreenHeight;
        private bool _needsRefreshHeight;

        public event EventHandler<EventArgs> DesiredScreenWidthPotentiallyChanged;
        public event EventHandler<EventArgs> DesiredScreenHeightPotentiallyChanged;

        public float DesiredScreenWidth
        {
            get
            {
                // Recomputes only on the first read or after a child reported a width change;
                // otherwise it returns the cached value without querying any child.
                if (_needsRefreshWidth)
                {
                    p_desiredScreenWidth = CombineDesiredSizes(_widthOperation, GetWidths());
                    _needsRefreshWidth = false;
                }

                return p_desiredScreenWidth;
            }
        }

        public float DesiredScreenHeight
        {
            get
            {
                if (_needsRefreshHeight)
                {
                    p_desiredScreenHeight = CombineDesiredSizes(_heightOperation, GetHeights());
                    _needsRefreshHeight = false;
                }

                return p_desiredScreenHeight;
            }
        }

        /// <summary>
        /// Uses the same operation for both axes.
        /// </summary>
        public DesiredSizeMultiProvider(DesiredSizeMultiOperation operation, params IDesiredSizeProvider[] providers)
            : this(operation, operation, providers)
        {
        }

        public DesiredSizeMultiProvider(DesiredSizeMultiOperation widthOperation, DesiredSizeMultiOperation heightOperation, params IDesiredSizeProvider[] providers)
        {
            _needsRefreshWidth = true;
            _needsRefreshHeight = true;

            if (providers == null)
            {
                throw new ArgumentNullException(nameof(providers));
            }

            _widthOperation = widthOperation;
            _heightOperation = heightOperation;
            // Clone copies only the array; the provider objects themselves are shared with the
            // caller.
            _providers = (IDesiredSizeProvider[])providers.Clone();

            for (int i = 0; i < _providers.Length; i++)
            {
                IDesiredSizeProvider p = _providers[i];
                // Width and height events are hooked separately, so a change on one axis does not
                // force recomputing the other.
                WeakEventHandler.Subscribe<IDesiredSizeProvider, EventArgs>(p, nameof(p.DesiredScreenWidthPotentiallyChanged), OnDesiredScreenWidthPotentiallyChanged, false);
                WeakEventHandler.Subscribe<IDesiredSizeProvider, EventArgs>(p, nameof(p.DesiredScreenHeightPotentiallyChanged), OnDesiredScreenHeightPotentiallyChanged, false);
            }
        }

        private void OnDesiredScreenWidthPotentiallyChanged(object sender, EventArgs e)
        {
            // The flag is set before raising, so a listener that reads DesiredScreenWidth in its
            // handler gets the recomputed value; the event carries this object as sender, not the
            // child.
            _needsRefreshWidth = true;
            DesiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
        }

        private void OnDesiredScreenHeightPotentiallyChanged(object sender, EventArgs e)
        {
            _needsRefreshHeight = true;
            DesiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// A lazy sequence: child widths are read only as CombineDesiredSizes enumerates it.
        /// </summary>
        private IEnumerable<float> GetWidths()
        {
            for (int i = 0; i < _providers.Length; i++)
            {
                IDesiredSizeProvider p = _providers[i];
                yield return p.DesiredScreenWidth;
            }
        }

        private IEnumerable<float> GetHeights()
        {
            for (int i = 0; i < _providers.Length; i++)
            {
                IDesiredSizeProvider p = _providers[i];
                yield return p.DesiredScreenHeight;
            }
        }

        private static float CombineDesiredSizes(DesiredSizeMultiOperation operation, IEnumerable<float> sizes)
        {
            switch (operation)
            {
                // Sum: child sizes 10 and 20 give 30, and no children give 0.
                case DesiredSizeMultiOperation.Add:
                    float a = 0;
                    foreach (float s in sizes)
                    {
                        a += s;
                    }
                    return a;

                // Largest value: 10 and 20 give 20, and with no children the result stays
                // float.MinValue.
                case DesiredSizeMultiOperation.Max:
                    float max = float.MinValue;
                    foreach (float s in sizes)
                    {
                        max = Mathx.Max(max, s);
                    }
                    return max;

                // Smallest value: 10 and 20 give 10, and with no children the result stays
                // float.MaxValue.
                case DesiredSizeMultiOperation.Min:
                    float min = float.MaxValue;
                    foreach (float s in sizes)
                    {
                        min = Mathx.Min(min, s);
                    }
                    return min;

                // An operation outside the three above fails here, when a size is first read, not
                // in the constructor.
                default:
                    throw new NotSupportedException(string.Format("Unknown {0} '{1}'.",
                        nameof(DesiredSizeMultiOperation), operation));
            }
        }
    }
}
