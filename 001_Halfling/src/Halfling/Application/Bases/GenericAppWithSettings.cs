/*
 * Loads the app's window settings, debug mode and preferences from a text settings file at
 * startup, and writes their current values back to it on disposal. LoadAppPreferences reads the
 * file, or starts an empty one, into SettingsFile and deserializes it into _initAppSettings. The
 * GetWindow… and GetDirectorDebugMode overrides then read from that object, so they depend on
 * LoadAppPreferences having run first. Dispose calls SaveSettings, which writes each live value
 * into the same SettingsFile under a path key and saves it, unless OnUnhandledException has set
 * _dontSaveSettings.
 */
using System;
using Halfling.Geometry;
using Halfling.ObjectText;
using Halfling.Logging;
using Halfling.Serialization;
using Halfling.IO;
using Halfling.Windows;

namespace Halfling.Application.Bases
{
	/// <summary>
	/// Describes an application capable of loading its configuration from a file, and
	/// saving that configuration when the application quits.
	/// </summary>
	public abstract partial class GenericAppWithSettings : GenericApp
	{
		protected override void Dispose(bool disposing)
		{
			// Skipped after an unhandled exception, so the file keeps the values last saved rather
			// than state from a failed run.
			if (!_dontSaveSettings)
				SaveSettings();
			base.Dispose(disposing);
		}

		protected override AppPreferences LoadAppPreferences()
		{
			var settingsFilePath = (Path)GetSettingsFilePath();
			// Kept in SettingsFile so SaveSettings later writes into the same document, leaving
			// any keys it doesn't set as they were loaded.
			SettingsFile = GetSettingsFile(settingsFilePath);
			_initAppSettings = _objectTextSerializer.Read<InitAppSettings>(SettingsFile);
			Logger.Log("Loaded app settings.");
			return _initAppSettings.Preferences;
		}

		protected virtual void SaveSettings()
		{
			// Each section is written only when its object exists; otherwise the loaded values for
			// those keys stay in the file untouched.
			if (_window != null)
			{
				_objectTextSerializer.WriteToPath(SettingsFile, "Window/WindowedLocation", _window.WindowedLocation);
				_objectTextSerializer.WriteToPath(SettingsFile, "Window/WindowedSize", _window.WindowedSize);
				_objectTextSerializer.WriteToPath(SettingsFile, "Window/Maximized", _window.IsMaximized);
				_objectTextSerializer.WriteToPath(SettingsFile, "Window/Mode", _window.WindowMode);
				// Full-screen mode is split into two keys that GetWindowFullScreenMode recombines
				// into a ScreenMode on the next start.
				_objectTextSerializer.WriteToPath(SettingsFile, "Window/FullscreenResolution", _window.FullScreenMode.Resolution);
				_objectTextSerializer.WriteToPath(SettingsFile, "Window/FullscreenRefreshRate", _window.FullScreenMode.RefreshRate);
				_objectTextSerializer.WriteToPath(SettingsFile, "Window/VSync", _window.VSync);
				_objectTextSerializer.WriteToPath(SettingsFile, "Window/AntialiasMode", _window.AntialiasMode);
				_objectTextSerializer.WriteToPath(SettingsFile, "Window/AdapterIndex", _window.AdapterIndex);
				_objectTextSerializer.WriteToPath(SettingsFile, "Window/MonitorIndex", _window.MonitorIndex);
				// Stored under LimitFps, the name that InitWindowSettings reads back, though the
				// window property is FpsLimit.
				_objectTextSerializer.WriteToPath(SettingsFile, "Window/LimitFps", _window.FpsLimit);
			}
			if (_director != null)
			{
				_objectTextSerializer.WriteToPath(SettingsFile, "DebugMode", _director.DebugMode);
			}
			if (_preferences != null)
			{
				_objectTextSerializer.WriteToPath(SettingsFile, "Preferences", _preferences);
			}

			SettingsFile.Format(OTFormatters.HumanReadable);
			var settingsFilePath = (Path)GetSettingsFilePath();
			// Creates any missing folders on the settings path before saving; it does nothing if
			// they already exist.
			System.IO.Directory.CreateDirectory((string)settingsFilePath.Directory);
			SettingsFile.SaveAs((string)settingsFilePath);
			Logger.Log("Saved app settings.");
		}

		protected virtual string GetSettingsFilePath()
		{
			return "Settings.txt";
		}

		protected virtual OTFile GetSettingsFile(Path path)
		{
			// With no file yet, an empty OTFile is used, and SaveSettings later creates the file
			// at this path.
			if (System.IO.File.Exists((string)path))
				return new OTFile((string)path);
			else
				return new OTFile();
		}

		protected override IntVector2D GetWindowWindowedLocation()
		{
			return _initAppSettings.Window.WindowedLocation;
		}

		protected override IntVector2D GetWindowWindowedSize()
		{
			return _initAppSettings.Window.WindowedSize;
		}

		protected override bool GetWindowMaximized()
		{
			return _initAppSettings.Window.Maximized;
		}

		protected override AntialiasMode GetWindowAntialiasMode()
		{
			return _initAppSettings.Window.AntialiasMode;
		}

		protected override ScreenMode GetWindowFullScreenMode()
		{
			return new ScreenMode(
				_initAppSettings.Window.FullscreenResolution,
				_initAppSettings.Window.FullscreenRefreshRate
			);
		}

		protected override VSyncMode GetWindowVSync()
		{
			return _initAppSettings.Window.VSync;
		}

		protected override WindowMode GetWindowMode()
		{
			return _initAppSettings.Window.Mode;
		}

		protected override int GetWindowAdapterIndex()
		{
			return _initAppSettings.Window.AdapterIndex;
		}

		protected override int GetWindowMonitorIndex()
		{
			return _initAppSettings.Window.MonitorIndex;
		}

		protected override float GetWindowFpsLimit()
		{
			return _initAppSettings.Window.LimitFps;
		}

		protected override DebugMode GetDirectorDebugMode()
		{
			return _initAppSettings.DebugMode;
		}

		protected override void OnUnhandledException(Exception ex)
		{
			_dontSaveSettings = true;
			base.OnUnhandledException(ex);
		}

		#region InitAppSettings

		[ReflectiveSerialization(Explicit = true)]
		private partial class InitAppSettings
		{
			public InitAppSettings()
			{
				Window = new InitWindowSettings();
				DebugMode = Application.DebugMode.None;
				Preferences = new AppPreferences();
			}
		}

		[ReflectiveSerialization(Explicit = true)]
		private partial class InitWindowSettings
		{
			/// <summary>
			/// Initial values before deserialization: a resizable 800 by 600 window at the origin,
			/// vsync and antialiasing off, first adapter and monitor, and an FPS limit of 0.
			/// </summary>
			public InitWindowSettings()
			{
				Mode = WindowMode.ResizableWindow;
				WindowedLocation = IntVector2D.Zero;
				WindowedSize = new IntVector2D(800, 600);
				Maximized = false;
				FullscreenResolution = IntVector2D.Zero;
				VSync = VSyncMode.Off;
				AntialiasMode = AntialiasMode.None;
				AdapterIndex = 0;
				MonitorIndex = 0;
				LimitFps = 0;
			}
		}

		#endregion
	}
}
