/*
 * Three command kinds; None is zero and therefore the default, ahead of Move and Attack.
 */
namespace ZennoVik.Ships.Commands
{
    enum CommandType
    {
        None,
        Move,
        Attack
    }
}
