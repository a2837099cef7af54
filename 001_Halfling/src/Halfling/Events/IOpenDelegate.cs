namespace Halfling.Events
{
	/// <summary>
	/// An event handler bound to its method but not to its target: the target is passed on each call, so the
	/// handler does not keep the target alive.
	/// </summary>
	/// <typeparam name="TEventArgs">The event's argument type.</typeparam>
	public interface IOpenDelegate<in TEventArgs>
	{
		/// <summary>
		/// Calls the handler method on <paramref name="target"/>.
		/// </summary>
		void Invoke(object target, object sender, TEventArgs e);
	}
}
