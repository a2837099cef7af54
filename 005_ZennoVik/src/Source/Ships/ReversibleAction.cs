namespace Zennovik.Ships
{
    public delegate ReversibleAction ReversibleAction();
}
