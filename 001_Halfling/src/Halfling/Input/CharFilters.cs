using System.IO;
using System.Linq;

namespace Halfling.Input
{
   /// <summary>
   /// This static class defines static references to certain standard char-filtering functions that
   /// are useful when creating text boxes, where you want to limit the kind of character that users
   /// can enter.  It is also the default char filter.  These are all of the type:
   /// 
   ///    char(char);
   ///    
   /// You should only access these through the reference CharFilters.All, etc.  Each function takes a typed
   /// character from the character queue of the keyboard and returns the given character back if the filter doesn't
   /// block it, or it returns \0 if the filter does block it.  You can multicast these with the + or += operators
   /// in c# or just call them like functions.
   /// </summary>
   public static class CharFilters
   {
      /// <summary>
      /// Filter that lets every typed char go through, and is the default filter for keyboards.
      /// </summary>
      /// <param name="typedChar">See task description.</param>
      /// <returns>See task description.</returns>
      public static char All(char typedChar)
      {
         return typedChar;
      }

      /// <summary>
      /// Filter that blocks the newline character.
      /// </summary>
      /// <param name="typedChar">See task description.</param>
      /// <returns>See task description.</returns>
      public static char NonNewline(char typedChar)
      {
         return typedChar == '\n' ? '\0' : typedChar;
      }

      /// <summary>
      /// Filter that only allows letters, digits, and the underscore would get through.  This one is useful when creating
      /// identifier text boxes.
      /// </summary>
      /// <param name="typedChar">See task description.</param>
      /// <returns>See task description.</returns>
      public static char Identifier(char typedChar)
      {
         return char.IsLetterOrDigit(typedChar) || typedChar == '_' ? typedChar : '\0';
      }

      /// <summary>
      /// Filter that only allows non-whitespace characters to go through.  Useful when you need a single word or something
      /// like that.
      /// </summary>
      /// <param name="typedChar">See task description.</param>
      /// <returns>See task description.</returns>
      public static char NonWhiteSpace(char typedChar)
      {
         return char.IsWhiteSpace(typedChar) ? '\0' : typedChar;
      }

      /// <summary>
      /// Filters out all characters except for letters.
      /// </summary>
      /// <param name="typedChar">See task description.</param>
      /// <returns>See task description.</returns>
      public static char Alphabetical(char typedChar)
      {
         return char.IsLetter(typedChar) ? typedChar : '\0';
      }

      /// <summary>
      /// Filters out all characters except for digits (digits are moreso than what you may think, take a look).
      /// </summary>
      /// <param name="typedChar">See task description.</param>
      /// <returns>See task description.</returns>
      public static char Numeric(char typedChar)
      {
         return char.IsNumber(typedChar) ? typedChar : '\0';
      }

      /// <summary>
      /// Filters out all characters except for letters and digits.
      /// </summary>
      /// <param name="typedChar">See task description.</param>
      /// <returns>See task description.</returns>
      public static char AlphaNumeric(char typedChar)
      {
         return char.IsLetterOrDigit(typedChar) ? typedChar : '\0';
      }

      /// <summary>
      /// Filters out all characters except for digits, periods, and hyphens, which is useful when creating text boxes
      /// that display floating point signed values.
      /// </summary>
      /// <param name="typedChar">See task description.</param>
      /// <returns>See task description.</returns>
      public static char SignedDecimal(char typedChar)
      {
         return char.IsDigit(typedChar) || typedChar == '-' || typedChar == '.' ? typedChar : '\0';
      }

      /// <summary>
      /// Filters out all characters except for digits and periods, which is useful when creating text boxes
      /// that display unsigned floating point values.
      /// </summary>
      /// <param name="typedChar">See task description.</param>
      /// <returns>See task description.</returns>
      public static char UnsignedDecimal(char typedChar)
      {
         return char.IsDigit(typedChar) || typedChar == '.' ? typedChar : '\0';
      }

      /// <summary>
      /// Filters out all characters except for digits and hyphens, which is useful when creating text boxes that display
      /// signed integers.
      /// </summary>
      /// <param name="typedChar">See task description.</param>
      /// <returns>See task description.</returns>
      public static char SignedInteger(char typedChar)
      {
         return char.IsDigit(typedChar) || typedChar == '-' ? typedChar : '\0';
      }

      /// <summary>
      /// Filters out all characters except for digits, which is useful when creating text boxes that display unsigned integers.
      /// </summary>
      /// <param name="typedChar">See task description.</param>
      /// <returns>See task description.</returns>
      public static char UnsignedInteger(char typedChar)
      {
         return char.IsDigit(typedChar) ? typedChar : '\0';
      }

      /// <summary>
      /// Filters out invalid file name characters, which is useful for something like a file browser text box.
      /// </summary>
      /// <param name="typedChar">See task description.</param>
      /// <returns>See task description.</returns>
      public static char FileName(char typedChar)
      {
         return INVALID_FILE_CHARS.Contains(typedChar) ? '\0' : typedChar;
      }

      /// <summary>
      /// Filters out invalid file path characters, which is useful for something like a file browser text box.
      /// </summary>
      /// <param name="typedChar">See task description.</param>
      /// <returns>See task description.</returns>
      public static char FilePath(char typedChar)
      {
         return INVALID_PATH_CHARS.Contains(typedChar) ? '\0' : typedChar;
      }

      // Cache of bad file characters.
      private static readonly System.Collections.Generic.IEnumerable<char> INVALID_FILE_CHARS = Path.GetInvalidFileNameChars();

      // Cache of bad path characters.
      private static readonly System.Collections.Generic.IEnumerable<char> INVALID_PATH_CHARS = Path.GetInvalidPathChars()
         .Concat(new[] { '*', '?' });
   }
}
