/*
 * Per-character input filters: each takes a typed character and returns it unchanged to accept it
 * or '\0' to reject it. They check single characters only, so SignedDecimal accepts "--1..2"
 * character by character. The path filters use character sets built once in the static constructor
 * from the Path class.
 */
using System.Linq;

namespace Halfling.Input
{
	public static partial class CharFilters
	{
		public static char All(char typedChar)
		{
			return typedChar;
		}

		public static char NonNewline(char typedChar)
		{
			if (typedChar == '\n')
				return '\0';

			return typedChar;
		}

		public static char Identifier(char typedChar)
		{
			if (!char.IsLetterOrDigit(typedChar) && typedChar != '_')
				return '\0';

			return typedChar;
		}

		public static char NonWhiteSpace(char typedChar)
		{
			if (char.IsWhiteSpace(typedChar))
				return '\0';

			return typedChar;
		}

		public static char Alphabetical(char typedChar)
		{
			if (!char.IsLetter(typedChar))
				return '\0';

			return typedChar;
		}

		public static char Numeric(char typedChar)
		{
			// char.IsNumber also accepts non-digit numerals such as '½' or superscripts, unlike
			// IsDigit used by the integer and decimal filters.
			if (!char.IsNumber(typedChar))
				return '\0';

			return typedChar;
		}

		public static char AlphaNumeric(char typedChar)
		{
			if (!char.IsLetterOrDigit(typedChar))
				return '\0';

			return typedChar;
		}

		public static char SignedDecimal(char typedChar)
		{
			if (char.IsDigit(typedChar) == false &&
			    typedChar != '-' &&
			    typedChar != '.')
				return '\0';

			return typedChar;
		}
		
		public static char UnsignedDecimal(char typedChar)
		{
			if (char.IsDigit(typedChar) == false &&
			    typedChar != '.')
				return '\0';

			return typedChar;
		}
		
		public static char SignedInteger(char typedChar)
		{
			if (char.IsDigit(typedChar) == false &&
			    typedChar != '-')
				return '\0';

			return typedChar;
		}

		public static char UnsignedInteger(char typedChar)
		{
			if (!char.IsDigit(typedChar))
				return '\0';

			return typedChar;
		}

		static CharFilters()
		{
			INVALID_FILE_CHARS = IO.Path.GetInvalidFileNameChars();
			// Wildcards are added because the platform's invalid path characters do not include
			// them.
			INVALID_PATH_CHARS = IO.Path.GetInvalidPathChars().Concat(new[] { '*', '?' });
		}

		public static char FileName(char typedChar)
		{
			// Contains here is the LINQ extension, a linear scan over the set.
			if (INVALID_FILE_CHARS.Contains(typedChar))
				return '\0';

			return typedChar;
		}

		public static char FilePath(char typedChar)
		{
			if (INVALID_PATH_CHARS.Contains(typedChar))
				return '\0';

			return typedChar;
		}
	}
}
