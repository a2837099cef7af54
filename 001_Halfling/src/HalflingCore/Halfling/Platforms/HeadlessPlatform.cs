using System;
using Halfling.Audio;
using Halfling.Audio.Null;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.Null;
using Halfling.Input;
using Halfling.Input.Null;
using Halfling.IO;
using Halfling.Windows;
using Halfling.Windows.Null;

namespace Halfling.Platforms
{
	/// <summary>
	/// Provides an implementation of Platform that is safe to use in a non-GUI environment.
	/// </summary>
	public partial class HeadlessPlatform : Platform
	{
		/// <summary>
		/// Gets a <see cref="MachineID"/> representing the local machine.
		/// </summary>
		public override MachineID MachineID => _underlying.MachineID;

		/// <summary>
		/// Initializes a new HeadlessPlatform using the given platform as a base.
		/// </summary>
		/// <param name="underlyingPlatform">The platform to use as a base for the HeadlessPlatform.</param>
		public HeadlessPlatform(Platform underlyingPlatform)
		{
			if (underlyingPlatform == null)
				throw new ArgumentNullException(nameof(underlyingPlatform));

			_underlying = underlyingPlatform;
		}

		/// <inheritdoc />
		public override Window CreateWindow(WindowMode windowMode = WindowMode.ResizableWindow,
			IntVector2D windowedLocation = new IntVector2D(), IntVector2D windowedSize = new IntVector2D(),
			ScreenMode fullScreenMode = new ScreenMode(), bool maximized = false, VSyncMode vSync = VSyncMode.Off,
			AntialiasMode antialiasMode = AntialiasMode.None, int adapterIndex = 0, int monitorIndex = 0,
			string caption = "Halfling Application", string iconFile = null, bool ignoreDisplayDpi = false, bool gfxDebug = false)
		{
			return new NullWindow(windowMode, windowedLocation, windowedSize, fullScreenMode, maximized, vSync,
				antialiasMode, adapterIndex, monitorIndex, caption);
		}

		/// <inheritdoc />
		public override GraphicsManager CreateGraphicsManager(Window window)
		{
			return new NullGraphicsManager(window);
		}

		/// <inheritdoc />
		public override InputManager CreateInputManager(Window window)
		{
			return new NullInputManager();
		}

		/// <inheritdoc />
		public override AudioManager CreateAudioManager()
		{
			return new NullAudioManager();
		}

		/// <inheritdoc />
		public override void ShowError(string message, string details, AbsolutePath logFile = null)
		{
			Console.Error.WriteLine(message);
			Console.Error.WriteLine(details);
		}

		/// <inheritdoc />
		public override Windows.SystemInfo GetSystemInfo()
		{
			return _underlying.GetSystemInfo();
		}

		/// <inheritdoc />
		public override string GetClipboardText()
		{
			if (!String.IsNullOrEmpty(_clipboardText))
				return _clipboardText;

			return null;
		}

		/// <inheritdoc />
		public override void SetClipboardText(string text)
		{
			_clipboardText = text;
		}

		/// <inheritdoc />
		public override bool TryGetSpecialFolder(SpecialFolder specialFolder, out AbsolutePath path)
		{
			return _underlying.TryGetSpecialFolder(specialFolder, out path);
		}

		/// <inheritdoc />
		public override string GetDebugText()
		{
			return GetType().Name;
		}
	}
}
