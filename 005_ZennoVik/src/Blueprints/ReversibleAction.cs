/*
 * A delegate type that returns its own type, so each call hands back another callable
 * ReversibleAction.
 */
namespace ZennoVik.Ships.Blueprints
{
    public delegate ReversibleAction ReversibleAction();
}
