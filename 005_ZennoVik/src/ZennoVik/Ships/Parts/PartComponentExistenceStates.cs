/*
 * Bit flags for a part component's existence; values can combine, so 3 means both.
 */
using System;

namespace ZennoVik.Ships.Parts
{
    [Flags]
    enum PartComponentExistenceStates
    {
        Normal = 0x1,
        Construction = 0x2,
    }
}
