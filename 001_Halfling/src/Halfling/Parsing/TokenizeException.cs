using System;

namespace Halfling.Parsing
{
    /// <summary>
    /// Represents an Exception that occurs when tokenizing
    /// </summary>
    public partial class TokenizeException : ParseException
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="TokenizeException"/> class with the specified input and position.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <param name="pos">The position.</param>
        public TokenizeException(char input, LineCharPosition pos)
            : base(string.Format("An unexpected character ({0}) was found at position {1} while parsing the stream.", input, pos))
        {
            Input = input;
            Position = pos;
        }
    }
}
