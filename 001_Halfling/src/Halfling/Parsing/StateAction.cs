using System;

namespace Halfling.Parsing
{
    public enum StateAction
    {
        /// <summary>
        /// Add the Character to the Token Buffer, Do not move the
        /// cursor
        /// </summary>
        Add = 0,
        /// <summary>
        /// Skip the Character entirely, Do not add it to the
        /// Token Buffer, Move the cursor forward by one
        /// </summary>
        Skip,
        /// <summary>
        /// Do not add the character to the buffer, but dont
        /// move the cursor. This is useful for if you hit a
        /// state that would signify the TokenBuffer being finished,
        /// and that state should be added to the next Token.
        /// </summary>
        Back
    }
}
