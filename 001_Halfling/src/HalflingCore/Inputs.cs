/*
 * Wraps analog values, 2D analog values and buttons as input devices that each keep a current and
 * a previous state, plus a set of per-character text filters. Each `UpdateState` moves the current
 * state into the previous one, stores the new state, pushes it to any derived views already
 * created, and raises change events. Derived views (an analog's button, a 2D analog's button and
 * X/Y axes) are built on first access. They are seeded with the previous and then the current
 * state, so they match their source from the start. Through `IGenericInputDevice` each device
 * lists the buttons, analogs and 2D analogs it can act as.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.IO;

namespace Halfling.Input
{
	public partial class GenericAnalog : IGenericInputDevice
	{
		public event EventHandler<EventArgs> ValueChanged;

		public GenericAnalog() : this(null) { }
		public GenericAnalog(string name) { Name = name; }

		/// <summary>
		/// Produces text such as "{Trigger:0.5,0}"; the doubled braces are literal braces, and a
		/// null `Name` falls back to the base `ToString()` text.
		/// </summary>
		public override string ToString() { return $"{{{Name ?? base.ToString()}:{Value},{PrevValue}}}"; }

		public GenericButton AsButton()
		{
			// Two updates give the new button `WasDown` from `PrevValue` and `IsDown` from
			// `Value`; one update would leave `WasDown` false. Any nonzero value, negative
			// included, counts as down.
			if (_gb == null) { _gb = new GenericButton(Name); _gb.UpdateState(PrevValue != 0); _gb.UpdateState(Value != 0); }
			return _gb;
		}

		/// <summary>
		/// The button view is updated before `ValueChanged` fires, so handlers see a matching
		/// button state. Passing the same value again still moves it into `PrevValue` but raises no
		/// event.
		/// </summary>
		protected internal void UpdateState(float value)
		{
			PrevValue = Value;
			Value = value;
			_gb?.UpdateState(Value != 0);
			if (Value != PrevValue) { ValueChanged?.Invoke(this, EventArgs.Empty); }
		}

		/// <summary>
		/// Enumerating this creates the button view if it does not exist yet, so it follows this
		/// analog from then on.
		/// </summary>
		IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons() { yield return AsButton(); }
		IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs() { yield return this; }
		IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds() { yield break; }
	}
	public partial class GenericAnalog2D : IGenericInputDevice
	{
		public event EventHandler<EventArgs> ValuesChanged;

		public GenericAnalog XAxis
		{
			get
			{
				// Seeded in the same way as `AsButton`, so the axis has both the previous and the
				// current X.
				if (_xga == null) 
				{
					_xga = new GenericAnalog(Name + " X");
					_xga.UpdateState(PrevValues.X);
					_xga.UpdateState(Values.X);
				}
				return _xga;
			}
		}
		public GenericAnalog YAxis
		{
			get
			{
				if (_yga == null)
				{
					_yga = new GenericAnalog(Name + " Y");
					_yga.UpdateState(PrevValues.Y);
					_yga.UpdateState(Values.Y);
				}
				return _yga;
			}
		}

		public GenericAnalog2D() : this(null) { }
		public GenericAnalog2D(string name) { Name = name; }

		public override string ToString() { return $"{{{Name ?? base.ToString()}:{Values},{PrevValues}}}"; }

		public GenericButton AsButton()
		{
			if (_gb == null) { _gb = new GenericButton(Name); _gb.UpdateState(PrevValues != Vector2D.Zero); _gb.UpdateState(Values != Vector2D.Zero); }
			return _gb;
		}

		/// <summary>
		/// Both axes and the button are brought up to date before `ValuesChanged` fires; the button
		/// is down for any vector other than `Vector2D.Zero`.
		/// </summary>
		protected internal void UpdateState(Vector2D values)
		{
			PrevValues = Values;
			Values = values;
			_xga?.UpdateState(Values.X);
			_yga?.UpdateState(Values.Y);
			_gb?.UpdateState(Values != Vector2D.Zero);
			if (Values != PrevValues) { ValuesChanged?.Invoke(this, EventArgs.Empty); }
		}

		/// <summary>
		/// Enumerating this creates all three derived views.
		/// </summary>
		IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons() { yield return AsButton(); yield return XAxis.AsButton(); yield return YAxis.AsButton(); }
		IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs() { yield return XAxis; yield return YAxis; }
		IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds() { yield return this; }
	}
	public partial class GenericButton : IGenericInputDevice
	{
		public event EventHandler<EventArgs> Pressed;
		public event EventHandler<EventArgs> Released;

		/// <summary>
		/// True only right after the update that changed the state from up to down; the next update
		/// with the same state clears it.
		/// </summary>
		public bool WasPressed { get { return IsDown && !WasDown; } }
		public bool WasReleased { get { return !IsDown && WasDown; } }

		public GenericButton() : this(null) { }
		public GenericButton(string name) { Name = name; }

		public override string ToString() { return $"{{{Name ?? base.ToString()}:{IsDown},{WasDown}}}"; }

		/// <summary>
		/// At most one of `Pressed` and `Released` fires per update, and calling again with the
		/// same state fires neither.
		/// </summary>
		protected internal void UpdateState(bool isDown)
		{
			WasDown = IsDown;
			IsDown = isDown;
			if (WasPressed) { Pressed?.Invoke(this, EventArgs.Empty); }
			if (WasReleased) { Released?.Invoke(this, EventArgs.Empty); }
		}

		IEnumerable<GenericButton> IGenericInputDevice.GetGenericButtons() { yield return this; }
		IEnumerable<GenericAnalog> IGenericInputDevice.GetGenericAnalogs() { yield break; }
		IEnumerable<GenericAnalog2D> IGenericInputDevice.GetGenericAnalog2Ds() { yield break; }
	}
	public static partial class CharFilters
	{
		/// <summary>
		/// The path set is the platform's invalid path characters plus the wildcards '*' and '?'.
		/// </summary>
		static CharFilters()
		{
			INVALID_FILE_CHARS = Path.GetInvalidFileNameChars();
			INVALID_PATH_CHARS = Path.GetInvalidPathChars().Concat(new char[] { '*', '?' });
		}

		public static char All(char typedChar) { return typedChar; }
		/// <summary>
		/// Each filter returns the character to accept it, or '\0' to reject it.
		/// </summary>
		public static char NonNewline(char typedChar) { return typedChar == '\n' ? '\0' : typedChar; }
		public static char Identifier(char typedChar) { return char.IsLetterOrDigit(typedChar) || typedChar == '_' ? typedChar : '\0'; }
		public static char NonWhiteSpace(char typedChar) { return char.IsWhiteSpace(typedChar) ? '\0' : typedChar; }
		public static char Alphabetical(char typedChar) { return char.IsLetter(typedChar) ? typedChar : '\0'; }
		public static char Numeric(char typedChar) { return char.IsNumber(typedChar) ? typedChar : '\0'; }
		public static char AlphaNumeric(char typedChar) { return char.IsLetterOrDigit(typedChar) ? typedChar : '\0'; }
		public static char SignedDecimal(char typedChar) { return char.IsDigit(typedChar) || typedChar == '-' || typedChar == '.' ? typedChar : '\0'; }
		public static char UnsignedDecimal(char typedChar) { return char.IsDigit(typedChar) || typedChar == '.' ? typedChar : '\0'; }
		public static char SignedInteger(char typedChar) { return char.IsDigit(typedChar) || typedChar == '-' ? typedChar : '\0'; }
		public static char UnsignedInteger(char typedChar) { return char.IsDigit(typedChar) ? typedChar : '\0'; }
		/// <summary>
		/// Checks against the file-name set built in the static constructor.
		/// </summary>
		public static char FileName(char typedChar) { return INVALID_FILE_CHARS.Contains(typedChar) ? '\0' : typedChar; }
		public static char FilePath(char typedChar) { return INVALID_PATH_CHARS.Contains(typedChar) ? '\0' : typedChar; }
	}
}
