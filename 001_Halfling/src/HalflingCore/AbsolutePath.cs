using System.IO;

using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;
using Halfling.Serialization.Binary;
using Halfling.PortableHashing;
using Halfling.ObjectText;

namespace Halfling
{
    /// <summary>
    /// Class for specifying an absolute file and/or directory path.
    /// </summary>
    [ReflectivePortableHashable]
    public class AbsolutePath : Path
    {
        #region Constructors

        /// <summary>
        /// Constructs an empty AbsolutePath object.
        /// </summary>
        public AbsolutePath() : base()
        {
        }

        /// <summary>
        /// Constructs an AbsolutePath object using the specified path.
        /// </summary>
        /// <param name="path">The file/directory path.</param>
        public AbsolutePath(string path) : base(path)
        {
        }

        /// <summary>
        /// Constructs an AbsolutePath object using the specified directory and filename.
        /// </summary>
        /// <param name="directory">The directory in which the file is located.</param>
        /// <param name="filename">The filename of the file located in the specified directory.</param>
        public AbsolutePath(string directory, string filename) : base(directory, filename)
        {
        }

        /// <summary>
        /// Constructs an AbsolutePath object using the set of specified paths.
        /// </summary>
        /// <param name="paths">The paths.</param>
        public AbsolutePath(params string[] paths) : base(paths)
        {
        }

        /// <summary>
        /// Constructs an AbsolutePath object using the set of specified paths.
        /// </summary>
        /// <param name="paths">The paths.</param>
        public AbsolutePath(params Path[] paths) : base(paths)
        {
        }

        public AbsolutePath(GenericSerialReader reader) : base(reader)
        {
        }

        public AbsolutePath(ObjectTextSerializer s, INode node) : base(s, node)
        {
        }

        #endregion Constructors

        protected override string ModifyPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                path = ".";
            }

            return System.IO.Path.GetFullPath(path);
        }

        public static AbsolutePath operator /(AbsolutePath path1, string path2)
        {
            return new AbsolutePath((string)path1, path2);
        }

        public static AbsolutePath operator /(AbsolutePath path1, Path path2)
        {
            return new AbsolutePath(path1, path2);
        }

        public static explicit operator AbsolutePath(string path)
        {
            return new AbsolutePath(path);
        }
    }
}
