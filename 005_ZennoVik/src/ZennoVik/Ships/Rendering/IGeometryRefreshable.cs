namespace ZennoVik.Ships.Rendering
{
	interface IGeometryRefreshable
	{
		///<summary>
		/// Called during synchronization after the composite body geometry is invalid.
		///</summary>
		void RefreshGeometry(Ship callingShip);
	}
}
