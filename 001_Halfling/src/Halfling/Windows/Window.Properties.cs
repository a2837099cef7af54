using System.Collections.Generic;
using System.Linq;
using Halfling.Geometry;
using Halfling.Gui.Components.Rects;

namespace Halfling.Windows
{
	/// <summary>
	/// The state of a window; each platform's window keeps it in its own way.
	/// </summary>
	public abstract partial class Window
	{
		#region Fields

		private readonly SimpleRectProvider _rectProvider;

		#endregion

		#region Properties

		/// <summary>Gets the cursors of this window.</summary>
		public CursorManager Cursors { get; protected set; }

		/// <summary>Gets or sets the size of the window's client area.</summary>
		public abstract IntVector2D Size { get; set; }

		/// <summary>Gets or sets the mode of the window.</summary>
		public virtual WindowMode WindowMode { get; set; }

		/// <summary>Gets or sets the location of the window when it is in a windowed mode.</summary>
		public virtual IntVector2D WindowedLocation { get; set; }

		/// <summary>Gets or sets the client size of the window when it is in a windowed mode.</summary>
		public virtual IntVector2D WindowedSize { get; set; }

		/// <summary>Gets or sets the screen mode used in <see cref="Windows.WindowMode.FullScreen"/>.</summary>
		public virtual ScreenMode FullScreenMode { get; set; }

		/// <summary>Gets or sets the title bar text.</summary>
		public virtual string Caption { get; set; }

		/// <summary>Gets or sets the vertical sync mode.</summary>
		public virtual VSyncMode VSync { get; set; }

		/// <summary>Gets or sets the anti-aliasing mode.</summary>
		public virtual AntialiasMode AntialiasMode { get; set; }

		/// <summary>Gets the index of the graphics adapter the window renders with.</summary>
		public abstract int AdapterIndex { get; }

		/// <summary>Gets or sets the index of the monitor the window is shown on.</summary>
		public virtual int MonitorIndex { get; set; }

		/// <summary>Gets or sets whether the window is maximized.</summary>
		public virtual bool IsMaximized { get; set; }

		/// <summary>Gets or sets whether the window is minimized.</summary>
		public virtual bool IsMinimized { get; set; }

		/// <summary>Gets whether the window has the keyboard focus.</summary>
		public abstract bool IsFocused { get; }

		/// <summary>Gets whether the window has been closed.</summary>
		public abstract bool IsClosed { get; }

		/// <summary>Gets or sets the resolution of <see cref="FullScreenMode"/>.</summary>
		public IntVector2D FullscreenResolution
		{
			get { return FullScreenMode.Resolution; }
			set { FullScreenMode = new ScreenMode(value, FullScreenMode.RefreshRate); }
		}

		/// <summary>Gets or sets the cursor shown over the window (the current cursor of <see cref="Cursors"/>).</summary>
		public Cursor Cursor
		{
			get { return Cursors.CurrentCursor; }
			set { Cursors.CurrentCursor = value; }
		}

		/// <summary>Gets or sets the most frames per second the game loop runs; 0 for no limit.</summary>
		public float FpsLimit { get; set; }

		#endregion

		#region Methods

		/// <summary>Closes the window.</summary>
		public virtual void Close()
		{
		}

		/// <summary>Gets the monitors the window can be shown on.</summary>
		public abstract MonitorInfo[] GetAvailableMonitors();

		/// <summary>Gets the screen modes the given monitor supports.</summary>
		public abstract ScreenMode[] GetMonitorScreenModes(int monitorIndex);

		/// <summary>Gets the desktop area of the given monitor.</summary>
		public abstract IntRect GetMonitorDesktopBounds(int monitorIndex);

		/// <summary>Gets the resolutions the window's monitor supports, each once.</summary>
		public IntVector2D[] GetMonitorResolutions()
		{
			return GetMonitorResolutions(MonitorIndex);
		}

		/// <summary>Gets the resolutions the given monitor supports, each once.</summary>
		public IntVector2D[] GetMonitorResolutions(int monitorIndex)
		{
			var resolutions = new List<IntVector2D>();
			foreach (var mode in GetMonitorScreenModes(monitorIndex))
			{
				if (!resolutions.Contains(mode.Resolution))
					resolutions.Add(mode.Resolution);
			}
			return resolutions.ToArray();
		}

		/// <summary>Gets text about the window for the debug display.</summary>
		public abstract string GetDebugText();

		#endregion
	}
}
