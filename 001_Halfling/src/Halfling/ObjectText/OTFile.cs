using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Halfling.IO;

namespace Halfling.ObjectText
{
	/// <summary>
	/// An ObjectText file: the root group of a document. Files that its paths name ("&lt;file&gt;/path") are loaded once
	/// per original root and kept, so edits to them can be saved.
	/// </summary>
	public partial class OTFile : OTGroupNode
	{
		private readonly Dictionary<string, OTFile> _loadedFiles;
		private bool _dirty;

		/// <summary>Makes a new, empty file that is not on disk yet.</summary>
		public OTFile()
			: base(null)
		{
			_loadedFiles = new Dictionary<string, OTFile>(StringComparer.Ordinal);
		}

		/// <summary>Loads and parses the file.</summary>
		public OTFile(string filePath)
			: this(filePath, null)
		{ }

		private OTFile(string filePath, OTFile loader)
			: base(null)
		{
			if (filePath == null)
				throw new ArgumentNullException(nameof(filePath));
			_filePath = System.IO.Path.GetFullPath(filePath);
			Loader = loader?.OriginalRoot;
			_loadedFiles = Loader == null ? new Dictionary<string, OTFile>(StringComparer.Ordinal) : null;
			if (Loader == null)
				_loadedFiles[_filePath] = this;

			string text;
			try
			{
				text = File.ReadAllText(_filePath);
			}
			catch (IOException e)
			{
				throw new OTException($"Could not read ObjectText file \"{_filePath}\".", e);
			}
			OTParser.ParseFile(this, text);
		}

		/// <summary>Makes a file from text; it is written to the path on save.</summary>
		public static OTFile FromText(string text, string filePath = null)
		{
			var file = new OTFile();
			if (filePath != null)
				file._filePath = System.IO.Path.GetFullPath(filePath);
			OTParser.ParseFile(file, text);
			return file;
		}

		public override OTNodeType NodeType => OTNodeType.File;

		private string _filePath;

		/// <summary>The full path of the file on disk (null for a file not on disk).</summary>
		public AbsolutePath FilePath
		{
			get { return _filePath == null ? null : (AbsolutePath)_filePath; }
			set { _filePath = value == null ? null : System.IO.Path.GetFullPath(value); }
		}

		/// <summary>The full path of the file as text (null for a file not on disk).</summary>
		internal string FilePathText => _filePath;

		/// <summary>The file that loaded this one, directly or through others (null if this one was opened itself).</summary>
		internal OTFile Loader { get; }

		public override OTFile FileRoot => this;

		/// <summary>True if the file was changed since it was loaded or saved.</summary>
		public bool IsDirty => _dirty;

		internal void MarkDirty()
		{
			_dirty = true;
		}

		/// <summary>
		/// Gets a file named in a path: "./x" is from the working directory, others are from this file's directory.
		/// </summary>
		internal OTFile GetFile(string path)
		{
			string full = FindFilePath(path);
			OTFile root = OriginalRoot;
			if (root._loadedFiles.TryGetValue(full, out OTFile file))
				return file;
			if (!File.Exists(full))
				return null;
			file = new OTFile(full, this);
			root._loadedFiles[full] = file;
			return file;
		}

		private string FindFilePath(string path)
		{
			path = path.Trim().Replace('\\', '/');
			if (System.IO.Path.IsPathRooted(path))
				return System.IO.Path.GetFullPath(path);
			string fromCwd = System.IO.Path.GetFullPath(path);
			if (path.StartsWith("./") || _filePath == null)
				return fromCwd;
			string fromFile = System.IO.Path.GetFullPath(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(_filePath), path));
			return File.Exists(fromFile) || !File.Exists(fromCwd) ? fromFile : fromCwd;
		}

		/// <summary>The files loaded through this one (it included), when it is an original root.</summary>
		public IEnumerable<OTFile> LoadedFiles => (OriginalRoot._loadedFiles ?? new Dictionary<string, OTFile>()).Values;

		#region Text

		internal override void WriteDefinition(StringBuilder sb)
		{
			WriteValue(sb);
		}

		internal override void WriteValue(StringBuilder sb)
		{
			WriteChildren(sb);
		}

		/// <summary>The text of the whole file.</summary>
		public string GetText()
		{
			var sb = new StringBuilder();
			WriteValue(sb);
			return sb.ToString();
		}

		/// <summary>Writes the file to its path.</summary>
		public void Save()
		{
			if (_filePath == null)
				throw new InvalidOperationException("The file has no path to save to.");
			Save(_filePath);
		}

		/// <summary>Writes the file to the path.</summary>
		public void Save(string filePath)
		{
			File.WriteAllText(filePath, GetText(), new UTF8Encoding(false));
			if (System.IO.Path.GetFullPath(filePath) == _filePath)
				_dirty = false;
		}

		/// <summary>Writes the file to the path, which becomes its path.</summary>
		public void SaveAs(string filePath)
		{
			if (filePath == null)
				throw new ArgumentNullException(nameof(filePath));
			_filePath = System.IO.Path.GetFullPath(filePath);
			Save(_filePath);
		}

		/// <summary>Saves every changed file loaded through this one.</summary>
		public void SaveAll()
		{
			foreach (OTFile file in new List<OTFile>(LoadedFiles))
			{
				if (file.IsDirty && file._filePath != null)
					file.Save();
			}
			if (IsDirty && _filePath != null)
				Save();
		}

		internal override void FormatHumanReadable(string indent)
		{
			base.FormatHumanReadable("");
			NameSeparator = "";
			InheritText = "";
			if (Local.Count > 0)
				Local[0].Leading = "";
			Closing = Local.Count > 0 ? "\n" : "";
		}

		#endregion
	}
}
