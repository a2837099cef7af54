using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Application;

namespace Halfling.Input
{
	#region Key and mouse button names

	/// <summary>
	/// The mouse buttons that an input binding can name.
	/// </summary>
	public enum MouseButtonType
	{
		LeftButton,
		RightButton,
		MiddleButton
	}

	public abstract partial class Keyboard
	{
		/// <summary>The key names that input bindings use, as <see cref="Key"/> values.</summary>
		public static Key Escape => Key.Escape;
		public static Key Semicolon => Key.Semicolon;
		public static Key F5 => Key.F5;
		public static Key F9 => Key.F9;
		public static Key F11 => Key.F11;
		public static Key P => Key.P;
		public static Key F => Key.F;
		public static Key Q => Key.Q;
		public static Key W => Key.W;
		public static Key E => Key.E;
		public static Key X => Key.X;
		public static Key Y => Key.Y;
		public static Key Z => Key.Z;
		public static Key LeftShift => Key.LeftShift;
		public static Key LeftControl => Key.LeftControl;
		public static Key LeftAlt => Key.LeftAlt;
		public static Key Return => Key.Return;
		public static Key Space => Key.Space;
		public static Key Tab => Key.Tab;
		public static Key Delete => Key.Delete;
		public static Key PageUp => Key.PageUp;
		public static Key PageDown => Key.PageDown;
		public static Key Left => Key.LeftArrow;
		public static Key Right => Key.RightArrow;
		public static Key Up => Key.UpArrow;
		public static Key Down => Key.DownArrow;
		public static Key OemPeriod => Key.Period;
		public static Key OemComma => Key.Comma;
	}

	#endregion

	public abstract partial class InputButton
	{
		/// <summary>
		/// Gets whether the button is as it was made. A fixed button always is; an <see cref="InputButtonBinding"/> is
		/// when its keys and mouse buttons are its defaults. Setting true puts a binding back to its defaults.
		/// </summary>
		public virtual bool IsDefault
		{
			get { return true; }
			set { if (!value) throw new NotSupportedException("This button has no bindings to change."); }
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
	/// Per input bucket scale factors (1 unless set). Inputs made with AddInputScaling(bucket) are scaled by them:
	/// an axis is multiplied by the scales of its buckets, a button counts as up while one of its buckets is at 0.
	/// </summary>
	public static class InputScaling
	{
		private static readonly Dictionary<int, float> s_scales = new Dictionary<int, float>();

		public static float GetScale(int bucket)
		{
			lock (s_scales)
			{
				float scale;
				return s_scales.TryGetValue(bucket, out scale) ? scale : 1f;
			}
		}

		public static void SetScale(int bucket, float scale)
		{
			if (float.IsNaN(scale)) throw new ArgumentOutOfRangeException(nameof(scale));
			lock (s_scales)
			{
				if (scale == 1f) s_scales.Remove(bucket);
				else s_scales[bucket] = scale;
			}
		}

		internal static float GetScale(IEnumerable<int> buckets)
		{
			float scale = 1f;
			foreach (int bucket in buckets) scale *= GetScale(bucket);
			return scale;
		}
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

	/// <summary>
	/// A named button bound to keys and mouse buttons, kept in the app preferences (and so in the settings file) under
	/// "Input." + name. The keys are read as hotkeys: each non-modifier key ends one, with the modifiers before it
	/// (Ctrl Y Ctrl Z = Ctrl+Y or Ctrl+Z); modifiers left at the end make one of their own. A hotkey with a main key
	/// is down when its keys are and no other Shift, Control or Alt is. The binding is down when one of its hotkeys
	/// or mouse buttons is, its enabled condition holds and none of its input buckets is scaled to 0.
	/// </summary>
	public class InputButtonBinding : InputButton
	{
		#region Fields

		/// <summary>The prefix of the preference keys that bindings are kept under.</summary>
		public const string PreferencePrefix = "Input.";

		private static readonly Key[][] s_modifierFamilies =
		{
			new[] { Key.LeftShift, Key.RightShift, Key.Shift },
			new[] { Key.LeftControl, Key.RightControl, Key.Control },
			new[] { Key.LeftAlt, Key.RightAlt, Key.Alt },
		};

		private readonly AppPreferences _prefs;
		private readonly Key[] _defaultKeys;
		private readonly MouseButtonType[] _defaultMouseButtons;
		private readonly List<int> _buckets = new List<int>();
		private Key[] _keys;
		private MouseButtonType[] _mouseButtons;
		private Key[][] _hotkeys;
		private Func<bool> _enabledCondition;
		private bool _persistent = true;

		#endregion

		#region Constructors

		public InputButtonBinding(AppPreferences prefs, string name, Key[] keyboardButtons, MouseButtonType[] mouseButtons)
		{
			if (prefs == null) throw new ArgumentNullException(nameof(prefs));
			if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));

			_prefs = prefs;
			Name = name;
			_defaultKeys = (Key[])(keyboardButtons ?? new Key[0]).Clone();
			_defaultMouseButtons = (MouseButtonType[])(mouseButtons ?? new MouseButtonType[0]).Clone();

			string saved;
			Key[] keys;
			MouseButtonType[] buttons;
			if (prefs.TryGet(PreferenceKey, out saved) && TryParse(saved, out keys, out buttons))
				SetBindings(keys, buttons, false);
			else
				SetBindings(_defaultKeys, _defaultMouseButtons, true);
		}

		#endregion

		#region Properties

		/// <summary>The name of the binding.</summary>
		public string Name { get; }

		/// <summary>The preference key that the binding is kept under.</summary>
		public string PreferenceKey => PreferencePrefix + Name;

		public override bool IsDefault
		{
			get { return _keys.SequenceEqual(_defaultKeys) && _mouseButtons.SequenceEqual(_defaultMouseButtons); }
			set { if (value) SetBindings(_defaultKeys, _defaultMouseButtons, true); }
		}

		public override bool IsDown => IsLive && AnyDown(true);

		public override bool WasDown => IsLive && AnyDown(false);

		private bool IsLive => (_enabledCondition == null || _enabledCondition()) && InputScaling.GetScale(_buckets) != 0f;

		#endregion

		#region Methods

		/// <summary>Makes the binding count as up while the input bucket is scaled to 0.</summary>
		public InputButtonBinding AddInputScaling(int bucket)
		{
			if (!_buckets.Contains(bucket)) _buckets.Add(bucket);
			return this;
		}

		/// <summary>Makes the binding count as up while the condition does not hold.</summary>
		public InputButtonBinding WithEnabledCondition(Func<bool> condition)
		{
			if (condition == null) throw new ArgumentNullException(nameof(condition));
			_enabledCondition = condition;
			return this;
		}

		/// <summary>Sets whether the binding is kept in the preferences; one that is not is always its defaults.</summary>
		public InputButtonBinding WithPersistence(bool persistent)
		{
			_persistent = persistent;
			if (persistent)
				Save();
			else
			{
				_prefs.Remove(PreferenceKey);
				SetBindings(_defaultKeys, _defaultMouseButtons, false);
			}
			return this;
		}

		public override string ToString() => Name + " (" + Format(_keys, _mouseButtons) + ")";

		protected override InputManager GetInputManager() => App.Input;

		private void SetBindings(Key[] keys, MouseButtonType[] mouseButtons, bool save)
		{
			_keys = (Key[])keys.Clone();
			_mouseButtons = (MouseButtonType[])mouseButtons.Clone();
			_hotkeys = SplitHotkeys(_keys);
			if (save) Save();
		}

		private void Save()
		{
			if (_persistent) _prefs.Set(PreferenceKey, Format(_keys, _mouseButtons));
		}

		private bool AnyDown(bool now)
		{
			InputManager im = App.Input;
			if (im == null) return false;

			Keyboard kb = im.Keyboard;
			if (kb != null)
			{
				foreach (Key[] hotkey in _hotkeys)
				{
					if (HotkeyDown(kb, hotkey, now)) return true;
				}
			}

			Mouse mouse = im.Mouse;
			if (mouse != null)
			{
				foreach (MouseButtonType button in _mouseButtons)
				{
					InputButton b = mouse[ToMouseButton(button)];
					if (now ? b.IsDown : b.WasDown) return true;
				}
			}
			return false;
		}

		private static bool HotkeyDown(Keyboard kb, Key[] hotkey, bool now)
		{
			foreach (Key key in hotkey)
			{
				if (!(now ? kb.KeyIsDown(key) : kb.KeyWasDown(key))) return false;
			}
			if (!IsModifier(hotkey[hotkey.Length - 1]))
			{
				// A hotkey with a main key: no modifier family it does not name may be down.
				foreach (Key[] family in s_modifierFamilies)
				{
					if (hotkey.Any(family.Contains)) continue;
					foreach (Key modifier in family)
					{
						if (modifier == family[family.Length - 1]) continue;
						if (now ? kb.KeyIsDown(modifier) : kb.KeyWasDown(modifier)) return false;
					}
				}
			}
			return true;
		}

		private static bool IsModifier(Key key)
		{
			return s_modifierFamilies.Any(f => f.Contains(key));
		}

		private static Key[][] SplitHotkeys(Key[] keys)
		{
			var hotkeys = new List<Key[]>();
			var current = new List<Key>();
			foreach (Key key in keys)
			{
				current.Add(key);
				if (!IsModifier(key))
				{
					hotkeys.Add(current.ToArray());
					current.Clear();
				}
			}
			if (current.Count > 0) hotkeys.Add(current.ToArray());
			return hotkeys.ToArray();
		}

		private static MouseButton ToMouseButton(MouseButtonType button)
		{
			switch (button)
			{
				case MouseButtonType.LeftButton: return MouseButton.Left;
				case MouseButtonType.RightButton: return MouseButton.Right;
				case MouseButtonType.MiddleButton: return MouseButton.Middle;
				default: throw new ArgumentOutOfRangeException(nameof(button));
			}
		}

		/// <summary>Writes bindings as "Key Key|MouseButton", e.g. "LeftControl Z|" or "Return|LeftButton".</summary>
		internal static string Format(Key[] keys, MouseButtonType[] mouseButtons)
		{
			return string.Join(" ", keys) + "|" + string.Join(" ", mouseButtons);
		}

		/// <summary>Reads what <see cref="Format"/> writes; false for anything else (unknown names included).</summary>
		internal static bool TryParse(string text, out Key[] keys, out MouseButtonType[] mouseButtons)
		{
			keys = null;
			mouseButtons = null;
			if (text == null) return false;
			string[] halves = text.Split('|');
			if (halves.Length != 2) return false;

			var keyList = new List<Key>();
			foreach (string name in halves[0].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				Key key;
				if (!Enum.TryParse(name, false, out key) || !Enum.IsDefined(typeof(Key), key)) return false;
				keyList.Add(key);
			}
			var buttonList = new List<MouseButtonType>();
			foreach (string name in halves[1].Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
			{
				MouseButtonType button;
				if (!Enum.TryParse(name, false, out button) || !Enum.IsDefined(typeof(MouseButtonType), button)) return false;
				buttonList.Add(button);
			}
			keys = keyList.ToArray();
			mouseButtons = buttonList.ToArray();
			return true;
		}

		#endregion
	}

	/// <summary>
	/// Makes input bindings that are kept in the app preferences.
	/// </summary>
	public static class InputBindingPreferences
	{
		/// <summary>A button bound to the keys (read as hotkeys, see <see cref="InputButtonBinding"/>) and mouse button.</summary>
		public static InputButtonBinding NewButtonBinding(this AppPreferences prefs, string name, Key[] keyboardButtons = null, MouseButtonType? mouseButtons = null)
		{
			return new InputButtonBinding(prefs, name, keyboardButtons, mouseButtons.HasValue ? new[] { mouseButtons.Value } : null);
		}

		/// <summary>A button bound to the key and mouse button.</summary>
		public static InputButtonBinding NewButtonBinding(this AppPreferences prefs, string name, Key keyboardButtons, MouseButtonType? mouseButtons = null)
		{
			return prefs.NewButtonBinding(name, new[] { keyboardButtons }, mouseButtons);
		}
	}
}
