using Halfling.Geometry;

namespace ZennoVik.Game.Cameras
{

	///<summary>
	/// An object that a view can be focused on.
	///</summary>
	interface IViewTarget
	{
		///<summary>
		/// Raised when the view should cancel its focus on this object.
		///</summary>
		event System.Action<IViewTarget> FocusCanceled;

		///<summary>
		/// Gets the position the focus should follow for this object, in world units.
		///</summary>
		Vector2D WorldCenter { get; }

		///<summary>
		/// Gets if this focus target is still valid.
		///</summary>
		/// <remarks>If this is false, focus on this target should be cancelled, as their <see cref="WorldCenter" /> is no longer valid.</remarks>
		bool Exists { get; }

		///<summary>
		/// Gets the current linear velocity of this object, in World Units Per Second.
		///</summary>
		Vector2D LinearVelocity { get; }
	}
}
