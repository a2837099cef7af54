/*
 * Combines two float providers into one Vector2D provider. It starts from both current values,
 * then updates an inner SimpleValueProvider whenever either source changes; ValueChanged
 * subscribers are forwarded straight to that inner provider, which was created with this object as
 * sender.
 */
using System;
using Halfling.Events;
using Halfling.Geometry;

namespace Halfling.Gui.Components.Values
{
	/// <summary>
	/// A ValueProvider that is composed of two underlying value providers, X and Y,
	/// and uses the results as components of a Vector2D.
	/// </summary>
	public partial class TwoFloatProvider
	{
		public event EventHandler<ValueChangedEventArgs<Vector2D>> ValueChanged
		{
			add => _valProvider.ValueChanged += value;
			remove => _valProvider.ValueChanged -= value;
		}
		
		public Vector2D Value => _valProvider.Value;
		
		public TwoFloatProvider(IValueProvider<float> x, IValueProvider<float> y)
		{
			if (x == null) throw new ArgumentNullException(nameof(x));
			if (y == null) throw new ArgumentNullException(nameof(y));
			
			_valProvider = new SimpleValueProvider<Vector2D>(new Vector2D(x.Value, y.Value), this);
			x.ValueChanged += WeakEventHandler<ValueChangedEventArgs<float>>
				.Create(OnXValueChanged, e => x.ValueChanged -= e);
			y.ValueChanged += WeakEventHandler<ValueChangedEventArgs<float>>
				.Create(OnYValueChanged, e => y.ValueChanged -= e);
		}

		private void OnXValueChanged(object sender, ValueChangedEventArgs<float> e)
		{
			// The edited vector is assigned back through the Value setter, which raises
			// ValueChanged only if the result differs by Equals from the stored vector.
			var val = _valProvider.Value;
			val.X = e.NewValue;
			_valProvider.Value = val;
		}
		
		private void OnYValueChanged(object sender, ValueChangedEventArgs<float> e)
		{
			var val = _valProvider.Value;
			val.Y = e.NewValue;
			_valProvider.Value = val;
		}
	}
}
