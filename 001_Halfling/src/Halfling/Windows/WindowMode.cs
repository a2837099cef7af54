namespace Halfling.Windows
{
	/// <summary>
	/// How a window is shown. The second names are the ones older code uses for the same modes.
	/// </summary>
	public enum WindowMode
	{
		/// <summary>A window with a frame that the user can resize.</summary>
		Windowed,
		/// <summary>A window with a frame and a fixed size.</summary>
		WindowedFixed,
		/// <summary>A window without a frame that covers the monitor.</summary>
		BorderlessWindow,
		/// <summary>Exclusive full-screen mode.</summary>
		FullScreen,

		ResizableWindow = Windowed,
		FixedWindow = WindowedFixed,
		FixedSizeWindow = WindowedFixed,
		BorderlessFullScreen = BorderlessWindow,
		ExclusiveFullScreen = FullScreen,
	}
}
