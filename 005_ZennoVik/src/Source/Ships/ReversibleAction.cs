/*
 * Declares a delegate whose call returns another delegate of this type.
 */
namespace ZennoVik.Ships
{
    public delegate ReversibleAction ReversibleAction();
}
