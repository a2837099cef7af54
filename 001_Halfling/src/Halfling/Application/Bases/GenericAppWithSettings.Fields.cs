/*
 * Describes the settings read at start. InitAppSettings groups window settings, a debug mode and
 * preferences. InitWindowSettings holds windowed placement and size, the maximized flag,
 * fullscreen resolution and refresh rate, vsync, antialiasing, the adapter and monitor indexes,
 * and an fps limit.
 */
using Halfling.Geometry;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Windows;

namespace Halfling.Application.Bases
{
	public abstract partial class GenericAppWithSettings
	{
		#region Fields

		private InitAppSettings _initAppSettings;
		private bool _dontSaveSettings;

		#endregion

		#region Properties

		/// <summary>Gets the settings document, read at start and written back when the app is disposed.</summary>
		public OTFile SettingsFile { get; private set; }

		#endregion

		#region InitAppSettings

		private partial class InitAppSettings
		{
			/// <summary>
			/// Every member of both classes is marked Optional, so a settings document can leave
			/// out any of them.
			/// </summary>
			[Serialize(Optional = true)]
			public InitWindowSettings Window;

			[Serialize(Optional = true)]
			public DebugMode DebugMode;

			[Serialize(Optional = true)]
			public AppPreferences Preferences;
		}

		private partial class InitWindowSettings
		{
			[Serialize(Optional = true)]
			public WindowMode Mode;

			/// <summary>
			/// Windowed location and size are stored separately from the fullscreen resolution, so
			/// switching modes keeps both sets of values.
			/// </summary>
			[Serialize(Optional = true)]
			public IntVector2D WindowedLocation;

			[Serialize(Optional = true)]
			public IntVector2D WindowedSize;

			[Serialize(Optional = true)]
			public bool Maximized;

			[Serialize(Optional = true)]
			public IntVector2D FullscreenResolution;

			[Serialize(Optional = true)]
			public int FullscreenRefreshRate;

			[Serialize(Optional = true)]
			public VSyncMode VSync;

			[Serialize(Optional = true)]
			public AntialiasMode AntialiasMode;

			[Serialize(Optional = true)]
			public int AdapterIndex;

			[Serialize(Optional = true)]
			public int MonitorIndex;

			[Serialize(Optional = true)]
			public float LimitFps;
		}

		#endregion
	}
}
