/*
 * Combines the desired sizes of several providers into one width and one height by summing them or
 * taking their maximum or minimum, and each axis can use its own operation. The constructor
 * subscribes to both change events of every provider. When one fires, the matching axis is marked
 * stale and the change is re-raised with this object as sender. A stale axis is recomputed on its
 * next read and cached until another change arrives.
 */
using System;
using System.Collections.Generic;
using Halfling.Events;

namespace Halfling.Gui.Components.AutoSizing
{
    public partial class DesiredSizeMultiProvider
    {
        public event EventHandler<EventArgs> DesiredScreenWidthPotentiallyChanged;
        public event EventHandler<EventArgs> DesiredScreenHeightPotentiallyChanged;
        
        public float DesiredScreenWidth
        {
            get
            {
                // Recomputes only on the first read or after a provider signalled a change; if
                // combining throws, the flag stays set and the next read retries.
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

        public DesiredSizeMultiProvider(
            DesiredSizeMultiOperation operation, params IDesiredSizeProvider[] providers)
            : this(operation, operation, providers) { }

        public DesiredSizeMultiProvider(
            DesiredSizeMultiOperation widthOperation, DesiredSizeMultiOperation heightOperation,
            params IDesiredSizeProvider[] providers)
        {
            // Both axes start stale, so the first read of each computes it from the providers.
            _needsRefreshWidth = true;
            _needsRefreshHeight = true;

            if (providers == null)
                throw new ArgumentNullException("providers");

            _widthOperation = widthOperation;
            _heightOperation = heightOperation;
            // Cloning keeps later changes to the caller's array from altering which providers are
            // combined.
            _providers = (IDesiredSizeProvider[])providers.Clone();

            for (int i = 0; i < _providers.Length; i++)
            {
                IDesiredSizeProvider provider = _providers[i];
                // Each provider is subscribed by event name through WeakEventHandler for both
                // axes.
                WeakEventHandler.Subscribe<IDesiredSizeProvider, EventArgs>(
                    provider, "DesiredScreenWidthPotentiallyChanged", OnDesiredScreenWidthPotentiallyChanged, false);
                WeakEventHandler.Subscribe<IDesiredSizeProvider, EventArgs>(
                    provider, "DesiredScreenHeightPotentiallyChanged", OnDesiredScreenHeightPotentiallyChanged, false);
            }
        }

        private void OnDesiredScreenWidthPotentiallyChanged(object sender, EventArgs e)
        {
            // Marking the axis stale before raising lets a listener that reads DesiredScreenWidth
            // inside its handler get the new combined value.
            _needsRefreshWidth = true;
            var handler = DesiredScreenWidthPotentiallyChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        private void OnDesiredScreenHeightPotentiallyChanged(object sender, EventArgs e)
        {
            _needsRefreshHeight = true;
            var handler = DesiredScreenHeightPotentiallyChanged;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Lazily yields each provider's current width, so values are read during combining rather
        /// than when the cache was invalidated.
        /// </summary>
        private IEnumerable<float> GetWidths()
        {
            foreach (IDesiredSizeProvider dsp in _providers)
                yield return dsp.DesiredScreenWidth;
        }

        private IEnumerable<float> GetHeights()
        {
            foreach (IDesiredSizeProvider dsp in _providers)
                yield return dsp.DesiredScreenHeight;
        }

        /// <summary>
        /// With no providers, Add returns 0, Max returns float.MinValue and Min returns
        /// float.MaxValue. For widths 10, 30 and 20, Add gives 60, Max gives 30 and Min gives 10.
        /// </summary>
        private static float CombineDesiredSizes(DesiredSizeMultiOperation operation, IEnumerable<float> sizes)
        {
            switch (operation)
            {
                case DesiredSizeMultiOperation.Add:
                    float sum = 0;
                    foreach (float size in sizes)
                        sum += size;
                    return sum;

                case DesiredSizeMultiOperation.Max:
                    float max = float.MinValue;
                    foreach (float size in sizes)
                        max = Mathx.Max(max, size);
                    return max;

                case DesiredSizeMultiOperation.Min:
                    float min = float.MaxValue;
                    foreach (float size in sizes)
                        min = Mathx.Min(min, size);
                    return min;

                default:
                    // The constructor accepts an undefined operation value, which only fails here
                    // on the first read of that axis.
                    throw new NotSupportedException(string.Format("Unknown DesiredSizeMultiOperation '{0}'.", operation));
            }
        }
    }
}
