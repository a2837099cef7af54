/*
 * Exposes the negation of another float provider: Value flips the source's sign, and each source
 * change is raised again with old and new values negated, so 2 to 5 becomes -2 to -5, with this
 * object as sender.
 */
using System;
using Halfling.Events;

namespace Halfling.Gui.Components.Values
{
	public partial class NegativeFloatProvider
	{
		public event EventHandler<ValueChangedEventArgs<float>> ValueChanged;
		
		public float Value => -_valProvider.Value;

		public NegativeFloatProvider(IValueProvider<float> valProvider)
		{
			if (valProvider == null)
				throw new ArgumentNullException(nameof(valProvider));
			
			_valProvider = valProvider;
			_valProvider.ValueChanged += WeakEventHandler<ValueChangedEventArgs<float>>.Create(OnValueChanged,
				e => _valProvider.ValueChanged -= e);
		}

		private void OnValueChanged(object sender, ValueChangedEventArgs<float> e)
		{
			ValueChanged?.Invoke(this, new ValueChangedEventArgs<float>(-e.OldValue, -e.NewValue));
		}
	}
}
