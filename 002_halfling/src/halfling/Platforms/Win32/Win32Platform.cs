/*
 * Supplies the Windows implementations behind the abstract Platform: it creates the Direct3D 11
 * window, graphics, raw input and XAudio2 audio objects, and answers host queries for hardware,
 * clipboard, special folders and a machine identity. Hardware details come from WMI queries and
 * folder paths from the shell's known-folder API. The machine identity comes from the registry.
 * The window from CreateWindow is meant to be passed back into CreateGraphicsManager and
 * CreateInputManager, which cast it to their concrete types.
 */
using System;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Graphics.D3D11;
using Halfling.Input;
using Halfling.Input.Raw;
using Halfling.IO;
using Halfling.Logging;
using Halfling.Windows;
using Halfling.Windows.D3D11;
using Halfling.Windows.Win32;
using SharpDX;
using AbsolutePath = Halfling.IO.AbsolutePath;
using Path = Halfling.IO.Path;

namespace Halfling.Platforms.Win32
{
	public class Win32Platform : Platform
	{
		private static readonly Guid FOLDERID_Profile = new Guid("5E6C858F-0E22-4760-9AFE-EA3317B67173");
		private static readonly Guid FOLDERID_Desktop = new Guid("B4BFCC3A-DB2C-424C-B029-7FE99A87C641");
		private static readonly Guid FOLDERID_Documents = new Guid("FDD39AD0-238F-46AF-ADB4-6C85480369C7");
		private static readonly Guid FOLDERID_Downloads = new Guid("374DE290-123F-4565-9164-39C4925E467B");
		private static readonly Guid FOLDERID_Music = new Guid("4BD8D571-6D19-48D3-BE97-422220080E43");
		private static readonly Guid FOLDERID_Pictures = new Guid("33E28130-4E1E-4676-835A-98395C3BC3BB");
		private static readonly Guid FOLDERID_ProgramFiles = new Guid("905e63b6-c1bf-494e-b29c-65b732d3d21a");
		private static readonly Guid FOLDERID_RoamingAppData = new Guid("3EB685DB-65F9-4CF6-A03A-E3EF65729F3D");
		private static readonly Guid FOLDERID_SavedGames = new Guid("4C5C32FF-BB9D-43b0-B5B4-2D72E54EAAA4");

		[DllImport("shell32.dll")]
		private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr pszPath);

		/// <summary>
		/// Raised by LogPlatformSpecificExceptionInfo; with no subscribers, exceptions passed there
		/// are dropped.
		/// </summary>
		public event Action<Exception> LoggingPlatformSpecificExceptionInfo;

		/// <summary>
		/// Null until MachineID is first read, then holds that result for the life of this
		/// instance, so the registry is read at most once when the read succeeds.
		/// </summary>
		private MachineID? _machineID;

		public override MachineID MachineID
		{
			get
			{
				if (_machineID == null)
					_machineID = ReadMachineID();
				return _machineID.Value;
			}
		}

		public override Window CreateWindow(WindowMode windowMode = WindowMode.Windowed,
			IntVector2D windowedLocation = default,
			IntVector2D windowedSize = default, 
			ScreenMode fullScreenMode = default,
			bool maximized = false,
			VSyncMode vSync = VSyncMode.Off,
			AntialiasMode antialiasMode = AntialiasMode.Off,
			int adapterIndex = 0,
			int monitorIndex = 0,
			string caption = "Halfling Application",
			string iconFile = null,
			bool ignoreDisplayDpi = false)
		{
			return new D3D11Window(this, windowMode, windowedLocation, windowedSize, fullScreenMode, maximized, vSync, antialiasMode, adapterIndex, monitorIndex, caption, iconFile, ignoreDisplayDpi);
		}

		public override GraphicsManager CreateGraphicsManager(Window window)
		{
			// Throws InvalidCastException unless the window is a D3D11Window, such as one returned
			// by CreateWindow.
			return new D3D11GraphicsManager((D3D11Window)window);
		}

		public override InputManager CreateInputManager(Window window)
		{
			// The cast requires a Win32BaseWindow and throws InvalidCastException for any other
			// Window type.
			return new RawInputManager((Win32BaseWindow)window);
		}

		public override AudioManager CreateAudioManager()
		{
			return new Audio.XA2.XA2AudioManager();
		}

		public sealed override SystemInfo GetSystemInfo()
		{
			// Just use WMI to query the hardware - there's no platform-specific API that allows a decent amount of detail
			// (but we don't need to be too specific anyway)
			// WMI is time-expensive to query, so we'll just take the information we can get from each class on the first try
			string osName = (string)QueryHardwareInfo("Win32_OperatingSystem", "Caption"); // "Win32_OperatingSystem.Caption"
			string osBit = (string)QueryHardwareInfo("Win32_OperatingSystem", "OSArchitecture"); // "Win32_OperatingSystem.OSArchitecture"
			string osVersion = (string)QueryHardwareInfo("Win32_OperatingSystem", "Version"); // "Win32_OperatingSystem.Version"
			
			string procName = (string)QueryHardwareInfo("Win32_Processor", "Name"); // "Win32_Processor.Name"
			// WMI boxes this property as uint, so it is unboxed as uint? first and then converted;
			// a failed query gives null and falls back to 0.
			int procThreads = (int?)(uint?)QueryHardwareInfo("Win32_ComputerSystem", "NumberOfLogicalProcessors") ?? 0; // "Win32_ComputerSystem.NumberOfLogicalProcessors" (total number of threads)
			
			ulong ramSize = (ulong?)QueryHardwareInfo("Win32_ComputerSystem", "TotalPhysicalMemory") ?? 0; // "Win32_ComputerSystem.TotalPhysicalMemory"
			
			string gpuName = (string)QueryHardwareInfo("Win32_VideoController", "Caption"); // "Win32_VideoController.Caption"
			// Only the first video controller's value is read; the uint is widened to ulong, and a
			// failed query gives 0.
			ulong gpuMem = (uint?)QueryHardwareInfo("Win32_VideoController", "AdapterRAM") ?? 0; // "Win32_VideoController.AdapterRAM"
			string gpuDriverVersion = (string)QueryHardwareInfo("Win32_VideoController", "DriverVersion"); // "Win32_VideoController.DriverVersion"

			return new SystemInfo(osName, osBit, osVersion, 
				procName, procThreads,
				ramSize,
				gpuName, gpuMem, gpuDriverVersion);
		}

		public sealed override string GetClipboardText()
		{
			string clip = Clipboard.GetText();
			// An empty clipboard and a clipboard without text both come back as null rather than
			// "", so callers test only for null.
			if (string.IsNullOrEmpty(clip))
			{
				return null;
			}

			return clip;
		}

		public sealed override void SetClipboardText(string text)
		{
			// Windows Forms throws ArgumentNullException for null or empty text, so the clipboard
			// cannot be cleared this way.
			Clipboard.SetText(text);
		}

		public override AbsolutePath GetSpecialFolder(SpecialFolder specialFolder)
		{
			AbsolutePath folderPath;
			switch (specialFolder)
			{
				case SpecialFolder.UserProfile:
					folderPath = GetKnownFolderPath(FOLDERID_Profile);
					break;
				case SpecialFolder.Desktop:
					folderPath = GetKnownFolderPath(FOLDERID_Desktop);
					break;
				case SpecialFolder.Documents:
					folderPath = GetKnownFolderPath(FOLDERID_Documents);
					break;
				case SpecialFolder.Downloads:
					folderPath = GetKnownFolderPath(FOLDERID_Downloads);
					break;
				case SpecialFolder.Music:
					folderPath = GetKnownFolderPath(FOLDERID_Music);
					break;
				case SpecialFolder.Pictures:
					folderPath = GetKnownFolderPath(FOLDERID_Pictures);
					break;
				case SpecialFolder.ProgramFiles:
					folderPath = GetKnownFolderPath(FOLDERID_ProgramFiles);
					break;
				case SpecialFolder.RoamingAppData:
					folderPath = GetKnownFolderPath(FOLDERID_RoamingAppData);
					break;
				case SpecialFolder.SavedGames:
					folderPath = GetKnownFolderPath(FOLDERID_SavedGames);
					break;
				case SpecialFolder.Temporary:
					// Unlike the other folders, this does not go through the shell API and so
					// cannot come back null.
					folderPath = new AbsolutePath(System.IO.Path.GetTempPath());
					break;

				default:
					folderPath = null;
					break;
			}

			// Reached both for an enum value with no case here and for a shell lookup that failed,
			// so both surface as NotSupportedException.
			if (folderPath == null)
			{
				throw new NotSupportedException(string.Format("The operating system does not support the '{0}' special folder.", specialFolder));
			}

			return folderPath;
		}

		public override string GetDebugText()
		{
			return GetType().Name;
		}

		public override void LogPlatformSpecificExceptionInfo(Exception ex)
		{
			LoggingPlatformSpecificExceptionInfo?.Invoke(ex);
		}

		private static object QueryHardwareInfo(string key, string property)
		{
			try
			{
				// Builds a WQL query such as "select Caption from Win32_OperatingSystem". The
				// selected property is returned as the value, or null when nothing is found.
				ManagementObjectSearcher searcher = new ManagementObjectSearcher($"select {property} from {key}");
				foreach (var item in searcher.Get())
				{
					foreach (PropertyData element in item.Properties)
					{
						// Returns the first property of the first result only; with several
						// processors or video controllers, the rest are ignored.
						return element.Value;
					}
				}
				
				return null;
			}
			catch (Exception ex)
			{
				Logger.Log($"Failed to query info for '{key}.{property}': " + ex);
				// A failed query is logged and becomes null, so GetSystemInfo still builds a
				// SystemInfo, with null strings or zero counts.
				return null;
			}
		}

		// Windows keeps one GUID per installation (HKLM\SOFTWARE\Microsoft\Cryptography\MachineGuid); its two halves are the MachineID.
		private static MachineID ReadMachineID()
		{
			try
			{
				// The 64-bit registry view is requested so that a 32-bit process reads the same
				// key as a 64-bit one.
				using (var hklm = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
				using (var key = hklm.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography"))
				{
					// Requires a string value that parses as a GUID; a missing key, a missing
					// value, another value type or bad text all fall through to the random
					// fallback.
					if (key?.GetValue("MachineGuid") is string str && Guid.TryParse(str, out Guid guid))
					{
						byte[] bytes = guid.ToByteArray();
						// ToByteArray yields 16 bytes; bytes 0–7 and 8–15 each become one ulong,
						// read in the machine's byte order.
						return new MachineID(BitConverter.ToUInt64(bytes, 0), BitConverter.ToUInt64(bytes, 8));
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Log("Failed to read the machine GUID: " + ex);
			}

			Logger.Log("No machine GUID found; using a random machine ID.");
			// A random ID is not stable across processes, but the MachineID property caches it, so
			// it stays constant for this instance.
			return MachineID.NewRandom();
		}

		// From http://msdn.microsoft.com/en-gb/library/windows/desktop/bb762188%28v=vs.85%29.aspx
		private static AbsolutePath GetKnownFolderPath(Guid guid)
		{
			IntPtr pathPtr;
			// Flags 0 and a zero token ask for the current user's folder with default behaviour; a
			// return of 0 (S_OK) means success.
			if (SHGetKnownFolderPath(guid, 0, IntPtr.Zero, out pathPtr) == 0)
			{
				string strPath = Marshal.PtrToStringUni(pathPtr);
				// The shell allocates the string with the COM task allocator, so it must be freed
				// with FreeCoTaskMem after it is copied into a managed string.
				Marshal.FreeCoTaskMem(pathPtr);
				return new AbsolutePath(strPath);
			}

			// Null tells GetSpecialFolder that the lookup failed, and that method then throws
			// NotSupportedException.
			return null;
		}
	}
}
