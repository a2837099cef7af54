namespace Zennovik.Ships.Blueprints
{
    public delegate ReversibleAction ReversibleAction();
}
