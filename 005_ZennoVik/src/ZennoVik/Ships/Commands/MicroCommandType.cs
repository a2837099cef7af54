/*
 * None is zero and the default; PartTarget is the only other kind.
 */
namespace ZennoVik.Ships.Commands
{
    enum MicroCommandType
    {
        None,
        PartTarget
    }
}
