using System;
using Halfling.Audio;
using Halfling.Audio.Null;
using Halfling.Graphics;
using Halfling.Graphics.Null;
using Halfling.Input;
using Halfling.Input.Null;
using Halfling.IO;
using Halfling.Geometry;
using Halfling.Windows;
using Halfling.Windows.Null;

namespace Halfling.Platforms
{
	/// <summary>
	/// Platform that suppresses graphical IO and creates Null instances of all essential managers,
	/// but is otherwise a wrapper of the given underlying Platform.
	/// </summary>
	public class HeadlessPlatform : Platform
	{
		private readonly Platform _underlying;

		/// <summary>
		/// Gets the ID of this machine.
		/// </summary>
		public override MachineID MachineID { get { return _underlying.MachineID; } }

		public HeadlessPlatform(Platform underlyingPlatform)
		{
			if (underlyingPlatform == null) throw new ArgumentNullException(nameof(underlyingPlatform));
			_underlying = underlyingPlatform;
		}

		public override Window CreateWindow(
			WindowMode windowMode = WindowMode.ResizableWindow,
			IntVector2D windowedLocation = default(IntVector2D), IntVector2D windowedSize = default(IntVector2D),
			ScreenMode fullScreenMode = default(ScreenMode), bool maximized = false,
			VSyncMode vSync = VSyncMode.Off, AntialiasMode antialiasMode = default(AntialiasMode),
			int adapterIndex = 0, int monitorIndex = 0, string caption = "Halfling Application", string iconFile = null,
			bool ignoreDisplayDpi = false)
		{
			return new NullWindow(windowMode, windowedLocation, windowedSize, fullScreenMode, maximized, vSync, antialiasMode, adapterIndex, monitorIndex, caption);
		}

		public override GraphicsManager CreateGraphicsManager(Window window)
		{
			return new NullGraphicsManager(window);
		}

		public override InputManager CreateInputManager(Window window)
		{
			return new NullInputManager();
		}

		public override AudioManager CreateAudioManager()
		{
			return new NullAudioManager();
		}

		/// <summary>
		/// Shows a fatal error message to the user.
		/// Should block until the message is closed.
		/// </summary>
		/// <param name="message"></param>
		/// <param name="details">
		/// Optional exception stack trace to show the user.
		/// The user can decide whether or not to view these details.
		/// </param>
		/// <param name="logFile">
		/// Optional path to a log file.
		/// If specified, the user will be encouraged to open this file and click the attached link in their text editor.
		/// </param>
		public override void ShowError(string message, string details, AbsolutePath logFile = null)
		{
			Console.Error.WriteLine(message);
			Console.Error.WriteLine(details);
		}

		/// <summary>
		/// Gets information about the system that is currently running.
		/// </summary>
		/// <returns></returns>
		public override SystemInfo GetSystemInfo()
		{
			return _underlying.GetSystemInfo();
		}

		private string _clipboardText;
		/// <summary>
		/// Gets the current text in the user's clipboard.
		/// Returns null or empty string if the clipboard is empty.
		/// </summary>
		/// <returns></returns>
		public override string GetClipboardText()
		{
			return string.IsNullOrEmpty(_clipboardText) ? null : _clipboardText;
		}

		/// <summary>
		/// Sets the current text in the user's clipboard.
		/// Setting to an empty string should clear the user's clipboard.
		/// </summary>
		/// <param name="text"></param>
		public override void SetClipboardText(string text)
		{
			_clipboardText = text;
		}

		/// <summary>
		/// Finds a special game folder like MyDocuments.
		/// Returns false if no such folder exists or the platform doesn't support it.
		/// </summary>
		/// <param name="specialFolder"></param>
		/// <param name="path"></param>
		/// <returns></returns>
		public override bool TryGetSpecialFolder(SpecialFolder specialFolder, out AbsolutePath path)
		{
			return _underlying.TryGetSpecialFolder(specialFolder, out path);
		}

		/// <summary>
		/// Gets whatever text this platform wants inserted automatically at the top of every log file, or null.
		/// </summary>
		/// <returns></returns>
		public override string GetDebugText()
		{
			return GetType().Name;
		}
	}
}
