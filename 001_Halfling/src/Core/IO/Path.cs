/*
 * Wraps a file-system path string in an immutable value that supports joining, splitting into
 * parts, relative-path computation and equality. Equality, hashing and ordering use a comparer
 * chosen once by probing whether the temp directory's file system is case sensitive. Every
 * constructor except the ObjectText one passes its result through the virtual ModifyPath hook, so
 * subclasses can normalise the stored string. The two serialization routes write '/' separators;
 * the ObjectText route also stores paths relative to the file being written, and its reading
 * constructor resolves them against that file's directory.
 */
using System;
using System.CodeDom;
using System.IO;
using Halfling.ObjectText;
using Halfling.Serialization;
using Halfling.Serialization.Base;
using Halfling.Serialization.Generic;
using Halfling.Serialization.ObjectText;

namespace Halfling.IO
{
	public partial class Path : IGenericSerializable, IBaseSerializable<ObjectTextSerializer, IOTNode>
	{
		static Path()
		{
			AltDirectorySeparatorChar = System.IO.Path.AltDirectorySeparatorChar;
			DirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar;
			PathSeparatorChar = System.IO.Path.PathSeparator;
			VolumeSeparatorChar = System.IO.Path.VolumeSeparatorChar;
			// Reading IsCaseSensitive here runs the temp-file probe during type initialisation, so
			// the first use of Path touches the disk.
			s_stringComparer = IsCaseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase;
		}

		public Path()
			: this(".")
		{
		}

		public Path(string path)
		{
			if (path == null) throw (new ArgumentNullException("path"));
			_path = ModifyPath(path);
		}

		public Path(string directory, string filename)
			: this(System.IO.Path.Combine(directory, filename))
		{
		}

		public Path(params string[] paths)
		{
			_path = "";
			// Combine with an empty first argument returns the next part unchanged, so the loop
			// starts cleanly; a rooted later part discards everything before it.
			foreach (string part in paths)
				_path = System.IO.Path.Combine(_path, part);
			_path = ModifyPath(_path);
		}

		public Path(params Path[] paths)
		{
			_path = "";
			// Each Path converts to its stored string through the implicit operator.
			foreach (Path part in paths)
				_path = System.IO.Path.Combine(_path, part);
			_path = ModifyPath(_path);
		}

		[GenericConstructor]
		protected Path(GenericSerialReader reader)
		{
			_path = ModifyPath(reader.Read<string>());
		}

		[ObjectTextConstructor]
		protected Path(ObjectTextSerializer s, IOTNode node)
		{
			_path = (string)s.Read(node, typeof(string), ReadFlags.None, null);
			// Relative values are taken as relative to the directory of the file being read, e.g.
			// "tex/a.png" read from "data/scene.ot" becomes "data/tex/a.png"; a leading "./" or
			// ".\" opts out and keeps the value as written.
			if (!System.IO.Path.IsPathRooted(_path) && !_path.StartsWith("./") && !_path.StartsWith(".\\"))
				_path = System.IO.Path.Combine(node.FileRoot.FilePath.Directory, _path);
			_path = ModifyPath(_path);
		}


		public static bool IsCaseSensitive
		{
			get
			{
				if (!p_isCaseSensitive.HasValue)
				{
					string tmpDir = System.IO.Path.GetTempPath();
					// The name is all lower case plus a trailing "a", so the upper-cased probe
					// differs from it in every letter.
					string testPath = tmpDir + Guid.NewGuid().ToString().ToLower() + "a";
					File.CreateText(testPath).Close();
					// If the upper-cased name is not found, names differing only by case are
					// distinct files; the result is cached so the probe runs at most once per
					// process.
					p_isCaseSensitive = !File.Exists(testPath.ToUpper());
					File.Delete(testPath);
				}

				return p_isCaseSensitive.Value;
			}
		}

		public Path Directory
		{
			get
			{
				string result = System.IO.Path.GetDirectoryName(_path);
				// GetDirectoryName returns "" for a bare name such as "file.txt", which is mapped
				// to "." so the result is still a usable path.
				if (result == "") return (Path)".";
				return (Path)result;
			}
		}

		public Path Filename
		{
			get { return (Path)System.IO.Path.GetFileName(_path); }
		}

		public string FilenameWithoutExtension
		{
			get { return System.IO.Path.GetFileNameWithoutExtension(_path); }
		}

		public AbsolutePath AbsolutePath
		{
			get { return (AbsolutePath)_path; }
		}
		
		public Path Root
		{
			get { return (Path)System.IO.Path.GetPathRoot(_path); }
		}

		public bool IsRooted
		{
			get { return System.IO.Path.IsPathRooted(_path); }
		}

		public bool IsExplicitCurrentDirectory
		{
			get { return _path.StartsWith("./") || _path.StartsWith(".\\"); }
		}

		public string Extension
		{
			get { return System.IO.Path.GetExtension(_path); }
		}

		public bool HasExtension
		{
			get { return System.IO.Path.HasExtension(_path); }
		}

		public bool IsPathToFile
		{
			get { return (System.IO.Path.GetFileName(_path) != ""); }
		}

		public override bool Equals(object obj)
		{
			Path other = obj as Path;
			// Uses the typed Equals, so any non-Path object or null is unequal.
			return !ReferenceEquals(other, null) && Equals(other);
		}

		public bool Equals(Path path)
		{
			// Compares the stored strings only, so "a/b" and "a\b", or "x" and "./x", are unequal.
			return !ReferenceEquals(path, null) && s_stringComparer.Equals(_path, path._path);
		}

		public override int GetHashCode()
		{
			return s_stringComparer.GetHashCode(_path);
		}

		public int CompareTo(Path path)
		{
			if (path == null) throw (new ArgumentNullException("path"));
			return s_stringComparer.Compare(_path, path._path);
		}

		public override string ToString()
		{
			return _path;
		}

		public Path ChangeExtension(string extension)
		{
			return (Path)System.IO.Path.ChangeExtension(_path, extension);
		}

		/// <summary> Gets a relative path going from this to the given path.
		/// </summary>
		/// <param name="path"> The path to get relative from this path. </param>
		/// <returns> A relative path from this path to the given path, meaning a result
		/// of "." indicates no movement is required to reach the given path, and ".."
		/// indicates "go up one directory and you'll be there".
		/// </returns>
		public Path GetRelativePathTo(Path path)
		{
			// The Uri round trip yields a relative reference with '/' separators and
			// percent-escaped characters. A path without a trailing separator is treated as a
			// file, so from "C:\a\b\f.txt" to "C:\a\c.txt" gives "../c.txt".
			Uri pathUri = new Uri(System.IO.Path.GetFullPath(_path));
			Uri pathUri2 = new Uri(System.IO.Path.GetFullPath(path._path));
			string relUri = pathUri.MakeRelativeUri(pathUri2).ToString();
			// Undoes escaping such as "%20" for spaces before converting separators.
			relUri = Uri.UnescapeDataString(relUri);
			relUri = relUri.Replace('/', DirectorySeparatorChar);
			return new Path(relUri);
		}

		public bool IsSubPathOf(Path path)
		{
			if (path == null) throw (new ArgumentNullException("path"));
			// The trailing separator keeps "C:\ab" from counting as inside "C:\a"; the Equals
			// check excludes the path itself.
			Uri uri = new Uri(System.IO.Path.GetFullPath(_path) + System.IO.Path.DirectorySeparatorChar);
			Uri uri2 = new Uri(System.IO.Path.GetFullPath(path._path) + System.IO.Path.DirectorySeparatorChar);
			return uri2.IsBaseOf(uri) && !uri2.Equals(uri);
		}

		public bool IsNewFileValid(string filename)
		{
			if (filename == null) throw (new ArgumentNullException("filename"));
			if (!IsValidFileName(filename)) return false;
			string filepath = System.IO.Path.Combine(_path, filename);
			// Rejects the name if a file or a directory with that name already exists here.
			return !File.Exists(filepath) && !System.IO.Directory.Exists(filepath);
		}

		public static char[] GetInvalidFileNameChars()
		{
			return System.IO.Path.GetInvalidFileNameChars();
		}

		public static char[] GetInvalidPathChars()
		{
			return System.IO.Path.GetInvalidPathChars();
		}

		public static bool IsValidFileName(string filename)
		{
			if (filename == null) throw (new ArgumentNullException("filename"));
			return ((filename.Length > 0) && (filename.IndexOfAny(GetInvalidFileNameChars()) < 0));
		}

		public static Path GetRandomFileName()
		{
			return (Path)System.IO.Path.GetRandomFileName();
		}

		public static Path GetTempFileName()
		{
			return (Path)System.IO.Path.GetTempFileName();
		}

		protected virtual string ModifyPath(string path)
		{
			return path;
		}

		void IGenericSerializable.WriteTo(GenericSerialWriter writer, ProgressTracker progressTracker)
		{
			string path = _path.Replace(DirectorySeparatorChar, '/');
			writer.Write(path);
		}

		void IBaseSerializable<ObjectTextSerializer, IOTNode>.WriteTo(ObjectTextSerializer s, IOTNode node, ProgressTracker progressTracker)
		{
			// Relative to the file being written, which pairs with the reading constructor
			// resolving against that file's directory; with no file path the absolute form is
			// written instead.
			Path relPath = node.FileRoot.FilePath?.GetRelativePathTo(this) ?? new AbsolutePath(new Path[] { this });
			string path = relPath._path.Replace(DirectorySeparatorChar, '/');
			s.Write(node, path, WriteFlags.None, null);
		}

		#region Operators

		public static Path operator /(Path path1, string path2)
		{
			return new Path(path1, path2);
		}

		public static bool operator ==(Path path1, Path path2)
		{
			// The static object.Equals handles null on either side before calling the overridden
			// Equals.
			return Equals(path1, path2);
		}

		public static bool operator !=(Path path1, Path path2)
		{
			return !Equals(path1, path2);
		}

		public static explicit operator Path(string path)
		{
			// Null maps to null rather than throwing as the constructor would.
			if (path == null) return null;
			return new Path(path);
		}

		public static implicit operator string(Path path)
		{
			if (path == null) return null;

			return path._path;
		}

		#endregion
	}
}
