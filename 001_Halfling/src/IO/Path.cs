using System;
using System.IO;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.IO
{
    /// <summary>
    ///     Represents an immutable file system/hierarchical path. Useful for determining directories/filenames from file
    ///     system paths, combining paths together, and relative path resolution.
    ///     <para>
    ///         <see cref="Path" /> internally normalizes paths via forward-slashes (/) (except when relevant, e.g. UNC paths
    ///         on Windows). Therefore any string (including normal Windows paths starting with a drive and a column) passed to
    ///         a Path's constructor is normalized. In this manner Paths can be used to normalize/sanitize invalid or
    ///         non-normalized paths.
    ///     </para>
    ///     <para>
    ///         For portability, all file paths in the Engine should use <see cref="Path" />, not normal C# strings. However,
    ///         paths can be safely cast to and from strings, like this:
    ///         <code>
    /// Path path = (Path) "/Game/Map.halm";
    /// Path directory = path.Directory; // "/Game"
    /// Path map2Path = directory / "Map2.halm"; // "/Game/Map2.halm"
    ///         </code>
    ///     </para>
    /// </summary>
    public partial class Path : IGenericSerializable
    {
        /// <summary>
        ///     Indicates whether or not the operating system platform is case sensitive. Windows is not case sensitive, Mac OS X
        ///     and Linux are case sensitive.
        /// </summary>
        public static bool IsCaseSensitive
        {
            get
            {
                // Returned cached result if present.
                if (p_isCaseSensitive.HasValue) return p_isCaseSensitive.Value;

                // Obtain temporary file path to use for testing.
                string testPath = System.IO.Path.GetTempPath() + Guid.NewGuid().ToString().ToLower() + "a";

                // Create testFilePath, make sure it doesn't exist in uppercase.
                File.CreateText(testPath).Close();
                p_isCaseSensitive = !File.Exists(testPath.ToUpper());

                // Delete testFilePath.
                File.Delete(testPath);

                // Return result.
                return p_isCaseSensitive.Value;
            }
        }

        /// <summary>
        ///     Gets the directory component of this path.
        /// </summary>
        public Path Directory
        {
            get
            {
                string dir = System.IO.Path.GetDirectoryName(_path);
                if (dir == "") return (Path) ".";
                return (Path) dir;
            }
        }

        /// <summary>
        ///     Gets the filename component of this path.
        /// </summary>
        public Path Filename => (Path) System.IO.Path.GetFileName(_path);

        /// <summary>
        ///     Gets the filename component of this path, without any extension (generally everything after the last full stop
        ///     (.)).
        /// </summary>
        public string FilenameWithoutExtension => System.IO.Path.GetFileNameWithoutExtension(_path);

        /// <summary>
        ///     Gets an absolute equivalent to this path.
        /// </summary>
        public AbsolutePath AbsolutePath => (AbsolutePath) _path;

        /// <summary>
        ///     Gets the root portion of this path. The root portion is either empty, the character separator, or character
        ///     separator with the volume name in front and a colon after (Windows).
        /// </summary>
        public Path Root => (Path) System.IO.Path.GetPathRoot(_path);

        /// <summary>
        ///     Gets a value indicating whether or not this path is rooted. If not rooted, it is relative to the current working
        ///     directory.
        /// </summary>
        public bool IsRooted => System.IO.Path.IsPathRooted(_path);

        /// <summary>
        ///     Gets a value indicating whether this path is starts with an explicit current directory (e.g. starts with "./" or
        ///     ".\").
        /// </summary>
        public bool IsExplicitCurrentDirectory => _path.StartsWith("./") || _path.StartsWith(@".\");

        /// <summary>
        ///     Gets the extension of this path. The extension is generally everything that occurs after the last full stop (.),
        ///     including the dot or an empty string if there is no extension in its filename component.
        /// </summary>
        public string Extension => System.IO.Path.GetExtension(_path);

        /// <summary>
        ///     Gets a value indicating whether or not this path's filename component has an extension.
        /// </summary>
        public bool HasExtension => System.IO.Path.HasExtension(_path);

        /// <summary>
        ///     Gets a value indicating whether or not this path references a file; in other words, that the path's file name is
        ///     not empty.
        /// </summary>
        public bool IsPathToFile => System.IO.Path.GetFileName(_path) != "";

        /// <summary>
        ///     Initializes a new <see cref="Path" />.
        /// </summary>
        public Path() : this(".")
        {
        }

        /// <summary>
        ///     Initializes a new <see cref="Path" /> with the given file system path.
        /// </summary>
        /// <param name="path"> A file system path. </param>
        public Path(string path)
        {
            if (path == null) throw new ArgumentNullException("path");

            _path = ModifyPath(path);
        }

        /// <summary>
        ///     Initializes a new <see cref="Path" /> by concatenating the given directory and filename onto each other.
        /// </summary>
        /// <param name="directory"> The directory of the path. </param>
        /// <param name="filename"> The filename of the path. </param>
        public Path(string directory, string filename) : this(System.IO.Path.Combine(directory, filename))
        {
        }

        /// <summary>
        ///     Initializes a new <see cref="Path" /> by concatenating the given paths onto each other.
        /// </summary>
        /// <param name="paths"> The paths to concatenate. </param>
        public Path(params string[] paths)
        {
            _path = "";
            foreach (string path in paths) _path = System.IO.Path.Combine(_path, path);

            _path = ModifyPath(_path);
        }

        /// <summary>
        ///     Initializes a new <see cref="Path" /> by concatenating the given paths onto each other.
        /// </summary>
        /// <param name="paths"> The paths to concatenate. </param>
        public Path(params Path[] paths)
        {
            _path = "";
            foreach (Path path in paths) _path = System.IO.Path.Combine(_path, path);

            _path = ModifyPath(_path);
        }

        [GenericConstructor]
        protected Path(GenericSerialReader reader)
        {
            _path = ModifyPath(reader.Read<string>());
        }

        [ObjectTextConstructor]
        protected Path(ObjectTextSerializer s, Halfling.ObjectText.IOTNode node)
        {
            _path = s.Read<string>(node);

            if (!System.IO.Path.IsPathRooted(_path) && !_path.StartsWith("./") && !_path.StartsWith(@".\"))
                _path = System.IO.Path.Combine(node.FileRoot.FilePath.Directory, _path);

            _path = ModifyPath(_path);
        }

        public override bool Equals(object obj)
        {
            Path path = obj as Path;
            return path != null && Equals(path);
        }

        public bool Equals(Path path)
        {
            return path != null && s_stringComparer.Equals(_path, path._path);
        }

        public override int GetHashCode()
        {
            return s_stringComparer.GetHashCode(_path);
        }

        public int CompareTo(Path path)
        {
            if (path == null) throw new ArgumentNullException("path");
            return s_stringComparer.Compare(_path, path._path);
        }

        void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
        {
            string path = _path.Replace(DirectorySeparatorChar, '/');
            writer.Write(path);
        }

        void IBaseSerializable<Halfling.Serialization.ObjectText.ObjectTextSerializer, Halfling.ObjectText.IOTNode>.
            WriteTo(ObjectTextSerializer s, Halfling.ObjectText.IOTNode node, ProgressTracker progressTracker)
        {
            Path path = node.FileRoot.FilePath?.GetRelativePathTo(this) ?? new AbsolutePath(this);
            string pathStr = path._path.Replace(DirectorySeparatorChar, '/');
            s.Write(node, pathStr);
        }

        public override string ToString()
        {
            return _path;
        }

        /// <summary>
        ///     Creates a copy of this <see cref="Path" /> but with a different file extension. The file extension is everything
        ///     after the last period (.).
        /// </summary>
        /// <param name="extension"> The new extension to use, including the period. </param>
        /// <returns> The path with the new extension. </returns>
        public Path ChangeExtension(string extension)
        {
            return (Path) System.IO.Path.ChangeExtension(_path, extension);
        }

        /// <summary>
        ///     Obtains a path relative to this file system path that leads to the specified path.
        /// </summary>
        /// <param name="path"> The path that this path should be relative to. </param>
        /// <returns> A path relative to this path that leads to the specified path. </returns>
        public Path GetRelativePathTo(Path path)
        {
            var fromUri = new Uri(this);
            var toUri = new Uri(path);

            string relative = fromUri.MakeRelativeUri(toUri).ToString();

            relative = Uri.UnescapeDataString(relative);
            relative = relative.Replace('/', DirectorySeparatorChar);
            return new Path(relative);
        }

        /// <summary>
        ///     Determines whether or not this path is a sub path of the given path.
        /// </summary>
        /// <param name="path"> The possible parent path of this path. </param>
        /// <returns>
        ///     Whether or not this path is a sub path of the given path. If the two paths are equivalent, this is
        ///     <c>false</c>.
        /// </returns>
        public bool IsSubPathOf(Path path)
        {
            if (path == null) throw new ArgumentNullException("path");

            var localUri = new Uri(System.IO.Path.GetFullPath(_path) + System.IO.Path.DirectorySeparatorChar);
            var externalUri = new Uri(System.IO.Path.GetFullPath(path._path) + System.IO.Path.DirectorySeparatorChar);

            return externalUri.IsBaseOf(localUri) && !externalUri.Equals(localUri);
        }

        /// <summary>
        ///     Determines whether or not the specified filename is valid as a new file name.
        /// </summary>
        /// <param name="filename"> The filename to check. </param>
        /// <returns>
        ///     Whether or not the specified filename conforms to <see cref="IsValidFileName" /> and does not reference a
        ///     file/directory that already exists at this path.
        /// </returns>
        public bool IsNewFileValid(string filename)
        {
            if (filename == null) throw new ArgumentNullException("filename");

            if (!IsValidFileName(filename)) return false;

            string path = System.IO.Path.Combine(_path, filename);
            return !File.Exists(path) && !System.IO.Directory.Exists(path);
        }

        /// <summary>
        ///     Gets a collection of all characters that are invalid for file name components on the current platform.
        /// </summary>
        /// <returns> A collection of all characters that are invalid for file name components on the current platform. </returns>
        public static char[] GetInvalidFileNameChars()
        {
            return System.IO.Path.GetInvalidFileNameChars();
        }

        /// <summary>
        ///     Gets a collection of all characters that are invalid for any component of a file path on the current platform.
        /// </summary>
        /// <returns> A collection of all characters that are invalid for any component of a file path on the current platform. </returns>
        public static char[] GetInvalidPathChars()
        {
            return System.IO.Path.GetInvalidPathChars();
        }

        /// <summary>
        ///     Determines whether or not the given value is a valid file name on the current platform.
        /// </summary>
        /// <param name="filename"> The file name to check. </param>
        /// <returns> Whether or not the specified file name seems valid. </returns>
        public static bool IsValidFileName(string filename)
        {
            if (filename == null) throw new ArgumentNullException("filename");

            return filename.Length > 0 && filename.IndexOfAny(GetInvalidFileNameChars()) < 0;
        }

        /// <summary>
        ///     Gets a random 8 character alphanumeric path. Generally used for file names.
        /// </summary>
        /// <returns> A random alphanumeric path. </returns>
        public static Path GetRandomFileName()
        {
            return (Path) System.IO.Path.GetRandomFileName();
        }

        /// <summary>
        ///     Gets the path to a temporary file. Each call to this function creates a new file and returns the corresponding
        ///     path.
        /// </summary>
        /// <returns> The path to a temporary file. </returns>
        public static Path GetTempFileName()
        {
            return (Path) System.IO.Path.GetTempFileName();
        }

        /// <summary>
        ///     Gets a modified version of the given path. For example, this function could be used to make paths case insensitive
        ///     on insensitive file systems, by lower-casing the path. Should return a valid path.
        /// </summary>
        /// <param name="path"> The path to modify. </param>
        /// <returns> A modified version of the given path. </returns>
        protected virtual string ModifyPath(string path)
        {
            return path;
        }

        /// <summary>
        ///     Combines the given path and file name together into a path.
        /// </summary>
        /// <param name="path1"> The path. </param>
        /// <param name="path2"> The file name to combine onto the path. </param>
        /// <returns> The combined path. </returns>
        public static Path operator /(Path path1, string path2)
        {
            return new Path(path1, path2);
        }

        public static bool operator ==(Path path1, Path path2)
        {
            return Equals(path1, path2);
        }

        public static bool operator !=(Path path1, Path path2)
        {
            return !Equals(path1, path2);
        }

        public static explicit operator Path(string path)
        {
            return path != null ? new Path(path) : null;
        }

        public static implicit operator string(Path path)
        {
            return path != null ? path._path : null;
        }

        static Path()
        {
            AltDirectorySeparatorChar = System.IO.Path.AltDirectorySeparatorChar;
            DirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar;
            PathSeparatorChar = System.IO.Path.PathSeparator;
            VolumeSeparatorChar = System.IO.Path.VolumeSeparatorChar;
            s_stringComparer = IsCaseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
        }
    }
}
