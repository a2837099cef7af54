/*
 * Loads the app's settings from a text file at startup and writes the live window, debug-mode and
 * preference values back when the app is disposed. LoadAppPreferences makes sure the file exists
 * through GetSettingsFile, then reads it into an InitAppSettings object and keeps that object. The
 * GetWindow* and GetDirectorDebugMode overrides read from that kept object, so LoadAppPreferences
 * must run before any of them. SaveSettings writes each value into the same SettingsFile object by
 * key path, formats it and saves it. An unhandled exception sets a flag that skips this save on
 * dispose.
 */
using System;
using Halfling.AI;
using Halfling.Generation;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.IO;
using Halfling.Logging;
using Halfling.Mathematics;
using Halfling.Menus;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Windows;

namespace Halfling.Application.Bases
{
	/// <summary>
	/// Represents the base of a generic game with settings in .txt files.
	/// </summary>
	public abstract partial class GenericAppWithSettings : GenericApp
	{
		/// <summary>
		/// Saves the game's settings.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The flag is set only in OnUnhandledException, so a run that crashed does not write
			// its state over the file. Saving happens before base.Dispose runs.
			if (!_dontSaveSettings)
			{
				SaveSettings();
			}
			base.Dispose(disposing);
		}
		protected override AppPreferences LoadAppPreferences()
		{
			// Load the settings.
			Path path = GetSettingsFilePath();
			// SaveSettings later writes into this same object, so any content it does not
			// overwrite keeps its loaded value when the file is saved again.
			SettingsFile = GetSettingsFile(path);
			// Cached here because every GetWindow* override and GetDirectorDebugMode reads from
			// this object rather than from the file.
			_initAppSettings = _objectTextSerializer.Read<InitAppSettings>(
				SettingsFile);
			Logger.Log("Loaded app settings.");
			return _initAppSettings.Preferences;
		}
		/// <summary>
		/// Saves the settings.
		/// </summary>
		protected virtual void SaveSettings()
		{
			// Each group of keys is written only when its source object exists; otherwise those
			// keys keep the values read at load.
			if (_window != null)
			{
				_objectTextSerializer.WriteToPath(
					SettingsFile,
					"Window/WindowedLocation",
					_window.WindowedLocation);
				_objectTextSerializer.WriteToPath(
					SettingsFile,
					"Window/WindowedSize",
					_window.WindowedSize);
				_objectTextSerializer.WriteToPath(
					SettingsFile,
					"Window/Maximized",
					_window.IsMaximized);
				_objectTextSerializer.WriteToPath(
					SettingsFile,
					"Window/Mode",
					_window.WindowMode);
				_objectTextSerializer.WriteToPath(
					SettingsFile,
					"Window/FullscreenResolution",
					_window.FullScreenMode.Resolution);
				_objectTextSerializer.WriteToPath(
					SettingsFile,
					"Window/FullscreenRefreshRate",
					_window.FullScreenMode.RefreshRate);
				_objectTextSerializer.WriteToPath(
					SettingsFile,
					"Window/VSync",
					_window.VSync);
				_objectTextSerializer.WriteToPath(
					SettingsFile,
					"Window/AntialiasMode",
					_window.AntialiasMode);
				_objectTextSerializer.WriteToPath(
					SettingsFile,
					"Window/AdapterIndex",
					_window.AdapterIndex);
				_objectTextSerializer.WriteToPath(
					SettingsFile,
					"Window/MonitorIndex",
					_window.MonitorIndex);
				_objectTextSerializer.WriteToPath(
					SettingsFile,
					"Window/FpsLimit",
					_window.FpsLimit);
			}
			if (_director != null)
			{
				_objectTextSerializer.WriteToPath(
					SettingsFile,
					"DebugMode",
					_director.DebugMode);
			}
			if (_preferences != null)
			{
				_objectTextSerializer.WriteToPath(
					SettingsFile,
					"Preferences",
					_preferences);
			}
			// Formatting is applied after all writes so that the whole file is saved in
			// human-readable layout.
			SettingsFile.Format(OTFormatters.HumanReadable);
			// The path is computed again here, so an override of GetSettingsFilePath must return
			// the same location for load and save.
			SettingsFile.SaveAs(GetSettingsFilePath());
			Logger.Log("Saved app settings.");
		}
		/// <summary>
		/// Gets the path of the settings file.
		/// </summary>
		/// <returns>The path of the settings file.</returns>
		protected virtual string GetSettingsFilePath()
		{
			return "Settings.txt";
		}
		/// <summary>
		/// Gets the settings file.
		/// </summary>
		/// <param name="path">The path of the settings file.</param>
		/// <returns>The settings file.</returns>
		protected virtual OTFile GetSettingsFile(Path path)
		{
			// On a first run the directory and an empty file are created, so the OTFile below and
			// the later SaveAs have a file to work with.
			if (!System.IO.Directory.Exists(path.Directory))
			{
				System.IO.Directory.CreateDirectory(path.Directory);
			}
			if (!System.IO.File.Exists(path))
			{
				System.IO.File.Create(path).Close();
			}
			return new OTFile(path);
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
			// Two separately stored keys are rebuilt into one ScreenMode. SaveSettings splits
			// FullScreenMode back into the same two keys.
			return new ScreenMode(
				_initAppSettings.Window.FullscreenResolution,
				_initAppSettings.Window.FullscreenRefreshRate);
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
			return _initAppSettings.Window.FpsLimit;
		}
		protected override DebugMode GetDirectorDebugMode()
		{
			return _initAppSettings.DebugMode;
		}
		protected override void OnUnhandledException(
			Exception ex)
		{
			// If there's an exception, don't save the settings.
			_dontSaveSettings = true;
			base.OnUnhandledException(ex);
		}
		[SerializeContent(Explicit = true)]
		private partial class InitAppSettings
		{
			public InitAppSettings()
			{
				// Gives a new instance non-null Window and Preferences objects.
				Window = new InitWindowSettings();
				Preferences = new AppPreferences();
			}
		}
		[SerializeContent(Explicit = true)]
		private partial class InitWindowSettings
		{
			public InitWindowSettings()
			{
				// Starting values of a new instance: borderless full screen, an 800 by 600
				// windowed size at location zero, and no antialiasing.
				Mode = WindowMode.BorderlessFullScreen;
				WindowedLocation = IntVector2D.Zero;
				WindowedSize = new IntVector2D(800, 600);
				FullscreenResolution = IntVector2D.Zero;
				AntialiasMode = AntialiasMode.None;
			}
		}
	}
}
