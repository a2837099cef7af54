/*
 * Combines the desired screen widths and heights of several size providers into one value per
 * axis, using a sum, maximum or minimum chosen separately for each axis. Each axis value is
 * cached. When a provider raises a change event, the matching refresh flag is set and the event is
 * re-raised from this object. The next read of that axis re-queries every provider and recombines
 * the values, while the other axis keeps its cached value.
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
				// Recomputed only on the first read, because the constructor sets both flags, or
				// after some provider has signalled a width change.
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
			DesiredSizeMultiOperation operation,
			params IDesiredSizeProvider[] providers)
			: this(operation, operation, providers)
		{
		}

		public DesiredSizeMultiProvider(
			DesiredSizeMultiOperation widthOperation,
			DesiredSizeMultiOperation heightOperation,
			params IDesiredSizeProvider[] providers)
		{
			_needsRefreshWidth = true;
			_needsRefreshHeight = true;

			if (providers == null)
			{
				throw new ArgumentNullException("providers");
			}

			_widthOperation = widthOperation;
			_heightOperation = heightOperation;
			// The array is copied, so later changes to the caller's array do not change which
			// providers are combined.
			_providers = (IDesiredSizeProvider[])providers.Clone();

			for (int i = 0; i < _providers.Length; i++)
			{
				// A fresh local for each iteration makes each unsubscribe lambda remove the
				// handler from its own provider, not from the last one in the array.
				var dsp = _providers[i];

				dsp.DesiredScreenWidthPotentiallyChanged += WeakEventHandler<EventArgs>.Create(OnDesiredScreenWidthPotentiallyChanged, e => { dsp.DesiredScreenWidthPotentiallyChanged -= e; });
				dsp.DesiredScreenHeightPotentiallyChanged += WeakEventHandler<EventArgs>.Create(OnDesiredScreenHeightPotentiallyChanged, e => { dsp.DesiredScreenHeightPotentiallyChanged -= e; });
			}
		}

		#region Private Methods

		private void OnDesiredScreenWidthPotentiallyChanged(object sender, EventArgs e)
		{
			_needsRefreshWidth = true;
			// The flag is set before the event is re-raised, so a listener that reads
			// DesiredScreenWidth inside the event gets a recomputed value.
			DesiredScreenWidthPotentiallyChanged?.Invoke(this, EventArgs.Empty);
		}

		private void OnDesiredScreenHeightPotentiallyChanged(object sender, EventArgs e)
		{
			_needsRefreshHeight = true;
			DesiredScreenHeightPotentiallyChanged?.Invoke(this, EventArgs.Empty);
		}

		private IEnumerable<float> GetWidths()
		{
			foreach (var c in _providers)
			{
				yield return c.DesiredScreenWidth;
			}
		}

		private IEnumerable<float> GetHeights()
		{
			foreach (var c in _providers)
			{
				yield return c.DesiredScreenHeight;
			}
		}

		private static float CombineDesiredSizes(
			DesiredSizeMultiOperation operation, IEnumerable<float> sizes)
		{
			switch (operation)
			{
				case DesiredSizeMultiOperation.Add:
				{
					float sum = 0f;
					foreach (var size in sizes)
					{
						sum += size;
					}
					return sum;
				}
				case DesiredSizeMultiOperation.Max:
				{
					// With no providers the loop never runs, so Max returns float.MinValue, Min
					// below returns float.MaxValue and Add above returns 0.
					float max = float.MinValue;
					foreach (var size in sizes)
					{
						max = Mathx.Max(max, size);
					}
					return max;
				}
				case DesiredSizeMultiOperation.Min:
				{
					float min = float.MaxValue;
					foreach (var size in sizes)
					{
						min = Mathx.Min(min, size);
					}
					return min;
				}
			}

			throw new NotSupportedException(string.Format(
				"Unknown DesiredSizeMultiOperation '{0}'.", operation));
		}

		#endregion
	}
}
