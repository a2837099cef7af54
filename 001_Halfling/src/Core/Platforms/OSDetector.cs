/*
 * Sets CurrentOS once, in the static constructor, from the platform ID the runtime reports. Unix
 * and MacOSX IDs are refined by running uname -s: output equal to darwin, ignoring case, selects
 * MacOS, and anything else selects Linux.
 */
using System;
using System.Diagnostics;

namespace Halfling.Platforms
{
    /// <summary>Provides information about the host operating system environment.</summary>
    public static partial class OSDetector
    {
        static OSDetector()
        {
            var operatingSystem = Environment.OSVersion.Platform;
            switch (operatingSystem)
            {
                case PlatformID.Unix:
                case PlatformID.MacOSX:

                    var startInfo = new ProcessStartInfo("uname", "-s")
                    {
                        RedirectStandardOutput = true,
                        UseShellExecute = false
                    };

                    var uname = string.Empty;
                    using (var process = Process.Start(startInfo))
                    {
                        // Only the first line of output is read; if uname writes nothing this is
                        // null, which falls through to Linux.
                        uname = process.StandardOutput.ReadLine();
                        process.WaitForExit();
                    }

                    if (string.Compare(uname, "darwin", StringComparison.OrdinalIgnoreCase) == 0)
                        CurrentOS = OSPlatform.MacOS;
                    else
                        CurrentOS = OSPlatform.Linux;
                    break;
                // Every other platform ID is treated as Windows.
                default:
                    CurrentOS = OSPlatform.Windows;
                    break;
            }
        }
    }
}
