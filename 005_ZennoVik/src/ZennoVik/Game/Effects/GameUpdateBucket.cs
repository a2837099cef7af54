namespace ZennoVik.Game.Effects
{
	/// <summary>
	/// The update buckets of game effects, in update order.
	/// </summary>
	internal enum GameUpdateBucket
	{
		ParticleUpdater = UpdateBuckets.ParticleUpdate,
		ParticleSpawner = UpdateBuckets.ParticleSpawn,
		ParticleRenderer = UpdateBuckets.ParticleRender,
		ScreenShakeEffect = UpdateBuckets.ScreenShakeController,
	}
}
