using System;
using System.IO;
using System.Reflection;
using Halfling.Audio;
using Halfling.Errors;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.IO;
using Halfling.Windows;

namespace Halfling.Platforms
{
	/// <summary>
	/// Represents an underlying OS platform.
	/// </summary>
	public abstract class Platform : IDisposable
	{
		/// <summary>
		/// Gets a <see cref="MachineID"/> representing the local machine.
		/// </summary>
		public abstract MachineID MachineID { get; }

		/// <summary>
		/// Creates the appropriate platform for the given OS.
		/// </summary>
		/// <param name="os">The operating system to create a platform for.</param>
		/// <returns>Returns a new platform object.</returns>
		public static Platform Create(OSPlatform os)
		{
			if (os == OSPlatform.Windows)
				return CreatePlatform("HalflingPlatformWDX.dll", "Halfling.Platforms.Win32.Win32Platform");
			return new HeadlessPlatform(new PortablePlatform());
		}

		/// <summary>
		/// Cleans up resources being used by the Platform.
		/// </summary>
		public virtual void Dispose()
		{

		}

		/// <summary>
		/// Creates a new window using the Platform.
		/// </summary>
		/// <param name="windowMode">The window's initial mode.</param>
		/// <param name="windowedLocation">The windowed location of the window, only applies if <paramref name="windowMode"/> is <see cref="WindowMode.ResizableWindow"/> or <see cref="WindowMode.FixedSizeWindow"/>.</param>
		/// <param name="windowedSize">The windowed size of the window, only applies if <paramref name="windowMode"/> is <see cref="WindowMode.ResizableWindow"/> or <see cref="WindowMode.FixedSizeWindow"/>.</param>
		/// <param name="fullScreenMode">The full-screen mode to use when entering <see cref="WindowMode.FullScreen"/> mode.</param>
		/// <param name="maximized">If true, the window will be maximized if the mode is <see cref="WindowMode.ResizableWindow"/>.</param>
		/// <param name="vSync">Configures when to synchronize screen updates with the display refresh rate to avoid visual artifacts.</param>
		/// <param name="antialiasMode">The anti-aliasing mode to use when rendering graphics.</param>
		/// <param name="adapterIndex">The video adapter to use.</param>
		/// <param name="monitorIndex">The monitor to use when there are multiple monitors attached to one video card.</param>
		/// <param name="caption">The string to use for the title bar.</param>
		/// <param name="iconFile">If not null or empty, the name of the .ico file to use as the window icon, otherwise the EXE file's icon will be used.</param>
		/// <param name="ignoreDisplayDpi">If true, the window is not forced to be DPI-aware, which may cause UI to appear blurry (used for things like emulators that should run at the native resolution).</param>
		/// <returns>A new Window object.</returns>
		public abstract Window CreateWindow(WindowMode windowMode = WindowMode.ResizableWindow,
			IntVector2D windowedLocation = new IntVector2D(), IntVector2D windowedSize = new IntVector2D(),
			ScreenMode fullScreenMode = new ScreenMode(), bool maximized = false, VSyncMode vSync = VSyncMode.Off,
			AntialiasMode antialiasMode = AntialiasMode.None, int adapterIndex = 0, int monitorIndex = 0,
			string caption = "Halfling Application", string iconFile = null, bool ignoreDisplayDpi = false);

		/// <summary>
		/// Creates a new graphics manager using the Platform.
		/// </summary>
		/// <param name="window">The window to associate with the graphics manager.</param>
		/// <returns>A new GraphicsManager object.</returns>
		public abstract GraphicsManager CreateGraphicsManager(Window window);

		/// <summary>
		/// Creates a new input manager using the Platform.
		/// </summary>
		/// <param name="window">The window to associate with the input manager.</param>
		/// <returns>A new InputManager object.</returns>
		public abstract InputManager CreateInputManager(Window window);

		/// <summary>
		/// Creates a new audio manager using the Platform.
		/// </summary>
		/// <returns>A new AudioManager object.</returns>
		public abstract AudioManager CreateAudioManager();

		/// <summary>
		/// Shows an error message box with the given message and details.
		/// Platforms that can show error message boxes should override this method globally,
		/// while platforms that can't show error message boxes (such as native Linux) may have
		/// a per-application configuration option to show an error message box through a non-native environment such as
		/// WINE.
		/// </summary>
		/// <param name="message">The message to show.</param>
		/// <param name="details">Detailed error information such as a stack trace to give more context to help the user identify the problem.</param>
		/// <param name="logFile">An optional path to a written log file which could be useful in identifying the error.</param>
		public virtual void ShowError(string message, string details, AbsolutePath logFile = null)
		{
			ErrorBox.Show(message, details, logFile);
		}

		/// <summary>
		/// Shows an error message box for the given exception.
		/// </summary>
		/// <param name="ex">The exception to show.</param>
		/// <param name="logFile">An optional path to a written log file.</param>
		public void ShowError(Exception ex, AbsolutePath logFile = null)
		{
			ShowError(ex.Message, ex.ToString(), logFile);
		}

		/// <summary>
		/// Gets the path of the given special folder.
		/// </summary>
		/// <param name="specialFolder">The special folder to get.</param>
		/// <returns>Returns the path of the special folder.</returns>
		/// <exception cref="NotSupportedException">Thrown if the operating system does not support the given special folder.</exception>
		/// <exception cref="ErrorCodeException">Thrown if the native API reports an error.</exception>
		public virtual AbsolutePath GetSpecialFolder(SpecialFolder specialFolder)
		{
			if (TryGetSpecialFolder(specialFolder, out AbsolutePath path))
				return path;
			throw new NotSupportedException($"The operating system does not support the '{specialFolder}' special folder.");
		}

		/// <summary>
		/// Queries information about the current operating system and machine.
		/// </summary>
		/// <returns>Returns information about the OS and machine.</returns>
		public abstract SystemInfo GetSystemInfo();

		/// <summary>
		/// Gets text from the clipboard if it is present.
		/// </summary>
		/// <returns>Returns the text on the clipboard, or null if there is no text there.</returns>
		public abstract string GetClipboardText();

		/// <summary>
		/// Sets the text on the clipboard.
		/// </summary>
		/// <param name="text">The text to copy to the clipboard.</param>
		public abstract void SetClipboardText(string text);

		/// <summary>
		/// Attempts to obtain the path of the given special folder.
		/// </summary>
		/// <param name="specialFolder">The special folder to get.</param>
		/// <param name="path">Recevies the path.</param>
		/// <returns>Returns true on success, false on failure.</returns>
		/// <exception cref="ErrorCodeException">Thrown if the native API reports an error.</exception>
		public virtual bool TryGetSpecialFolder(SpecialFolder specialFolder, out AbsolutePath path)
		{
			// Platforms override this or GetSpecialFolder.
			try
			{
				path = GetSpecialFolder(specialFolder);
				return path != null;
			}
			catch (NotSupportedException)
			{
				path = null;
				return false;
			}
		}

		/// <summary>
		/// Allows the platform to log additional information if an exception is thrown.
		/// </summary>
		/// <param name="ex">The exception that occurred.</param>
		public virtual void LogPlatformSpecificExceptionInfo(Exception ex)
		{
			// Do nothing by default.
		}

		/// <summary>
		/// Allows a platform to convert an exception into a platform-specific exception type.
		/// </summary>
		/// <param name="ex">The exception to check against.</param>
		/// <returns>Returns the platform exception type, if any. Platforms that do not support this feature can return PlatformExceptionType.None.</returns>
		public virtual PlatformExceptionType GetPlatformExceptionType(Exception ex)
		{
			// Do nothing by default.
			return PlatformExceptionType.None;
		}

		/// <summary>
		/// Gets a string to put into active connections for debugging purposes.
		/// </summary>
		/// <remarks>
		/// <para>Implementations should return a string with enough information that debug connections can be
		/// differentiated from each other, but not any personally-identifiable information.</para>
		/// </remarks>
		/// <returns>Returns the string.</returns>
		public abstract string GetDebugText();

		private static Platform CreatePlatform(string dll, string typeName)
		{
			string folder = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			string path = System.IO.Path.Combine(folder, dll);
			Assembly assembly = Assembly.LoadFile(path);
			if (assembly == null)
				throw new Exception($"Could not load assembly at path '{path}'.");

			Type type = assembly.GetType(typeName);
			if (type == null)
				throw new Exception($"Could not get type '{typeName}' from assembly '{assembly}'.");

			return (Platform)Activator.CreateInstance(type);
		}
	}
}
