/*
 * Converts strings between raw text and a quoted, escaped form. FormatString adds quotes and
 * backslash escapes when the text holds whitespace, quotes, backslashes or certain control
 * characters, or when forced. DeformatString accepts that quoted form, a verbatim @"..." form, or
 * bare text, so deformatting a FormatString result with quotes included gives back the input. Two
 * small extension helpers cover XML escaping and string.Format.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Halfling
{
	public static class StringTools
	{
		public static string DeformatString(string s)
		{
			if(s == null)
			{
				throw new ArgumentNullException("s");
			}

			// Outer whitespace is dropped in every branch, so an unquoted " ab " comes back as
			// "ab".
			string trimmed = s.Trim();

			// Verbatim form: @"a""b" loses its two-character prefix and final quote, then doubled
			// quotes collapse, giving a"b. Backslashes stay literal here.
			if(trimmed.StartsWith("@\"") && trimmed.EndsWith("\""))
			{
				trimmed = trimmed.Substring(2, trimmed.Length - 3);
				trimmed = trimmed.Replace("\"\"", "\"");
				return trimmed;
			}
			else if(trimmed.StartsWith("\"") && trimmed.EndsWith("\""))
			{ //It is quoted, parse with state machine.
				StringReader reader = new StringReader(trimmed);
				StringBuilder builder = new StringBuilder(trimmed.Length);

				// Several quoted runs separated by whitespace are joined, so "ab" "cd" yields
				// abcd.
				bool inQuote = false;
				while(reader.Peek() != -1)
				{
					char nextC = (char) reader.Read();
					if(inQuote)
					{
						if(nextC == '"')
						{
							inQuote = false;
						}
						else if(nextC == '\\')
						{
							// The escape letter is lowercased, so \N is read like \n and \T like
							// \t.
							nextC = char.ToLower((char) reader.Read());
							if(nextC == '"')
							{
								builder.Append('"');
							}
							else if(nextC == '\\')
							{
								builder.Append('\\');
							}
							else if(nextC == 'a')
							{
								builder.Append('\a');
							}
							else if(nextC == 'b')
							{
								builder.Append('\b');
							}
							else if(nextC == 'f')
							{
								builder.Append('\f');
							}
							else if(nextC == 'n')
							{
								builder.Append('\n');
							}
							else if(nextC == 'r')
							{
								builder.Append('\r');
							}
							else if(nextC == 't')
							{
								builder.Append('\t');
							}
							else if(nextC == 'v')
							{
								builder.Append('\v');
							}
							else if(nextC == '0')
							{
								builder.Append('\0');
							}
							else
							{
								throw new ArgumentException("Escape sequence \"\\" + nextC + "\" not recognized in string \"" + s + "\".");
							}
						}
						else
						{
							// Only line feeds are rejected here, and every other raw character is
							// copied.
							if(nextC == '\n')
							{
								throw new ArgumentException("Carriage return characters are not permitted inside of quoted regions in string \"" + s + "\".");
							}

							builder.Append(nextC);
						}
					}
					else //Outside, we only want to see whitespace so we can determine when we are going INTO the quotes.
					{
						if(nextC == '"')
						{
							inQuote = true;
						}
						else if(!char.IsWhiteSpace(nextC))
						{
							throw new ArgumentException("Only whitespace characters are allowed outside of quoted regions in string \"" + s + "\".");
						}
					}
				}

				return builder.ToString();
			}
			else
			{
				return trimmed;
			}
		}

		public static string FormatString(string s, bool forceFormat = false, bool includeQuotes = true)
		{
			if(s == null)
			{
				throw new ArgumentNullException("s");
			}

			// Without forceFormat, text with none of the ShouldFormat characters is returned
			// unchanged. An empty string therefore stays unquoted, and a string whose only special
			// character is \0 also passes through as it is.
			if(forceFormat || ShouldFormat(s))
			{
				StringBuilder builder = new StringBuilder(s.Length);
				// With includeQuotes false only the escaped body is produced: a tab in "a b"
				// becomes \t, with no surrounding quotes.
				if(includeQuotes)
				{
					builder.Append("\"");
				}
				foreach(char c in s)
				{
					if(c == '"')
					{
						builder.Append("\\\"");
					}
					else if(c == '\\')
					{
						builder.Append("\\\\");
					}
					else if(c == '\a')
					{
						builder.Append("\\a");
					}
					else if(c == '\b')
					{
						builder.Append("\\b");
					}
					else if(c == '\f')
					{
						builder.Append("\\f");
					}
					else if(c == '\n')
					{
						builder.Append("\\n");
					}
					else if(c == '\r')
					{
						builder.Append("\\r");
					}
					else if(c == '\t')
					{
						builder.Append("\\t");
					}
					else if(c == '\v')
					{
						builder.Append("\\v");
					}
					else if(c == '\0')
					{
						builder.Append("\\0");
					}
					else
					{
						builder.Append(c);
					}
				}
				if(includeQuotes)
				{
					builder.Append("\"");
				}
				return builder.ToString();
			}
			return s;
		}

		/// <summary>
		/// char.IsWhiteSpace already covers tab, line feed, vertical tab, form feed and carriage
		/// return. The extra tests add \a, \b, the quote and the backslash.
		/// </summary>
		private static bool ShouldFormat(IEnumerable<char> s)
		{
			foreach(char c in s)
			{
				if(char.IsWhiteSpace(c) || c == '\a' || c == '\b' || c == '\t' || c == '\n' || c == '\v' || c == '\f' || c == '\r' || c == '"' || c == '\\')
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Escapes the characters that the XML text markup reads as markup (&amp; &lt; &gt; " '), so that a name
		/// typed by a player shows as written inside formatted text.
		/// </summary>
		public static string EscapeForXml(this string s)
		{
			// Null passes through. Each character is replaced on its own, so text that already
			// holds &amp; becomes &amp;amp;.
			if(s == null)
				return null;
			StringBuilder sb = new StringBuilder(s.Length);
			foreach(char c in s)
			{
				switch(c)
				{
					case '&': sb.Append("&amp;"); break;
					case '<': sb.Append("&lt;"); break;
					case '>': sb.Append("&gt;"); break;
					case '"': sb.Append("&quot;"); break;
					case '\'': sb.Append("&apos;"); break;
					default: sb.Append(c); break;
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// string.Format with this string as the format.
		/// </summary>
		public static string Fmt(this string format, params object[] args)
		{
			// A malformed placeholder in format surfaces as string.Format's FormatException.
			return string.Format(format, args);
		}
	}
}
