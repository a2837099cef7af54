/*
 * Supplies ready-made character filters. Each one takes a typed character and returns it unchanged
 * when accepted, or '\0' when rejected, so callers can treat '\0' as a dropped character. The file
 * and path filters read character sets that the static constructor builds once, before any member
 * of the class is first used.
 */
using System;
using System.Linq;
using Halfling.IO;

namespace Halfling.Input
{
	/// <summary>
	/// Holds a collection of predefined CharFilters.
	/// </summary>
	public static partial class CharFilters
	{
		public static char All(char typedChar)		{ return typedChar; }
		public static char NonNewline(char typedChar)		{ return typedChar != '\n' ? typedChar : '\0'; }
		public static char Identifier(char typedChar)		{ return (Char.IsLetterOrDigit(typedChar) || typedChar == '_') ? typedChar : '\0'; }
		public static char NonWhiteSpace(char typedChar)	{ return !Char.IsWhiteSpace(typedChar) ? typedChar : '\0'; }
		public static char Alphabetical(char typedChar)		{ return Char.IsLetter(typedChar) ? typedChar : '\0'; }
		public static char Numeric(char typedChar)			{ return Char.IsNumber(typedChar) ? typedChar : '\0'; }
		public static char AlphaNumeric(char typedChar)		{ return Char.IsLetterOrDigit(typedChar) ? typedChar : '\0'; }
		/// <summary>
		/// Only single characters are checked, so '-' and '.' pass anywhere and any number of
		/// times. "1-.2." gets through character by character.
		/// </summary>
		public static char SignedDecimal(char typedChar)	{ return (Char.IsDigit(typedChar) || typedChar == '-' || typedChar == '.') ? typedChar : '\0'; }
		public static char UnsignedDecimal(char typedChar)	{ return (Char.IsDigit(typedChar) || typedChar == '.') ? typedChar : '\0'; }
		public static char SignedInteger(char typedChar)	{ return (Char.IsDigit(typedChar) || typedChar == '-') ? typedChar : '\0'; }
		public static char UnsignedInteger(char typedChar)	{ return Char.IsDigit(typedChar) ? typedChar : '\0'; }
		public static char FileName(char typedChar)			{ return INVALID_FILE_CHARS.Contains(typedChar) ? '\0' : typedChar; }
		public static char FilePath(char typedChar)			{ return INVALID_PATH_CHARS.Contains(typedChar) ? '\0' : typedChar; }

		static CharFilters()
		{
			INVALID_FILE_CHARS = Path.GetInvalidFileNameChars();
			// Adds '*' and '?' to the path set. Concat is lazy, so each FilePath call enumerates
			// both sources again.
			INVALID_PATH_CHARS = Path.GetInvalidPathChars().Concat(new[] { '*', '?' });
		}
	}
}
