using System.IO;
using Halfling.ObjectText;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.IO
{
	/// <summary>
	/// Describes a path to a file system entity, represented by an absolute path string.
	/// </summary>
    public class AbsolutePath : Path
    {
		#region Constructor

		/// <summary>
		/// Creates a new instance of this class, initializing it to the application
		/// directory.
		/// </summary>
		public AbsolutePath()
			: base()
		{
		}

		/// <summary>
		/// Creates a new instance of this class, initializing it to the specified path.
		/// </summary>
		/// <param name="path">The path to initialize the new instance to.</param>
		public AbsolutePath(string path)
			: base(path)
		{
		}

		/// <summary>
		/// Creates a new instance of this class, initializing it to a concatenation of the
		/// specified directory and filename paths.
		/// </summary>
		/// <param name="directory">The directory path.</param>
		/// <param name="filename">The filename path.</param>
		public AbsolutePath(string directory, string filename)
			: base(directory, filename)
		{
		}

		/// <summary>
		/// Creates a new instance of this class, initializing it to a concatenation of the
		/// specified paths, in order.
		/// </summary>
		/// <param name="paths">The paths to concatenate.</param>
		public AbsolutePath(params string[] paths)
			: base(paths)
		{
		}

		/// <summary>
		/// Creates a new instance of this class, initializing it to a concatenation of the
		/// specified paths, in order.
		/// </summary>
		/// <param name="paths">The paths to concatenate.</param>
		public AbsolutePath(params Path[] paths)
			: base(paths)
		{
		}

		/// <summary>
		/// Called to deserialize a new AbsolutePath object from the generic serializer.
		/// </summary>
		/// <param name="reader">The GenericSerialReader instance doing the deserialization.</param>
		[GenericConstructor]
		protected AbsolutePath(GenericSerialReader reader)
			: base(reader)
		{
		}

		/// <summary>
		/// Called to deserialize a new AbsolutePath object from the ObjectText serializer.
		/// </summary>
		/// <param name="s">The ObjectTextSerializer instance doing the deserialization.</param>
		/// <param name="node">The node to deserialize from.</param>
		[ObjectTextConstructor]
		protected AbsolutePath(ObjectTextSerializer s, IOTNode node)
			: base(s, node)
		{
		}

		#endregion
		#region Protected members

		protected override string ModifyPath(string path)
		{
			if (string.IsNullOrEmpty(path))
				path = ".";
			return global::System.IO.Path.GetFullPath(path);
		}

		#endregion
		#region Operators

		/// <summary>
		/// Combines the specified absolute path and filename path into a new absolute path.
		/// </summary>
		/// <param name="path1">The base path.</param>
		/// <param name="path2">The filename path to append.</param>
		/// <returns>A new AbsolutePath instance, the result of the concat operation.</returns>
		public static AbsolutePath operator /(AbsolutePath path1, string path2)
		{
			return new AbsolutePath((string)(Path)path1, path2);
		}

		/// <summary>
		/// Combines the specified absolute path and path into a new absolute path.
		/// </summary>
		/// <param name="path1">The base absolute path.</param>
		/// <param name="path2">The path to append.</param>
		/// <returns>A new AbsolutePath instance, the result of the combination.</returns>
		public static AbsolutePath operator /(AbsolutePath path1, Path path2)
		{
			return new AbsolutePath(new Path[] { path1, path2 });
		}

		/// <summary>
		/// Converts the specified path string to an AbsolutePath.
		/// </summary>
		/// <param name="path">The path to convert.</param>
		public static explicit operator AbsolutePath(string path)
		{
			return new AbsolutePath(path);
		}

		#endregion
	}
}
