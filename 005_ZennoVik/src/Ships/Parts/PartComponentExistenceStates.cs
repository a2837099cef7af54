using System;

namespace Zennovik.Ships.Parts
{
    [Flags]
    enum PartComponentExistenceStates
    {
        Normal = 1,
        Construction = 2
    }
}
