using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Halfling.Audio;
using Halfling.Geometry;
using Halfling.Graphics;
using Halfling.Input;
using Halfling.Windows;

namespace Halfling.Platforms
{
    /// <summary> Information about a specific platform on which Halfling is running. </summary>
    /// <remarks>
    /// This class provides information about the running platform and ways to create
    /// Halfling objects that are specific to that platform, such as windows, graphics managers,
    /// or input managers.
    /// </remarks>
    public abstract partial class Platform : IDisposable
    {
        /// <summary>Creates an implementation of <see cref="Platform"/> representing a specific platform.</summary>
        /// <param name="os">
        /// The platform for which to create an implementation of <see cref="Platform"/>.
        /// </param>
        public static Platform Create(OSPlatform os)
        {
            if (os == OSPlatform.Windows)
                return CreatePlatform("HalflingPlatformWDX.dll", "Halfling.Platforms.Win32.Win32Platform");


            throw new NotSupportedException($"OSPlatform {os} is not supported.");
        }

        public virtual void Dispose()
        {
        }

        public virtual void ShowError(Exception e)
        {
            Errors.ErrorBox.Show(e);
        }

        public virtual void LogPlatformSpecificExceptionInfo(Exception ex)
        {
        }

        private static Platform CreatePlatform(string dll, string typeName)
        {
            var currentDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var assemblyPath = Path.Combine(currentDir, dll);
            var nativeAssembly = Assembly.LoadFile(assemblyPath);
            if (nativeAssembly == null)
                throw new Exception($"Could not load assembly at path '{assemblyPath}'.");
            var type = nativeAssembly.GetType(typeName);
            if (type == null)
                throw new Exception($"Could not get type '{typeName}' from assembly '{nativeAssembly}'.");
            return (Platform) Activator.CreateInstance(type);
        }
    }
}
