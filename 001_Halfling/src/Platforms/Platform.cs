using Halfling.Errors;
using Halfling.IO;
using System;
using System.IO;
using System.Reflection;

namespace Halfling.Platforms
{
    /// <summary>
    /// An underlying operating-system-specific platform implementation.
    /// </summary>
    public abstract partial class Platform : IDisposable
    {
        /// <summary>
        /// Creates a platform for an operating system.
        /// </summary>
        /// <param name="os">The operating system.</param>
        public static Platform Create(OSPlatform os)
        {
            switch (os)
            {
                case OSPlatform.Windows:
                    return CreatePlatform("HalflingPlatformWDX.dll", "Halfling.Platforms.Win32.Win32Platform");
                default:
                    throw new NotSupportedException($"OSPlatform {os} is not supported.");
            }
        }

        /// <inheritdoc/>
        public virtual void Dispose()
        {
        }

        /// <summary>
        /// Shows an error message box.
        /// The error message box is special simple window which is not affected or owned by any other windows,
        /// the window handle is null.
        /// </summary>
        public virtual void ShowError(string message, string details, AbsolutePath logFile = null)
        {
            ErrorBox.Show(message, details, logFile);
        }

        /// <summary>
        /// Gets a special folder path.
        /// </summary>
        /// <exception cref="NotSupportedException">This operating system does not support the desired special folder.</exception>
        public AbsolutePath GetSpecialFolder(SpecialFolder specialFolder)
        {
            if (TryGetSpecialFolder(specialFolder, out var path))
                return path;
            throw new NotSupportedException($"The operating system does not support the '{specialFolder}' special folder.");
        }

        /// <summary>
        /// Logs platform-specific exception info.
        /// </summary>
        /// <param name="ex">The top-level exception.</param>
        public virtual void LogPlatformSpecificExceptionInfo(Exception ex)
        {
        }

        /// <summary>
        /// Interprets what the platform reports for the exception type.
        /// </summary>
        public virtual PlatformExceptionType GetPlatformExceptionType(Exception ex)
        {
            return PlatformExceptionType.None;
        }

        private static Platform CreatePlatform(string dll, string typeName)
        {
            string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            string completePath = Path.Combine(path, dll);

            Assembly assembly = Assembly.LoadFile(completePath);
            if (assembly == null)
                throw new Exception($"Could not load assembly at path '{completePath}'.");

            var type = assembly.GetType(typeName);
            if (type == null)
                throw new Exception($"Could not get type '{typeName}' from assembly '{assembly}'.");

            return (Platform)Activator.CreateInstance(type);
        }
    }
}
