using System;

namespace Halfling.Gui.Components.Input
{
	/// <summary>
	/// The input state of a widget (as a flag so that toggles can match several states at once).
	/// </summary>
	[Flags]
	public enum InputState
	{
		None = 0,
		/// <summary>Active, mouse not over it.</summary>
		Normal = 1 << 0,
		/// <summary>Mouse is over it.</summary>
		Highlighted = 1 << 1,
		/// <summary>Mouse button is held on it.</summary>
		Pressed = 1 << 2,
		/// <summary>Its hotkey is held.</summary>
		HotkeyPressed = 1 << 3,
		/// <summary>Input is disabled.</summary>
		Disabled = 1 << 4,
		/// <summary>Input is inactive (e.g. not the front window).</summary>
		Inactive = 1 << 5,
		/// <summary>Input is inactive and disabled.</summary>
		InactiveDisabled = 1 << 6,

		#region Alternate names
		DisabledInactive = InactiveDisabled,
		Over = Highlighted,
		Down = Pressed,
		All = Normal | Highlighted | Pressed | HotkeyPressed | Disabled | Inactive | InactiveDisabled,
		#endregion
	}
}
