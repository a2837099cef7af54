namespace ZennoVik.Game.Cameras
{

	///<summary>
	/// An object that creates screen shakes.
	///</summary>
	interface IScreenShaker
	{
		///<summary>
		/// Gets the amount of screen shake. This value is 0 when there's no shaking.
		///</summary>
		float ScreenShakeAmount { get; }
	}
}
