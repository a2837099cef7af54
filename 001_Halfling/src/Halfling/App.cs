using Halfling.Application;
using Halfling.Audio;
using Halfling.Developer;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Platforms;
using Halfling.Random;
using Halfling.Scripting;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using Halfling.Timing;
using Halfling.Windows;

namespace Halfling
{
	/// <summary>
	/// The application's singletons, set by <see cref="Application.Bases.GenericApp"/> as it starts.
	/// </summary>
	public static class App
	{
		#region Properties

		public static Platform Platform { get; set; }

		public static BinarySerializer BinarySerializer { get; set; }

		public static ObjectTextSerializer ObjectTextSerializer { get; set; }

		public static ObjectBitsSerializer ObjectsBitsSerializer { get; set; }

		public static AppPreferences Preferences { get; set; }

		public static Window Window { get; set; }

		public static GraphicsManager Graphics { get; set; }

		public static AudioManager Audio { get; set; }

		public static InputManager Input { get; set; }

		/// <summary>Gets the mouse of the input manager, or null before there is one.</summary>
		public static Mouse Mouse => Input?.Mouse;

		/// <summary>Gets the keyboard of the input manager, or null before there is one.</summary>
		public static Keyboard Keyboard => Input?.Keyboard;

		public static HighResClock Clock { get; set; }

		public static Director Director { get; set; }

		public static Rand Rand { get; set; }

		public static ScriptManager Scripts { get; set; }

		public static DeveloperTools Dev { get; set; }

		#endregion
	}
}
