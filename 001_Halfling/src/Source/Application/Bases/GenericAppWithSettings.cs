/*
 * Keeps app settings in a text file between runs. LoadAppPreferences resolves the path, makes sure
 * the directory and file exist, and reads one InitAppSettings snapshot. The window and debug-mode
 * getter overrides return values from that snapshot, and its Preferences become the app
 * preferences. On Dispose, the live window state, debug mode and preferences are written back
 * under matching keys, then formatted and saved. LoadAppPreferences has to run first, because the
 * getters rely on _initAppSettings and SaveSettings relies on SettingsFile.
 */
using Halfling.Geometry;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Windows;

namespace Halfling.Application.Bases
{
	public abstract class GenericAppWithSettings : GenericApp
	{
		#region GenericAppWithSettings Fields

		/// <summary>
		/// Read once at load and never updated by SaveSettings, so the getters return the values
		/// from the file, not the current window state.
		/// </summary>
		InitAppSettings _initAppSettings;

		#endregion


		#region GenericAppWithSettings Properties

		public ObjectTextFile SettingsFile { get; private set; }

		#endregion


		#region GenericApp Overrides

		protected override void Dispose(bool disposing)
		{
			// Saving runs before base.Dispose, so the window, director and preferences are read
			// before the base class disposes.
			SaveSettings();
			base.Dispose(disposing);
		}

		protected override AppPreferences LoadAppPreferences()
		{
			var path = GetSettingsFilePath();
			SettingsFile = GetSettingsFile(path);

			// Every member is Optional, so a key missing from the file, as in a freshly created
			// empty one, falls back to the field initializers, e.g. an 800x600 windowed size with
			// Fullscreen true.
			_initAppSettings = _objectTextSerializer.Read<InitAppSettings>(SettingsFile);

			Logging.Logger.Log("Loaded app settings.");

			return _initAppSettings.Preferences;
		}

		#endregion


		#region GenericAppWithSettings Methods

		/// <summary>
		/// Each group is written only when its source object is non-null. The keys mirror the
		/// InitAppSettings shape, e.g. "Window/Maximized" maps to Window.Maximized, so the next
		/// load reads them back.
		/// </summary>
		protected virtual void SaveSettings()
		{
			//Window
			if (_window != null)
			{
				_objectTextSerializer.Write(SettingsFile, "Window/WindowedLocation", _window.WindowedLocation);
				_objectTextSerializer.Write(SettingsFile, "Window/WindowedSize", _window.WindowedSize);
				_objectTextSerializer.Write(SettingsFile, "Window/Maximized", _window.Maximized);
				_objectTextSerializer.Write(SettingsFile, "Window/Fullscreen", _window.Fullscreen);
				_objectTextSerializer.Write(SettingsFile, "Window/FullscreenMode", _window.FullscreenMode);
				_objectTextSerializer.Write(SettingsFile, "Window/VerticalSync", _window.VerticalSync);
				_objectTextSerializer.Write(SettingsFile, "Window/AntialiasMode", _window.AntialiasMode);
			}

			//DebugMode
			if (_director != null)
			{
				_objectTextSerializer.Write(SettingsFile, "DebugMode", _director.DebugMode);
			}

			//Preferences
			if (_preferences != null)
			{
				_objectTextSerializer.Write(SettingsFile, "Preferences", _preferences);
			}

			// Formatting comes before Save so that the file on disk is written in the
			// human-readable layout.
			SettingsFile.Format(Formatters.HumanReadable);
			SettingsFile.Save();

			Logging.Logger.Log("Saved app settings.");
		}

		//Gets the path that the Settings file should be under.
		protected virtual string GetSettingsFilePath()
		{
			var path = "Settings.txt";
			return path;
		}

		/// <summary>
		/// Creates a missing directory and an empty file first, so the ObjectTextFile and the read
		/// that follows always find a file. Close releases the handle that File.Create returns.
		/// </summary>
		protected virtual ObjectTextFile GetSettingsFile(Path path)
		{
			//Create directory if it doesn't exist yet
			if (!System.IO.Directory.Exists(path.Directory))
			{
				System.IO.Directory.CreateDirectory(path.Directory);
			}

			//Create file if it doesn't exist yet
			if (!System.IO.File.Exists(path))
			{
				System.IO.File.Create(path).Close();
			}

			return new ObjectTextFile(path);
		}

		#endregion


		#region GenericApp Overrides

		//We will use the local read values here instead of the Game's default window's values, since they're tied to potential load order issues.

		protected override IntVector2D GetWindowWindowedLocation() { return _initAppSettings.Window.WindowedLocation; }
		protected override IntVector2D GetWindowWindowedSize() { return _initAppSettings.Window.WindowedSize; }
		protected override bool GetWindowMaximized() { return _initAppSettings.Window.Maximized; }
		protected override AntialiasMode GetWindowAntialiasMode() { return _initAppSettings.Window.AntialiasMode; }
		protected override DisplayMode GetWindowFullscreenMode() { return _initAppSettings.Window.FullscreenMode; }
		protected override bool GetWindowVerticalSync() { return _initAppSettings.Window.VerticalSync; }
		protected override bool GetWindowFullscreen() { return _initAppSettings.Window.Fullscreen; }

		protected override DebugMode GetControllerDebugMode() { return _initAppSettings.DebugMode; }

		#endregion

		#region Private Classes

		/// <summary>
		/// Field names match the keys SaveSettings writes: "DebugMode", "Window" and "Preferences".
		/// </summary>
		[ReflectiveSerializable(Explicit = true)]
		class InitAppSettings
		{
			[Serial(Optional = true)]
			public DebugMode DebugMode;

			[Serial(Optional = true)]
			public InitWindowSettings Window = new InitWindowSettings();

			[Serial(Optional = true)]
			public AppPreferences Preferences = new AppPreferences();
		}

		[ReflectiveSerializable(Explicit = true)]
		class InitWindowSettings
		{
			[Serial(Optional = true)]
			public IntVector2D WindowedLocation = IntVector2D.Zero;

			/// <summary>
			/// Used when the file has no size yet, e.g. on the first run.
			/// </summary>
			[Serial(Optional = true)]
			public IntVector2D WindowedSize = new IntVector2D(800, 600);

			[Serial(Optional = true)]
			public bool Maximized;

			[Serial(Optional = true)]
			public bool Fullscreen = true;

			[Serial(Optional = true)]
			public DisplayMode FullscreenMode = DisplayMode.Default;

			[Serial(Optional = true)]
			public bool VerticalSync;

			[Serial(Optional = true)]
			public AntialiasMode AntialiasMode;
		}

		#endregion
	}
}
