// Stand-in for Microsoft.VisualBasic.FileIO.FileSystem (Microsoft.VisualBasic.dll is missing from Debian's Mono).
// Only CopyDirectory, as the mod upgrader calls it.
using System;
using System.IO;

namespace Microsoft.VisualBasic.FileIO
{
	public static class FileSystem
	{
		/// <summary>
		/// Copies a directory with all its files and subdirectories. Files that already exist in the destination
		/// make it throw an IOException, as the original does when overwrite is false.
		/// </summary>
		public static void CopyDirectory(string sourceDirectoryName, string destinationDirectoryName)
		{
			CopyDirectory(sourceDirectoryName, destinationDirectoryName, false);
		}

		public static void CopyDirectory(string sourceDirectoryName, string destinationDirectoryName, bool overwrite)
		{
			if (sourceDirectoryName == null)
				throw new ArgumentNullException(nameof(sourceDirectoryName));
			if (destinationDirectoryName == null)
				throw new ArgumentNullException(nameof(destinationDirectoryName));

			var source = new DirectoryInfo(Path.GetFullPath(sourceDirectoryName));
			string dest = Path.GetFullPath(destinationDirectoryName);
			if (!source.Exists)
				throw new DirectoryNotFoundException($"Could not find directory '{source.FullName}'.");
			string sourceFull = source.FullName.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
			if ((dest + Path.DirectorySeparatorChar).StartsWith(sourceFull, StringComparison.Ordinal))
				throw new InvalidOperationException("The destination directory is inside the source directory.");

			Directory.CreateDirectory(dest);
			foreach (FileInfo file in source.GetFiles())
				file.CopyTo(Path.Combine(dest, file.Name), overwrite);
			foreach (DirectoryInfo dir in source.GetDirectories())
				CopyDirectory(dir.FullName, Path.Combine(dest, dir.Name), overwrite);
		}
	}
}
