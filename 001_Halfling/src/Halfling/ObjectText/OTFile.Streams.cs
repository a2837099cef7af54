using System;
using System.IO;
using System.Text;

namespace Halfling.ObjectText
{
	public partial class OTFile
	{
		#region Streams

		/// <summary>Reads and parses a file's text from a stream (as a saved game that is not on disk as text).</summary>
		public OTFile(Stream stream)
			: this()
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));

			string text;
			using (var reader = new StreamReader(stream, Encoding.UTF8, true, 4096, leaveOpen: true))
				text = reader.ReadToEnd();
			OTParser.ParseFile(this, text);
		}

		/// <summary>Writes the text of the whole file.</summary>
		public void WriteTo(TextWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException(nameof(writer));
			writer.Write(GetText());
		}

		/// <summary>Writes the text of the whole file to a stream, as UTF-8.</summary>
		public void WriteTo(Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException(nameof(stream));
			using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 4096, leaveOpen: true))
				WriteTo(writer);
		}

		#endregion
	}
}
