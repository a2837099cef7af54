using System.Diagnostics;

namespace Halfling.Platforms
{
	/// <summary>
	/// The OSDetector class is responsible for detecting the running operating system
	/// and determining the best platform to use in any given environment.
	/// </summary>
	public static partial class OSDetector
	{
		static OSDetector()
		{
			switch (System.Environment.OSVersion.Platform)
			{
				case System.PlatformID.Unix:
				case System.PlatformID.MacOSX:
					ProcessStartInfo startInfo = new ProcessStartInfo("uname", "-s")
					{ RedirectStandardOutput = true, UseShellExecute = false };
					string result;
					using (Process process = Process.Start(startInfo))
					{
						result = process.StandardOutput.ReadLine();
						process.WaitForExit();
					}
					if (string.Compare(result, "darwin", System.StringComparison.OrdinalIgnoreCase) == 0)
						CurrentOS = OSPlatform.MacOS;
					else
						CurrentOS = OSPlatform.Linux;
					break;
				default:
					CurrentOS = OSPlatform.Windows;
					break;
			}
		}
	}
}
