using Halfling.Serialization;

namespace Halfling.Windows
{
	public partial struct ScreenMode
	{
		/// <summary>Gets the screen mode with no resolution and no refresh rate (the monitor's current mode).</summary>
		public static ScreenMode Default { get; private set; }

		/// <summary>Gets or sets the width, in pixels.</summary>
		[Serialize]
		public int Width { get; set; }

		/// <summary>Gets or sets the height, in pixels.</summary>
		[Serialize]
		public int Height { get; set; }

		/// <summary>Gets or sets the refresh rate, in hertz.</summary>
		[Serialize(Optional = true)]
		public int RefreshRate { get; set; }
	}
}
