/*
 * Flag bits follow BuildPointDirection's order, so direction d maps to 1 << d.
 */
using System;

namespace ZennoVik.Ships.Generators.Stages.Structural
{
    [Flags]
    enum AllowedBuildPointDirections
    {
        Center = 1,
        Left = 2,
        Right = 4,
        Up = 8,
        Down = 16,
        /// <summary>
        /// Combines all five flags: 1|2|4|8|16 = 31.
        /// </summary>
        All = Center | Left | Right | Up | Down
    }
}
