using System;
using System.Diagnostics;

namespace Halfling.Platforms
{
    /// <summary>
    /// Helper to identify the current OS platform.
    /// </summary>
    public static partial class OSDetector
    {
        static OSDetector()
        {
            PlatformID res = Environment.OSVersion.Platform;
            if (res != PlatformID.Unix && res != PlatformID.MacOSX)
                CurrentOS = OSPlatform.Windows;
            else
            {
                ProcessStartInfo psi = new ProcessStartInfo("uname", "-s") { RedirectStandardOutput = true, UseShellExecute = false };
                string uname;
                using (var p = Process.Start(psi))
                {
                    uname = p.StandardOutput.ReadLine(); // expects kernel name to be the first line of the output;
                    p.WaitForExit();
                }

                if (string.Compare(uname, "darwin", StringComparison.OrdinalIgnoreCase) == 0)
                    CurrentOS = OSPlatform.MacOS;
                else // assume Linux is the default on Unix;
                    CurrentOS = OSPlatform.Linux;
            }
        }
    }
}
