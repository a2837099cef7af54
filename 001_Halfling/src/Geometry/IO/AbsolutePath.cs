using System.IO;
using System.Security.Permissions;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.IO
{
	/// <summary>
	/// An absolute path with a directory and a filename.
	/// </summary>
	public class AbsolutePath : Path
	{
		/// <summary>
		/// Initializes a new instance of the AbsolutePath class.
		/// </summary>
		public AbsolutePath()
			:
			base()
		{
		}
		/// <summary>
		/// Initializes a new instance of the AbsolutePath class.
		/// </summary>
		/// <param name="path">The path.</param>
		public AbsolutePath(string path)
			:
			base(path)
		{
		}
		/// <summary>
		/// Initializes a new instance of the AbsolutePath class.
		/// </summary>
		/// <param name="directory">The directory.</param>
		/// <param name="filename">The filename.</param>
		public AbsolutePath(string directory, string filename)
			:
			base(directory, filename)
		{
		}
		/// <summary>
		/// Initializes a new instance of the AbsolutePath class.
		/// </summary>
		/// <param name="paths">The path to combine.</param>
		public AbsolutePath(params string[] paths)
			:
			base(paths)
		{
		}
		/// <summary>
		/// Initializes a new instance of the AbsolutePath class.
		/// </summary>
		/// <param name="paths">The path to combine.</param>
		public AbsolutePath(params Path[] paths)
			:
			base(paths)
		{
		}

		/// <summary>
		/// Initializes a new instance of the AbsolutePath class.
		/// For generic serialization.
		/// </summary>
		/// <param name="reader">The reader.</param>
		[GenericConstructor]
		protected AbsolutePath(GenericSerialReader reader)
			:
			base(reader)
		{
		}
		/// <summary>
		/// Initializes a new instance of the AbsolutePath class.
		/// For extended object text serialization.
		/// </summary>
		/// <param name="s">The serializer.</param>
		/// <param name="node">The node to retrieve data.</param>
		[ObjectTextConstructor]
		protected AbsolutePath(
			ObjectTextSerializer s,
			IOTNode node)
			:
			base(s, node)
		{
		}

		/// <summary>
		/// Modify the path string passed in to the constructor.
		/// </summary>
		/// <param name="path">Path string.</param>
		/// <returns>The modified path string.</returns>
		protected override string ModifyPath(string path)
		{
			if (string.IsNullOrEmpty(path))
			{
				path = ".";
			}
			return System.IO.Path.GetFullPath(path);
		}

		/// <summary>
		/// Combines two paths.
		/// </summary>
		/// <param name="path1">Path 1.</param>
		/// <param name="path2">Path 2.</param>
		/// <returns>The paths combined.</returns>
		public static AbsolutePath operator /(AbsolutePath path1, string path2)
		{
			return new AbsolutePath((Path)path1, path2);
		}
		/// <summary>
		/// Combines two paths.
		/// </summary>
		/// <param name="path1">Path 1.</param>
		/// <param name="path2">Path 2.</param>
		/// <returns>The paths combined.</returns>
		public static AbsolutePath operator /(AbsolutePath path1, Path path2)
		{
			return new AbsolutePath(path1, path2);
		}
		/// <summary>
		/// Defines a new AbsolutePath instance.
		/// </summary>
		/// <param name="path">A string containing a path.</param>
		/// <returns>A new AbsolutePath instance.</returns>
		public static explicit operator AbsolutePath(string path)
		{
			return new AbsolutePath(path);
		}
	}
}
