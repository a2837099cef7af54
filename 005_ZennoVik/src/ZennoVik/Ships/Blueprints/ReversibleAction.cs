namespace ZennoVik.Ships.Blueprints
{
    /// <summary>
    /// Describes a reversible action. The method is expected to perform the action
    /// and return a new action that reverses it.
    /// 
    /// For example, an action may delete an object, so this method returns a new
    /// action which places the object back.
    /// </summary>
    public delegate ReversibleAction ReversibleAction();
}
