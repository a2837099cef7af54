using System;
using System.Collections.Generic;
using Halfling.Application;

namespace Halfling.Input
{
	/// <summary>
	/// Makes input bindings that are kept in the app preferences.
	/// </summary>
	public static class InputBindingPreferences
	{
		/// <summary>A button bound to the keys (read as hotkeys, see <see cref="InputButtonBinding"/>) and mouse button,
		/// read from the app's input manager.</summary>
		public static InputButtonBinding NewButtonBinding(this AppPreferences prefs, string name, Key[] keyboardButtons = null, MouseButtonType? mouseButtons = null)
		{
			return new InputButtonBinding(prefs, name, keyboardButtons, mouseButtons.HasValue ? new[] { mouseButtons.Value } : null, () => App.Input);
		}

		/// <summary>A button bound to the key and mouse button.</summary>
		public static InputButtonBinding NewButtonBinding(this AppPreferences prefs, string name, Key keyboardButtons, MouseButtonType? mouseButtons = null)
		{
			return prefs.NewButtonBinding(name, new[] { keyboardButtons }, mouseButtons);
		}
	}

	/// <summary>
	/// A button that stays down or up as it was made.
	/// </summary>
	public class ConstantInputButton : InputButton
	{
		private readonly bool _isDown;

		public ConstantInputButton(bool isDown)
		{
			_isDown = isDown;
		}

		public override bool IsDown => _isDown;

		public override bool WasDown => _isDown;

		protected override InputManager GetInputManager() => App.Input;
	}

	/// <summary>
	/// An axis whose values come from delegates; scaled by the input buckets added with <see cref="AddInputScaling"/>.
	/// </summary>
	public class DelegatedScaledInputAxis : InputAxis
	{
		private readonly Func<float> _value;
		private readonly Func<float> _prevValue;
		private readonly List<int> _buckets = new List<int>();

		public DelegatedScaledInputAxis(Func<float> value, Func<float> prevValue)
		{
			if (value == null) throw new ArgumentNullException(nameof(value));
			if (prevValue == null) throw new ArgumentNullException(nameof(prevValue));
			_value = value;
			_prevValue = prevValue;
		}

		public override float Value => _value() * InputScaling.GetScale(_buckets);

		public override float PrevValue => _prevValue() * InputScaling.GetScale(_buckets);

		/// <summary>Scales this axis by the scale of the input bucket.</summary>
		public DelegatedScaledInputAxis AddInputScaling(int bucket)
		{
			if (!_buckets.Contains(bucket)) _buckets.Add(bucket);
			return this;
		}

		protected override InputManager GetInputManager() => App.Input;
	}
}
