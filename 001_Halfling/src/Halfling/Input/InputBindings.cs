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
		/// <summary>
		/// The key names that input bindings use, as the <see cref="Key"/> values of the virtual (layout) keys that the
		/// input manager polls; the left modifier names stand for either modifier key.
		/// </summary>
		public static Key Escape => Key.ViEscape;
		public static Key Semicolon => Key.ViColon;
		public static Key F5 => Key.ViF5;
		public static Key F9 => Key.ViF9;
		public static Key F11 => Key.ViF11;
		public static Key B => Key.ViB;
		public static Key D0 => Key.ViD0;
		public static Key P => Key.ViP;
		public static Key F => Key.ViF;
		public static Key Q => Key.ViQ;
		public static Key W => Key.ViW;
		public static Key E => Key.ViE;
		public static Key X => Key.ViX;
		public static Key Y => Key.ViY;
		public static Key Z => Key.ViZ;
		public static Key LeftShift => Key.ViShift;
		public static Key LeftControl => Key.ViControl;
		public static Key LeftAlt => Key.ViAlt;
		public static Key Return => Key.ViEnter;
		public static Key Space => Key.ViSpace;
		public static Key Tab => Key.ViTab;
		public static Key Delete => Key.ViDelete;
		public static Key PageUp => Key.ViPageUp;
		public static Key PageDown => Key.ViPageDown;
		public static Key Left => Key.ViLeftArrow;
		public static Key Right => Key.ViRightArrow;
		public static Key Up => Key.ViUpArrow;
		public static Key Down => Key.ViDownArrow;
		public static Key OemPeriod => Key.ViPeriodGreater;
		public static Key OemComma => Key.ViCommaLesser;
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
	/// A named button bound to keys and mouse buttons, kept in the app preferences (and so in the settings file) under
	/// "Input." + name. The keys are read as hotkeys: each non-modifier key ends one, with the modifiers before it
	/// (Ctrl Y Ctrl Z = Ctrl+Y or Ctrl+Z); modifiers left at the end make one of their own. A hotkey with a main key
	/// is down when its keys are and no other Shift, Control or Alt is. Modifiers left at the end of a binding with
	/// mouse buttons are held with them instead (Shift and right button = Shift+right click). The binding is down when
	/// one of its hotkeys or mouse buttons is, its enabled condition holds and none of its input buckets is scaled to 0.
	/// </summary>
	public class InputButtonBinding : InputButton
	{
		#region Fields

		/// <summary>The prefix of the preference keys that bindings are kept under.</summary>
		public const string PreferencePrefix = "Input.";

		private static readonly Key[] s_modifiers = { Key.ViShift, Key.ViControl, Key.ViAlt, Key.ViCommand, Key.ViPlatformCmdCtrl };

		/// <summary>The modifiers that must be up for a hotkey with a main key that does not name them.</summary>
		private static readonly Key[] s_exclusiveModifiers = { Key.ViShift, Key.ViControl, Key.ViAlt };

		private readonly AppPreferences _prefs;
		private readonly Func<InputManager> _inputManager;
		private readonly Key[] _defaultKeys;
		private readonly MouseButtonType[] _defaultMouseButtons;
		private readonly List<int> _buckets = new List<int>();
		private Key[] _keys;
		private MouseButtonType[] _mouseButtons;
		private Key[][] _hotkeys;
		private Key[] _mouseModifiers;
		private Func<bool> _enabledCondition;
		private bool _persistent = true;

		#endregion

		#region Constructors

		/// <param name="inputManager">Gives the input manager to read the keys and mouse buttons from (may give null).</param>
		public InputButtonBinding(AppPreferences prefs, string name, Key[] keyboardButtons, MouseButtonType[] mouseButtons, Func<InputManager> inputManager)
		{
			if (prefs == null) throw new ArgumentNullException(nameof(prefs));
			if (string.IsNullOrEmpty(name)) throw new ArgumentNullException(nameof(name));
			if (inputManager == null) throw new ArgumentNullException(nameof(inputManager));

			_prefs = prefs;
			_inputManager = inputManager;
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

		protected override InputManager GetInputManager() => _inputManager();

		private void SetBindings(Key[] keys, MouseButtonType[] mouseButtons, bool save)
		{
			_keys = (Key[])keys.Clone();
			_mouseButtons = (MouseButtonType[])mouseButtons.Clone();
			_hotkeys = SplitHotkeys(_keys);
			_mouseModifiers = new Key[0];
			if (_mouseButtons.Length > 0 && _hotkeys.Length > 0 && IsModifier(_keys[_keys.Length - 1]))
			{
				_mouseModifiers = _hotkeys[_hotkeys.Length - 1];
				_hotkeys = _hotkeys.Take(_hotkeys.Length - 1).ToArray();
			}
			if (save) Save();
		}

		private void Save()
		{
			if (_persistent) _prefs.Set(PreferenceKey, Format(_keys, _mouseButtons));
		}

		private bool AnyDown(bool now)
		{
			InputManager im = _inputManager();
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
					if ((now ? b.IsDown : b.WasDown) && _mouseModifiers.All(k => kb != null && (now ? kb.KeyIsDown(k) : kb.KeyWasDown(k)))) return true;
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
				// A hotkey with a main key: no modifier it does not name may be down.
				foreach (Key modifier in s_exclusiveModifiers)
				{
					if (Array.IndexOf(hotkey, modifier) >= 0) continue;
					if (now ? kb.KeyIsDown(modifier) : kb.KeyWasDown(modifier)) return false;
				}
			}
			return true;
		}

		private static bool IsModifier(Key key)
		{
			return Array.IndexOf(s_modifiers, key) >= 0;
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

		/// <summary>Whether the input manager has a button for the key (the virtual and hardware keys).</summary>
		private static bool CanBePolled(Key key)
		{
			try
			{
				key.ToInputButtonID();
				return true;
			}
			catch (NotSupportedException)
			{
				return false;
			}
		}

		/// <summary>Writes bindings as "Key Key|MouseButton", e.g. "ViControl ViZ|" or "ViEnter|LeftButton".</summary>
		internal static string Format(Key[] keys, MouseButtonType[] mouseButtons)
		{
			return string.Join(" ", keys) + "|" + string.Join(" ", mouseButtons);
		}

		/// <summary>Reads what <see cref="Format"/> writes; false for anything else (unknown or unpolled names included).</summary>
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
				if (!Enum.TryParse(name, false, out key) || !Enum.IsDefined(typeof(Key), key) || !CanBePolled(key)) return false;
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
}
