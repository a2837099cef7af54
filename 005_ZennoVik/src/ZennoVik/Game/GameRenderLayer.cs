namespace ZennoVik.Game
{
	/// <summary>
	/// The render layers of the game scene (cameras choose which layers they draw).
	/// </summary>
	internal enum GameRenderLayer
	{
		Background = 0,
		Ships = RenderLayers.Ships,
		Grid = RenderLayers.Grid,
	}

	/// <summary>
	/// The render buckets of the game scene, in drawing order.
	/// </summary>
	internal enum GameRenderBucket
	{
		Background = RenderBuckets.Background,
		NearBlueprints = RenderBuckets.Grid,
		Debris = RenderBuckets.Debris,
		Underlays = RenderBuckets.Underlays,
		LowerShips = RenderBuckets.ShipsLower,
		Armaments = RenderBuckets.Armaments,
		UpperShips = RenderBuckets.ShipsUpper,
		Shields = RenderBuckets.ShieldsUpper,
		Overlays = RenderBuckets.Overlays,
		Gui = RenderBuckets.Gui,
	}
}
