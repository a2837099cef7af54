/*
 * Two update kinds; Replace is zero and therefore the default value.
 */
namespace ZennoVik.Ships.Commands
{
    enum CommandUpdateType
    {
        Replace,
        Remove
    }
}
