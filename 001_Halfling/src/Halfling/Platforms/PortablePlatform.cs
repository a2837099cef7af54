/*
 * Lazily loads and caches the machine ID, preferring the OS machine-id files, then a saved file,
 * then a new random ID that it tries to save. GetSystemInfo fills in what it can from /etc and
 * /proc key-value files and falls back to Environment values. The clipboard is a plain field, and
 * special folders map onto Environment.SpecialFolder. Every device factory throws
 * NotSupportedException.
 */
using System;
using System.IO;
using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.IO;
using Halfling.Windows;

namespace Halfling.Platforms
{
	/// <summary>
	/// The platform for operating systems that have no platform library of their own (anything but Windows).
	/// It answers what the framework itself can tell (special folders, system info, the machine's ID) and has no
	/// window, renderer or devices: it is meant to run under <see cref="HeadlessPlatform"/>.
	/// </summary>
	public class PortablePlatform : Platform
	{
		#region Fields

		/// <summary>
		/// Null until MachineID is first read; after that it holds the loaded ID, so the files are
		/// read at most once per successful load.
		/// </summary>
		private MachineID? _machineID;
		/// <summary>
		/// The clipboard lives only in this object; it is never passed to the operating system.
		/// </summary>
		private string _clipboardText;

		#endregion

		#region Properties

		/// <summary>
		/// Gets the ID of this machine: the operating system's machine-id where it keeps one, otherwise a random ID that
		/// is kept in the user's application data folder.
		/// </summary>
		public override MachineID MachineID
		{
			get
			{
				// The first read may touch the file system and can create the saved ID file.
				if (_machineID == null)
					_machineID = LoadMachineID();
				return _machineID.Value;
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// All four device factories throw unconditionally, so callers must not reach them on this
		/// platform.
		/// </summary>
		public override Window CreateWindow(WindowMode windowMode = WindowMode.ResizableWindow,
			IntVector2D windowedLocation = new IntVector2D(), IntVector2D windowedSize = new IntVector2D(),
			ScreenMode fullScreenMode = new ScreenMode(), bool maximized = false, VSyncMode vSync = VSyncMode.Off,
			AntialiasMode antialiasMode = AntialiasMode.None, int adapterIndex = 0, int monitorIndex = 0,
			string caption = "Halfling Application", string iconFile = null, bool ignoreDisplayDpi = false)
		{
			throw new NotSupportedException($"{GetType().Name} has no windows; run it under {nameof(HeadlessPlatform)}.");
		}

		public override GraphicsManager CreateGraphicsManager(Window window)
		{
			throw new NotSupportedException($"{GetType().Name} has no renderer; run it under {nameof(HeadlessPlatform)}.");
		}

		public override InputManager CreateInputManager(Window window)
		{
			throw new NotSupportedException($"{GetType().Name} has no input devices; run it under {nameof(HeadlessPlatform)}.");
		}

		public override AudioManager CreateAudioManager()
		{
			throw new NotSupportedException($"{GetType().Name} has no audio device; run it under {nameof(HeadlessPlatform)}.");
		}

		public override SystemInfo GetSystemInfo()
		{
			// ReadKeyValue strips the surrounding quotes, so PRETTY_NAME="Example OS 1.0" gives
			// Example OS 1.0. Without the file, the PlatformID name is used instead.
			string osName = ReadKeyValue("/etc/os-release", "PRETTY_NAME", '=') ?? Environment.OSVersion.Platform.ToString();
			string osBit = Environment.Is64BitOperatingSystem ? "64-bit" : "32-bit";
			string osVersion = Environment.OSVersion.Version.ToString();
			string procName = ReadKeyValue("/proc/cpuinfo", "model name", ':') ?? "Unknown";
			int procThreads = Environment.ProcessorCount;

			ulong ramSize = 0;
			// A line "MemTotal:  16318504 kB" yields "16318504 kB", whose first token times 1024
			// gives 16710148096 bytes. The size stays 0 if the line is missing or unparsable.
			string memTotal = ReadKeyValue("/proc/meminfo", "MemTotal", ':');
			if (memTotal != null)
			{
				string[] parts = memTotal.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				if (parts.Length > 0 && ulong.TryParse(parts[0], out ulong kb))
					ramSize = kb * 1024;
			}

			// The last three arguments are fixed values, not queried.
			return new SystemInfo(osName, osBit, osVersion, procName, procThreads, ramSize, "None", 0, "None");
		}

		public override string GetClipboardText()
		{
			// An empty string counts as no text, so both null and "" read back as null.
			return string.IsNullOrEmpty(_clipboardText) ? null : _clipboardText;
		}

		public override void SetClipboardText(string text)
		{
			_clipboardText = text;
		}

		public override bool TryGetSpecialFolder(SpecialFolder specialFolder, out AbsolutePath path)
		{
			string folder;
			// Downloads has no Environment.SpecialFolder, so it is built as the profile folder
			// plus "Downloads". SavedGames maps to LocalApplicationData.
			switch (specialFolder)
			{
				case SpecialFolder.UserProfile:
					folder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
					break;
				case SpecialFolder.Desktop:
					folder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
					break;
				case SpecialFolder.Documents:
					folder = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
					break;
				case SpecialFolder.Downloads:
					string profile = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
					folder = string.IsNullOrEmpty(profile) ? null : System.IO.Path.Combine(profile, "Downloads");
					break;
				case SpecialFolder.Music:
					folder = Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
					break;
				case SpecialFolder.Pictures:
					folder = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
					break;
				case SpecialFolder.ProgramFiles:
					folder = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
					break;
				case SpecialFolder.RoamingAppData:
					folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
					break;
				case SpecialFolder.SavedGames:
					folder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
					break;
				case SpecialFolder.Temporary:
					folder = System.IO.Path.GetTempPath();
					break;
				default:
					folder = null;
					break;
			}

			// GetFolderPath returns an empty string for a folder the system lacks, which becomes a
			// false result with a null path.
			if (string.IsNullOrEmpty(folder))
			{
				path = null;
				return false;
			}

			path = new AbsolutePath(folder);
			return true;
		}

		public override string GetDebugText()
		{
			return $"{GetType().Name} ({Environment.OSVersion})\n";
		}

		private MachineID LoadMachineID()
		{
			// The two OS files are tried in order and the first parsable one wins. Their text is
			// trimmed and upper-cased before parsing.
			foreach (string file in new[] { "/etc/machine-id", "/var/lib/dbus/machine-id" })
			{
				string text = ReadFirstLine(file);
				if (text != null && MachineID.TryParse(text.Trim().ToUpperInvariant(), out MachineID osId))
					return osId;
			}

			// The fallback ID file sits under application data, or under the temp folder when
			// there is none.
			string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			if (string.IsNullOrEmpty(appData))
				appData = System.IO.Path.GetTempPath();
			string idFile = System.IO.Path.Combine(appData, "Halfling", "machine-id");

			// The saved file was written with id.ToString(), so it is parsed as is, without
			// upper-casing.
			string saved = ReadFirstLine(idFile);
			if (saved != null && MachineID.TryParse(saved.Trim(), out MachineID savedId))
				return savedId;

			// If the write fails, the exception is swallowed and the random ID is still returned.
			// A later load then finds no saved file and makes a different ID.
			MachineID id = MachineID.NewRandom();
			try
			{
				Directory.CreateDirectory(System.IO.Path.GetDirectoryName(idFile));
				File.WriteAllText(idFile, id.ToString());
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			return id;
		}

		/// <summary>
		/// Returns null for a missing or unreadable file, and for an empty one, where ReadLine
		/// gives null.
		/// </summary>
		private static string ReadFirstLine(string file)
		{
			try
			{
				if (!File.Exists(file))
					return null;
				using (var reader = new StreamReader(file))
					return reader.ReadLine();
			}
			catch (IOException)
			{
				return null;
			}
			catch (UnauthorizedAccessException)
			{
				return null;
			}
		}

		/// <summary>
		/// Returns the value of the first line whose trimmed text before the first separator equals
		/// key. The check i &gt; 0 skips lines that start with the separator.
		/// </summary>
		private static string ReadKeyValue(string file, string key, char separator)
		{
			try
			{
				if (!File.Exists(file))
					return null;
				foreach (string line in File.ReadLines(file))
				{
					int i = line.IndexOf(separator);
					// In "model name\t: CPU X", the key trims to "model name" and the value trims
					// to "CPU X".
					if (i > 0 && line.Substring(0, i).Trim() == key)
						return line.Substring(i + 1).Trim().Trim('"');
				}
			}
			catch (IOException)
			{
			}
			catch (UnauthorizedAccessException)
			{
			}
			// Reached when the file is missing, no line matches, or reading fails.
			return null;
		}

		#endregion
	}
}
