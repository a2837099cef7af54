/*
 * Wraps a filesystem path string and sends most queries to System.IO.Path. Every constructor
 * passes its text through the virtual ModifyPath hook and stores the result in _path. Equality,
 * hashing and ordering all compare that stored text. Both serialized forms write forward slashes.
 * The object-text form is written relative to the file that holds the node and is resolved against
 * that file's directory when read back. The static constructor fills the special-folder and
 * separator members once, before any member is used.
 */
using System;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.IO
{
	/// <summary>
	/// Represents a path in the filesystem.
	/// </summary>
	public partial class Path : IComparable, IGenericSerializable, IBaseSerializable<ObjectTextSerializer, IOTNode>
	{
		/// <summary>
		/// The default is "." (the current directory), sent through ModifyPath like any other text.
		/// </summary>
		public Path()
			: this(".")
		{
		}

		public Path(string path)
		{
			// Only null is rejected. An empty string is accepted and stored as whatever ModifyPath
			// makes of it.
			if ( path == null )
				throw new ArgumentNullException(nameof(path));

			_path = ModifyPath(path);
		}

		/// <summary>
		/// Combine drops the directory when filename is rooted, e.g. ("a", "/b") gives "/b". A null
		/// argument makes Combine throw ArgumentNullException.
		/// </summary>
		public Path(string directory, string filename)
			: this(global::System.IO.Path.Combine(directory, filename))
		{
		}

		/// <summary>
		/// Constructs a Path object by combining a series of paths.
		/// </summary>
		public Path(params string[] paths)
		{
			// Starting from "" makes the first Combine return the first element unchanged. Any
			// later rooted element discards everything before it. An empty array leaves "".
			_path = "";

			foreach ( string p in paths )
				_path = global::System.IO.Path.Combine(_path, p);

			_path = ModifyPath(_path);
		}

		/// <summary>
		/// Constructs a Path object by combining a series of paths.
		/// </summary>
		public Path(params Path[] paths)
		{
			_path = "";

			// Each element becomes a string through the implicit operator, so a null element
			// reaches Combine as null and it throws.
			foreach ( Path p in paths )
				_path = global::System.IO.Path.Combine(_path, p);

			_path = ModifyPath(_path);
		}

		/// <summary>
		/// Deserialization constructor.
		/// Do not call.
		/// </summary>
		[GenericConstructor]
		protected Path(GenericSerialReader reader)
		{
			// The text comes back with the forward slashes that WriteTo wrote; they are not turned
			// back into DirectorySeparatorChar.
			_path = ModifyPath(reader.Read<string>());
		}

		/// <summary>
		/// Deserialization constructor.
		/// Do not call.
		/// </summary>
		[ObjectTextConstructor]
		protected Path(ObjectTextSerializer s, IOTNode node)
		{
			_path = (string)s.Read(node, typeof(string));

			// The other WriteTo stores paths relative to the node's file, so a relative value is
			// resolved against that file's directory. For example, file "data/scene.ot" with
			// "tex/a.png" gives "data/tex/a.png".
			if ( !global::System.IO.Path.IsPathRooted(_path) )
				_path = global::System.IO.Path.Combine(node.FileRoot.FilePath.Directory, _path);

			_path = ModifyPath(_path);
		}

		/// <summary>
		/// Two paths are equal only when their stored text matches ordinally, so "a/b" and "a\b",
		/// or "A" and "a", are different paths.
		/// </summary>
		public override bool Equals(object obj)
		{
			Path otherPath = obj as Path;

			return
				otherPath != null	&&
				Equals(otherPath);
		}

		public bool Equals(Path path)
		{
			return path != null	&&
				_path == path._path;
		}

		/// <summary>
		/// Hashing the same text that Equals compares keeps equal paths in the same hash bucket.
		/// </summary>
		public override int GetHashCode()
		{
			return _path.GetHashCode();
		}

		/// <summary>
		/// A non-Path argument throws InvalidCastException. A null argument reaches CompareTo and
		/// throws ArgumentNullException.
		/// </summary>
		int IComparable.CompareTo(object obj)
		{
			return CompareTo((Path)obj);
		}

		public int CompareTo(Path path)
		{
			if ( path == null )
				throw new ArgumentNullException(nameof(path));

			// Ordinal order compares character codes, so "B" sorts before "a".
			return String.Compare(_path, path._path, StringComparison.Ordinal);
		}

		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
		{
			//write the path out with forward slashes for cross-platform compatibility
			string serializedPath = _path.Replace(DirectorySeparatorChar, '/');

			writer.Write(serializedPath);
		}

		/// <summary>
		/// For example, a node file "C:\d\scene.ot" and this path "C:\d\tex\a.png" give
		/// "tex/a.png", which the object-text constructor resolves back to the same path.
		/// </summary>
		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
		{
			//properly handle relative paths
			Path relPath = node.FileRoot.FilePath.GetRelativePathTo(this);

			//write the path out with forward slashes for cross-platform compatibility
			string serializedPath = relPath._path.Replace(DirectorySeparatorChar, '/');

			s.Write(node, serializedPath);
		}

		public override string ToString()
		{
			return _path;
		}

		public Path ChangeExtension(string extension)
		{
			// A null extension removes the extension: "a/b.txt" with ".png" gives "a/b.png", and
			// with null gives "a/b".
			return (Path)global::System.IO.Path.ChangeExtension(_path, extension);
		}

		/// <summary>
		/// Both paths are made absolute against the current directory. MakeRelativeUri treats a
		/// start without a trailing separator as a file and works from its directory, so
		/// "/x/y/f.ot" to "/x/z/a.png" gives "../z/a.png".
		/// </summary>
		public Path GetRelativePathTo(Path path)
		{
			// Uri needs an absolute path here, which is why GetFullPath is applied first.
			Uri uriStart = new Uri(global::System.IO.Path.GetFullPath(_path));
			Uri uriInput = new Uri(global::System.IO.Path.GetFullPath(path._path));
			string result = uriStart.MakeRelativeUri(uriInput).ToString();
			// Uri escapes characters such as spaces as %20; unescaping restores the literal names
			// before the slashes become native separators.
			result = Uri.UnescapeDataString(result);
			result = result.Replace('/', DirectorySeparatorChar);

			return new Path(result);
		}

		public bool IsSubPathOf(Path path)
		{
			if ( path == null )
				throw new ArgumentNullException(nameof(path));

			// The trailing separator makes both URIs directories, so "/a/bc" is not counted as
			// under "/a/b".
			var localUri = new Uri(global::System.IO.Path.GetFullPath(_path) + DirectorySeparatorChar);
			var externalUri = new Uri(global::System.IO.Path.GetFullPath(path._path) + DirectorySeparatorChar);

			// A path is not its own sub-path: "/a/b/c" under "/a/b" is true, while "/a/b" under
			// "/a/b" is false.
			return externalUri.IsBaseOf(localUri) && !externalUri.Equals(localUri);
		}

		public static char[] GetInvalidFileNameChars()
		{
			return global::System.IO.Path.GetInvalidFileNameChars();
		}

		public static char[] GetInvalidPathChars()
		{
			return global::System.IO.Path.GetInvalidPathChars();
		}

		public static Path GetRandomFileName()
		{
			return (Path)global::System.IO.Path.GetRandomFileName();
		}

		public static Path GetTempFileName()
		{
			return (Path)global::System.IO.Path.GetTempFileName();
		}

		/// <summary>
		/// The base version returns the text unchanged. Whatever an override returns is what
		/// Equals, hashing and serialization see.
		/// </summary>
		protected virtual string ModifyPath(string path)
		{
			return path;
		}

		/// <summary>
		/// path1 becomes a string through the implicit operator. A rooted path2 replaces it, as in
		/// the two-string constructor.
		/// </summary>
		public static Path operator /(Path path1, string path2)
		{
			return new Path(path1, path2);
		}

		public static bool operator ==(Path path1, Path path2)
		{
			// The static object.Equals returns true when both are null and false when only one is;
			// otherwise it calls the virtual Equals.
			return Equals(path1, path2);
		}

		public static bool operator !=(Path path1, Path path2)
		{
			return !Equals(path1, path2);
		}

		public static explicit operator Path(string path)
		{
			// Null maps to a null Path instead of the ArgumentNullException that the constructor
			// would throw.
			if ( path == null )
				return null;
			else
				return new Path(path);
		}

		public static implicit operator string(Path path)
		{
			// The cast to object avoids calling the overloaded == operator, which would recurse
			// back into Equals.
			if ( (object)path == null )
				return null;
			else
				return path._path;
		}

		public Path Directory
		{
			get
			{
				// GetDirectoryName returns "" for a bare name, which becomes ".": "a.txt" gives
				// "." and "dir/a.txt" gives "dir". For a root it returns null, and the cast then
				// yields a null Path.
				string dir = global::System.IO.Path.GetDirectoryName(_path);

				return (Path)(
					dir == "" ?
					"." :
					dir);
			}
		}

		public Path Filename
		{
			get { return (Path)global::System.IO.Path.GetFileName(_path); }
		}

		public string FilenameWithoutExtension
		{
			get { return global::System.IO.Path.GetFileNameWithoutExtension(_path); }
		}

		public AbsolutePath AbsolutePath
		{
			get { return (AbsolutePath)_path; }
		}

		public Path Root
		{
			get { return (Path)global::System.IO.Path.GetPathRoot(_path); }
		}

		public bool IsRooted
		{
			get { return global::System.IO.Path.IsPathRooted(_path); }
		}

		public string Extension
		{
			get { return global::System.IO.Path.GetExtension(_path); }
		}

		public bool HasExtension
		{
			get { return global::System.IO.Path.HasExtension(_path); }
		}

		public bool IsPathToFile
		{
			// This is false only when the text ends in a separator: "dir/" is false, while "dir"
			// and "dir/a" are both true.
			get { return global::System.IO.Path.GetFileName(_path) != ""; }
		}

		public static AbsolutePath ApplicationData { get; private set; }
		public static AbsolutePath CommonApplicationData { get; private set; }
		public static AbsolutePath CommonProgramFiles { get; private set; }
		public static AbsolutePath Cookies { get; private set; }
		public static AbsolutePath Desktop { get; private set; }
		public static AbsolutePath DesktopDirectory { get; private set; }
		public static AbsolutePath Favorites { get; private set; }
		public static AbsolutePath History { get; private set; }
		public static AbsolutePath InternetCache { get; private set; }
		public static AbsolutePath LocalApplicationData { get; private set; }
		public static AbsolutePath MyComputer { get; private set; }
		public static AbsolutePath MyDocuments { get; private set; }
		public static AbsolutePath MyMusic { get; private set; }
		public static AbsolutePath MyPictures { get; private set; }
		public static AbsolutePath Personal { get; private set; }
		public static AbsolutePath ProgramFiles { get; private set; }
		public static AbsolutePath Programs { get; private set; }
		public static AbsolutePath Recent { get; private set; }
		public static AbsolutePath SendTo { get; private set; }
		public static AbsolutePath StartMenu { get; private set; }
		public static AbsolutePath Startup { get; private set; }
		public static AbsolutePath System { get; private set; }
		public static AbsolutePath Templates { get; private set; }
		public static AbsolutePath Temporary { get; private set; }

		//special characters

		public static readonly char AltDirectorySeparatorChar;
		public static readonly char DirectorySeparatorChar;
		public static readonly char PathSeparatorChar;
		public static readonly char VolumeSeparatorChar;

		/// <summary>
		/// GetFolderPath returns "" for a folder the platform lacks. MyDocuments and Personal both
		/// read SpecialFolder.Personal.
		/// </summary>
		static Path()
		{
			ApplicationData = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
			CommonApplicationData = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			CommonProgramFiles = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
			Cookies = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.Cookies);
			Desktop = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			DesktopDirectory = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
			Favorites = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
			History = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.History);
			InternetCache = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.InternetCache);
			LocalApplicationData = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
			MyComputer = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.MyComputer);
			MyDocuments = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			MyMusic = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.MyMusic);
			MyPictures = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);
			Personal = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.Personal);
			ProgramFiles = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
			Programs = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.Programs);
			Recent = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.Recent);
			SendTo = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.SendTo);
			StartMenu = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.StartMenu);
			Startup = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.Startup);
			System = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.System);
			Templates = (AbsolutePath)Environment.GetFolderPath(Environment.SpecialFolder.Templates);
			Temporary = (AbsolutePath)global::System.IO.Path.GetTempPath();

			// WriteTo, GetRelativePathTo and IsSubPathOf use DirectorySeparatorChar, which is
			// copied here from System.IO.
			AltDirectorySeparatorChar = global::System.IO.Path.AltDirectorySeparatorChar;
			DirectorySeparatorChar = global::System.IO.Path.DirectorySeparatorChar;
			PathSeparatorChar = global::System.IO.Path.PathSeparator;
			VolumeSeparatorChar = global::System.IO.Path.VolumeSeparatorChar;
		}
	}
}
