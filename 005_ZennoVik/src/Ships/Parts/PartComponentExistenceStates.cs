/*
 * Flag bits with no zero member; both states combined give the value 3.
 */
using System;

namespace ZennoVik.Ships.Parts
{
    [Flags]
    enum PartComponentExistenceStates
    {
        Normal = 1,
        Construction = 2
    }
}
