/*
 * Holds the state of a generic application: one protected field for each service that the static
 * App class exposes, plus a default font. Private fields keep a log file writer, a stored
 * exception and a disposal flag.
 */
using System;
using System.IO;
using Halfling.Audio;
using Halfling.Developer;
using Halfling.Graphics;
using Halfling.Graphics.Text;
using Halfling.Input;
using Halfling.IO;
using Halfling.Platforms;
using Halfling.Random;
using Halfling.Scripting;
using Halfling.Serialization.Binary;
using Halfling.Serialization.ObjectBits;
using Halfling.Serialization.ObjectText;
using Halfling.Timing;
using Halfling.Windows;

namespace Halfling.Application.Bases
{
	public abstract partial class GenericApp
	{
		#region Fields

		protected Platform _platform;
		protected BinarySerializer _binarySerializer;
		protected ObjectTextSerializer _objectTextSerializer;
		protected ObjectBitsSerializer _objectBitsSerializer;
		protected AppPreferences _preferences;
		protected Window _window;
		protected HighResClock _clock;
		protected GraphicsManager _graphics;
		protected AudioManager _audio;
		protected InputManager _input;
		/// <summary>
		/// Unlike the other protected fields, the default font has no matching property on App, so
		/// only the app instance holds it.
		/// </summary>
		protected DynamicFont _defaultFont;
		protected Director _director;
		protected Rand _rand;
		protected ScriptManager _scripts;
		protected DeveloperTools _dev;

		private StreamWriter _logFile;
		private Exception _unhandledException;
		private bool _disposed;

		#endregion

		#region Properties

		/// <summary>Gets the arguments the application was started with.</summary>
		public string[] CommandLineArgs { get; private set; }

		/// <summary>Gets the working directory the application was started in.</summary>
		public AbsolutePath InitWorkingDirectory { get; private set; }

		#endregion
	}
}
