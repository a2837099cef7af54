using Halfling;
using Halfling.Application;

namespace ZennoVik
{
	/// <summary>
	/// The game's settings file as the input bindings see it: the preferences loaded from it at startup.
	/// </summary>
	internal static class SettingsFile
	{
		/// <summary>
		/// The preferences read from the settings file (<see cref="Paths.SettingsFile"/>); saved with it on exit.
		/// </summary>
		public static AppPreferences GetPrefs()
		{
			return App.Preferences;
		}
	}
}
